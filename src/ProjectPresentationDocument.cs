using System;
using System.Collections.Generic;
using PwdiProject;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation
{
    /// <summary>
    /// The host's side of link handling: the links that the documents open in it hold.
    /// </summary>
    public interface ILinkReloader
    {
        List<NamedObject> GetMastersWithNotSaveLinksTo(List<ProjectItem> items);
        int GetUsagesInActiveDocumentsCount(ProjectItem item);
        void ReloadLinks(List<Attachment> attachments);
    }

    /// <summary>
    /// A project as the presentation shows it: its document, the host's link reloader and the browser's tree.
    /// </summary>
    public class ProjectPresentationDocument : ProjectPresentationDocument.IProjectHolder
    {
        public interface IProjectHolder
        {
            ProjectDocument ProjectDocument { get; }
            ILinkReloader LinkReloader { get; }
            ProjectBrowserViewModel ProjectBrowserViewModel { get; }
            void RaiseCurrentObjectUpdated(NamedObject obj = null);
            event EventHandler<ProjectReloadedEventArgs> ProjectReloaded;
        }

        public class ProjectReloadedEventArgs : EventArgs
        {
            public ProjectReloadedEventArgs(Dictionary<Guid, NamedObject> objects)
            {
                Objects = objects;
            }

            /// <summary>
            /// The reloaded project's objects by Id.
            /// </summary>
            public Dictionary<Guid, NamedObject> Objects { get; }
        }

        private ProjectBrowserViewModel _browser;

        public ProjectPresentationDocument(ProjectDocument document, ILinkReloader linkReloader)
        {
            ProjectDocument = document;
            LinkReloader = linkReloader;
            document.Reloaded += objects => ProjectReloaded?.Invoke(this, new ProjectReloadedEventArgs(objects));
        }

        public ProjectDocument ProjectDocument { get; }
        public ILinkReloader LinkReloader { get; }

        public ProjectBrowserViewModel ProjectBrowserViewModel
        {
            get { return _browser ?? (_browser = new ProjectBrowserViewModel(this)); }
        }

        /// <summary>
        /// Raised when an object, or with null the project, was changed by a command.
        /// </summary>
        public event Action<NamedObject> CurrentObjectUpdated;
        public event EventHandler<ProjectReloadedEventArgs> ProjectReloaded;

        public void RaiseCurrentObjectUpdated(NamedObject obj = null)
        {
            CurrentObjectUpdated?.Invoke(obj);
        }
    }
}
