/*
 * Data-contract model of a project. A Project owns folders with roles, each folder owns items, and
 * both folders and items can hold attachments that link an item. IsReference serializes each
 * object once and refers back to it, so shared references such as folder.Project and
 * item.ParentFolder survive a save and load as the same instance. Removing an item takes it out of
 * its folder and clears every attachment link to it. GetMasterProjects finds the folders and items
 * that link a given set of items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PwdiProject
{
    public enum FolderRole
    {
        Main,
        Update,
        Sources,
        ProjectDocument
    }

    [DataContract(IsReference = true)]
    public class ProjectFolder : NamedWithAttachments
    {
        [DataMember] public FolderRole FolderRole { get; set; }
        [DataMember] public Project Project { get; set; }
        [DataMember] public RepositoryObjectRef MappedRepositoryFolder { get; set; }
        [DataMember] public List<ProjectItem> Items { get; set; } = new List<ProjectItem>();

        public void Add(ProjectItem item)
        {
            // Add sets the back reference; adding straight to Items leaves ParentFolder unset.
            item.ParentFolder = this;
            Items.Add(item);
        }

        public void Remove(ProjectItem item)
        {
            Items.Remove(item);
        }
    }

    [DataContract(IsReference = true)]
    public class Project
    {
        [DataMember] public string ConnectProjectId { get; set; }
        [DataMember] public List<ProjectFolder> Folders { get; set; } = new List<ProjectFolder>();
        [DataMember] public List<ProjectAttributesSource> ProjectAttributesSources { get; set; } = new List<ProjectAttributesSource>();

        /// <summary>
        /// Folders in order, each followed by its items in order; evaluated anew on every
        /// enumeration.
        /// </summary>
        public IEnumerable<ProjectItem> ItemsFlat { get { return Folders.SelectMany(f => f.Items); } }

        /// <summary>
        /// The folders and items, all of which can hold attachments.
        /// </summary>
        public IEnumerable<NamedWithAttachments> AttachmentOwners { get { return Folders.Concat<NamedWithAttachments>(ItemsFlat); } }

        public void Add(ProjectAttributesSource source)
        {
            ProjectAttributesSources.Add(source);
        }

        public void Remove(ProjectAttributesSource source)
        {
            ProjectAttributesSources.Remove(source);
        }

        /// <summary>
        /// Takes the item out of its folder; the attachments that linked it keep only its moniker.
        /// </summary>
        public void Remove(ProjectItem item)
        {
            // An item with no folder skips this step but still loses its links below.
            if (item.ParentFolder != null) item.ParentFolder.Remove(item);
            foreach (var a in AttachmentOwners.SelectMany(o => o.Attachments).Where(a => a.ProjectItem == item))
                a.ProjectItem = null;
        }

        /// <summary>
        /// The objects whose attachments link any of the items, each once.
        /// </summary>
        public List<NamedObject> GetMasterProjects(List<ProjectItem> items)
        {
            // Each owner is tested once, so it appears once however many links it has, with
            // folders before items. Example: the Main folder links v2 and master links v1 and v2;
            // asking for v1 and v2 gives [Main, master].
            return AttachmentOwners.Where(o => o.Attachments.Any(a => items.Contains(a.ProjectItem))).ToList<NamedObject>();
        }
    }
}
