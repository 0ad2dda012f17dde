/*
 * Dialog for editing an attribute source. Assigning the view model links it back to this window
 * and binds it. OK applies the view model's edits to the object and then closes with a true
 * result.
 */
using System.Windows;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Interaction logic for ProjectAttrSourceWindow.xaml
    /// </summary>
    public partial class ProjectAttrSourceWindow : Window
    {
        public ProjectAttrSourceWindow(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        public ProjectAttrSourceEditorViewModel ProjectAttrSourceEditorViewModel
        {
            get { return DataContext as ProjectAttrSourceEditorViewModel; }
            set
            {
                // A null value throws here, before DataContext changes.
                value.ProjectAttrSourceWindow = this;
                DataContext = value;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ProjectAttrSourceEditorViewModel.ApplyChangesToObject();
            // Setting DialogResult closes a window that was shown modally.
            DialogResult = true;
        }
    }
}
