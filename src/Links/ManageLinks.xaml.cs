/*
 * Dialog window for managing links, with a ManageLinksVm as its DataContext. OK closes it with
 * DialogResult true, and Cancel closes it without setting a result. Each grid selection change is
 * copied into the view model as a list of LinkSetVm items.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Links
{
    /// <summary>
    /// Interaction logic for ManageLinks.xaml
    /// </summary>

    public partial class ManageLinks : Window
    {
         public ManageLinks()
        {
            // Sets the native owner to ProjectBrowserViewModel.MainWindow before the window is
            // shown, so the dialog stays with that window.
            new WindowInteropHelper(this) { Owner = ProjectBrowserViewModel.MainWindow };

            InitializeComponent();
            this.Loaded += delegate
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
            this.SourceInitialized += (x, y) =>
            {
                // Run on SourceInitialized because the native window handle exists from then on.
                this.HideMinimizeAndMaximizeButtons();
            };
            
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((ComboBox)(sender)).IsDropDownOpen = true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public ManageLinksVm ManageLinksVm
        {
            get { return this.DataContext as ManageLinksVm; }
            set { this.DataContext = value; }
        }

        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Requires the DataContext to be a ManageLinksVm; otherwise the property is null and
            // this line fails. The two commands then re-check against the new selection.
            this.ManageLinksVm.SelectedLinkVersions = this.grid.SelectedItems.Cast<LinkSetVm>().ToList();
            this.ManageLinksVm.ResetChangesCmd.RaiseCanExecuteChanged();
            this.ManageLinksVm.SwitchToActiveCmd.RaiseCanExecuteChanged();
        }
    }
}
