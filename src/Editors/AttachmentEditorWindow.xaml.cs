using System.Collections.Generic;
using System.Windows;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Interaction logic for AttachmentEditorWindow.xaml
    /// </summary>
    public partial class AttachmentEditorWindow : Window
    {
        private readonly ProjectPresentationDocument.IProjectHolder _ph;

        public AttachmentEditorWindow(ProjectPresentationDocument.IProjectHolder ph)
        {
            _ph = ph;
            InitializeComponent();
        }

        public AttachmentVm AttachmentVm { get { return DataContext as AttachmentVm; } }

        /// <summary>
        /// Applies the edit; a link moved to another version is reloaded in the host's open documents.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            AttachmentVm.Apply();
            if (AttachmentVm.VersionChanged) _ph.LinkReloader.ReloadLinks(new List<PwdiProject.Attachment> { AttachmentVm.Attachment });
            DialogResult = true;
        }
    }
}
