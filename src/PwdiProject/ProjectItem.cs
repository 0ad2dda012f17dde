using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PwdiProjectPresentationDms;

namespace PwdiProject
{
    /// <summary>
    /// A document of the project. Versions of one document are items of one folder whose monikers
    /// differ only in their "#N" version.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ProjectItem : NamedWithAttachments
    {
        [DataMember] public ProjectFolder ParentFolder { get; set; }
        [DataMember] public RepositoryObjectRef Document { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public string Type { get; set; }

        /// <summary>
        /// "#3" for version 3 of a document, empty when unversioned.
        /// </summary>
        public string Version { get { return Document == null ? "" : Document.RepositoryPath.GetMonikerVersion(); } }

        public string VersionUI { get { return string.IsNullOrEmpty(Version) ? null : Version.TrimStart('#'); } }

        public bool? IsVersion { get { return Document == null ? (bool?)null : Version != ""; } }

        public bool IsPwMapped { get { return IsOf(RepositoryType.Dms); } }
        public bool IsProjectShareMapped { get { return IsOf(RepositoryType.ProjectShare); } }
        public bool IsLocallyMapped { get { return IsOf(RepositoryType.Local); } }

        private bool IsOf(RepositoryType type)
        {
            return Document != null && Document.Repository != null && Document.Repository.RepositoryType == type;
        }

        public List<ProjectItem> GetOtherVersions()
        {
            if (Document == null || ParentFolder == null || IsVersion != true) return new List<ProjectItem>();
            var moniker = Document.RepositoryPath.GetMonikerWithoutVersion();
            return ParentFolder.Items.Where(i => i != this && i.IsVersion == true &&
                                                 i.Document.RepositoryPath.GetMonikerWithoutVersion() == moniker).ToList();
        }

        /// <summary>
        /// The document's local file; with fetch, brought from the DMS first. Null when there is none.
        /// </summary>
        public string GetLocalPath(bool fetch)
        {
            if (IsLocallyMapped) return Document.RepositoryPath;
            return IsPwMapped ? Dms.Provider.DocumentInfo.GetLocalPath(Document.RepositoryId, fetch) : null;
        }
    }
}
