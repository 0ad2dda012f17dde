using System.Collections.Generic;
using System.Linq;
using PwdiProject;

namespace PwdiProjectPresentation.Links
{
    /// <summary>
    /// One link of the master whose item has versions, and the version chosen for it.
    /// </summary>
    public class LinkSetVm : PropertyObservable
    {
        private ProjectItem _selectedVersion;

        public LinkSetVm(Attachment attachment)
        {
            Attachment = attachment;
            Versions = new[] { attachment.ProjectItem }.Concat(attachment.ProjectItem.GetOtherVersions())
                .OrderBy(v => v.Version.Length).ThenBy(v => v.Version).ToList();
            _selectedVersion = attachment.ProjectItem;
        }

        public Attachment Attachment { get; }
        public string Name { get { return Attachment.Name; } }
        public List<ProjectItem> Versions { get; }

        public ProjectItem SelectedVersion
        {
            get { return _selectedVersion; }
            set
            {
                _selectedVersion = value;
                OnPropertyChanged(nameof(SelectedVersion));
            }
        }

        public bool IsChanged { get { return SelectedVersion != Attachment.ProjectItem; } }
    }

    /// <summary>
    /// The link-version manager of one master: each selected link can be reset or switched to the
    /// active version; ApplyChanges relinks the changed ones.
    /// </summary>
    public class ManageLinksVm
    {
        public ManageLinksVm(ProjectItem master)
        {
            Master = master;
            LinkVersions = master.Attachments.Where(a => a.ProjectItem != null && a.ProjectItem.GetOtherVersions().Any())
                .Select(a => new LinkSetVm(a)).ToList();
            SelectedLinkVersions = new List<LinkSetVm>();
            ResetChangesCmd = new RelayCommand(p => SelectedLinkVersions.Any(l => l.IsChanged),
                p => SelectedLinkVersions.ForEach(l => l.SelectedVersion = l.Attachment.ProjectItem));
            SwitchToActiveCmd = new RelayCommand(p => SelectedLinkVersions.Any(l => Active(l) != null && Active(l) != l.SelectedVersion),
                p => SelectedLinkVersions.Where(l => Active(l) != null).ToList().ForEach(l => l.SelectedVersion = Active(l)));
            AffectedLocations = new List<ProjectFolder>();
            AffectedMasters = new List<ProjectItem>();
        }

        public ProjectItem Master { get; }
        public List<LinkSetVm> LinkVersions { get; }
        public List<LinkSetVm> SelectedLinkVersions { get; set; }
        public RelayCommand ResetChangesCmd { get; }
        public RelayCommand SwitchToActiveCmd { get; }

        /// <summary>
        /// The folders of the versions unlinked and linked by ApplyChanges.
        /// </summary>
        public List<ProjectFolder> AffectedLocations { get; private set; }

        public List<ProjectItem> AffectedMasters { get; private set; }

        private static ProjectItem Active(LinkSetVm link)
        {
            return link.Versions.FirstOrDefault(v => v.IsActive);
        }

        /// <summary>
        /// Links each changed link to its chosen version and has the host reload them; false when none changed.
        /// </summary>
        public bool ApplyChanges(ProjectPresentationDocument.IProjectHolder ph)
        {
            var changed = LinkVersions.Where(l => l.IsChanged).ToList();
            if (!changed.Any()) return false;
            AffectedLocations = changed.SelectMany(l => new[] { l.Attachment.ProjectItem.ParentFolder, l.SelectedVersion.ParentFolder })
                .Distinct().ToList();
            AffectedMasters = new List<ProjectItem> { Master };
            changed.ForEach(l => l.Attachment.ProjectItem = l.SelectedVersion);
            ph.LinkReloader.ReloadLinks(changed.Select(l => l.Attachment).ToList());
            return true;
        }
    }
}
