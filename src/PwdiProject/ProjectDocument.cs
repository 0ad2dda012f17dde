using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PwdiProjectPresentationDms;

namespace PwdiProject
{
    /// <summary>
    /// A project stored in a file (DataContract XML), with the lock that edits take on it.
    /// </summary>
    public class ProjectDocument
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Project));
        private readonly string _path;
        private byte[] _stored;
        private FileStream _lock;

        /// <summary>
        /// Opens the project file, or starts an empty project where there is none yet.
        /// </summary>
        public ProjectDocument(string path)
        {
            _path = Path.GetFullPath(path);
            Project = File.Exists(_path) ? Read() : new Project();
        }

        public Project Project { get; private set; }

        /// <summary>
        /// Raised when taking the lock found the file changed and reloaded it: the new objects by Id.
        /// </summary>
        public event Action<Dictionary<Guid, NamedObject>> Reloaded;

        private Project Read()
        {
            _stored = File.ReadAllBytes(_path);
            using (var stream = new MemoryStream(_stored))
                return (Project)Serializer.ReadObject(stream);
        }

        public void Save()
        {
            using (var stream = new MemoryStream())
            {
                Serializer.WriteObject(stream, Project);
                _stored = stream.ToArray();
            }
            File.WriteAllBytes(_path, _stored);
        }

        /// <summary>
        /// Takes the project's lock; false when it is held already. A file changed since it was read is reloaded.
        /// </summary>
        public bool Lock()
        {
            try
            {
                _lock = new FileStream(_path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
            }
            catch (IOException)
            {
                return false;
            }
            if (File.Exists(_path) && (_stored == null || !File.ReadAllBytes(_path).SequenceEqual(_stored)))
            {
                Project = Read();
                if (Reloaded != null) Reloaded(AllObjects(Project));
            }
            return true;
        }

        public void Unlock()
        {
            if (_lock != null) _lock.Dispose();
            _lock = null;
        }

        private static Dictionary<Guid, NamedObject> AllObjects(Project project)
        {
            var owners = project.AttachmentOwners.ToList();
            return owners.Concat<NamedObject>(owners.SelectMany(o => o.Attachments)).Concat(project.ProjectAttributesSources)
                .ToDictionary(o => o.Id);
        }

        /// <summary>
        /// Makes item the active one of its versions; with switchLinks, the attachments that linked the
        /// version active before link item and are returned. False when item has no other version or is active already.
        /// </summary>
        public bool SetAsActiveVersionWithSwitch(ProjectItem item, out List<Attachment> updated, bool switchLinks)
        {
            updated = new List<Attachment>();
            var others = item.GetOtherVersions();
            if (item.IsActive || !others.Any()) return false;
            var oldActive = others.Where(v => v.IsActive).ToList();
            others.ForEach(v => v.IsActive = false);
            item.IsActive = true;
            if (switchLinks)
            {
                updated = Project.AttachmentOwners.SelectMany(o => o.Attachments).Where(a => oldActive.Contains(a.ProjectItem)).ToList();
                updated.ForEach(a => a.ProjectItem = item);
            }
            return true;
        }

        /// <summary>
        /// The item's local file, brought from the DMS first with fetch; found tells whether it exists.
        /// </summary>
        public string GetMappedPath(ProjectItem item, bool fetch, out bool found)
        {
            var path = item.GetLocalPath(fetch);
            found = !string.IsNullOrEmpty(path) && File.Exists(path);
            return path;
        }

        /// <summary>
        /// Adds an item for each document of the folder's DMS folder that it lacks; with removeMissing,
        /// drops the items whose document is gone from there.
        /// </summary>
        public void SyncFolder(ProjectFolder folder, bool removeMissing)
        {
            if (folder.MappedRepositoryFolder == null) return;
            var documents = Dms.Provider.Folder.GetDocuments(folder.MappedRepositoryFolder.RepositoryId);
            if (removeMissing)
                folder.Items.Where(i => i.Document != null && !documents.Contains(i.Document.RepositoryId)).ToList().ForEach(Project.Remove);
            foreach (var id in documents.Where(id => folder.Items.All(i => i.Document == null || i.Document.RepositoryId != id)))
            {
                folder.Add(new ProjectItem
                {
                    Name = Dms.Provider.DocumentInfo.GetName(id),
                    Document = new RepositoryObjectRef
                    {
                        Repository = new Repository { RepositoryType = RepositoryType.Dms },
                        RepositoryId = id,
                        RepositoryPath = Dms.Provider.DocumentInfo.GetMoniker(id),
                        ParentRepositoryId = folder.MappedRepositoryFolder.RepositoryId
                    }
                });
            }
        }
    }
}
