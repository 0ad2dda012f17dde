using System.Windows;
using PwdiProject;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// Interaction logic for ProjectItemsBrowser.xaml: chooses a folder or item of a project.
    /// </summary>
    public partial class ProjectItemsBrowser : Window
    {
        public ProjectItemsBrowser()
        {
            InitializeComponent();
        }

        public BrowserVm BrowserVm
        {
            get { return DataContext as BrowserVm; }
            set { DataContext = value; }
        }

        /// <summary>
        /// The chosen object, once the dialog closed with OK.
        /// </summary>
        public NamedObject SelectedItem { get; private set; }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as BrowserNode;
            ok.IsEnabled = node != null && node.IsSelectable;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            SelectedItem = ((BrowserNode)tree.SelectedItem).Object;
            DialogResult = true;
        }
    }
}
