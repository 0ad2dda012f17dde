using System.Windows;
using PwdiProjectPresentation.Editors;

namespace PwdiProjectPresentation.Controls
{
    /// <summary>
    /// Interaction logic for ItemEditorWindow.xaml: the window of an ItemEditorViewModel.
    /// </summary>
    public partial class ItemEditorWindow : Window
    {
        public ItemEditorWindow()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ((ItemEditorViewModel)DataContext).Apply();
            DialogResult = true;
        }
    }
}
