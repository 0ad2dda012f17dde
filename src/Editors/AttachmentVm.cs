using System.Collections.Generic;
using System.Linq;
using PwdiProject;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Edits an attachment's name and the version it links; Apply writes them to the attachment.
    /// </summary>
    public class AttachmentVm : PropertyObservable
    {
        public AttachmentVm(Attachment attachment)
        {
            Attachment = attachment;
            Name = attachment.Name;
            SelectedVersion = attachment.ProjectItem;
            Versions = attachment.ProjectItem == null ? new List<ProjectItem>()
                : new[] { attachment.ProjectItem }.Concat(attachment.ProjectItem.GetOtherVersions()).ToList();
        }

        public Attachment Attachment { get; }
        public string Name { get; set; }
        public List<ProjectItem> Versions { get; }
        public ProjectItem SelectedVersion { get; set; }

        /// <summary>
        /// Whether Apply linked another version.
        /// </summary>
        public bool VersionChanged { get; private set; }

        public void Apply()
        {
            Attachment.Name = Name;
            VersionChanged = SelectedVersion != Attachment.ProjectItem;
            if (VersionChanged) Attachment.ProjectItem = SelectedVersion;
        }
    }

    /// <summary>
    /// Edits a project item's name; Apply writes it to the item.
    /// </summary>
    public class ItemEditorViewModel : PropertyObservable
    {
        private ProjectItem _item;

        public ProjectDocument ProjectDocument { get; set; }

        public ProjectItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                Name = value.Name;
            }
        }

        public string Name { get; set; }

        public void Apply()
        {
            Item.Name = Name;
        }
    }
}
