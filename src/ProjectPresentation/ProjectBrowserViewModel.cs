using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.NodeViewModels;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public enum SourceType
    {
        NotSet,
        Connect,
        ProjectWise
    }

    public class DefSourceItem
    {
        public string Name { get; set; }
        public SourceType SourceType { get; set; }
    }

    /// <summary>
    /// The project browser's tree: a node per project folder, then the attribute sources.
    /// </summary>
    public class ProjectBrowserViewModel
    {
        private readonly ProjectPresentationDocument.IProjectHolder _ph;
        private ObservableCollection<BaseTreeNodeVm> _children;

        /// <summary>
        /// The host's main window, owner of the dialogs.
        /// </summary>
        public static IntPtr MainWindow { get; set; }

        public ProjectBrowserViewModel(ProjectPresentationDocument.IProjectHolder ph)
        {
            _ph = ph;
        }

        public ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>(
                        _ph.ProjectDocument.Project.Folders.Select(f => new ProjectFolderNodeVm(null, f, _ph)));
                    _children.Add(new ProjectAttributeSrcsVm(null, _ph));
                }
                return _children;
            }
        }

        /// <summary>
        /// Refreshes the nodes of the object (a folder or an item) in the tree as built so far.
        /// </summary>
        public void Update(NamedObject obj)
        {
            if (obj == null || _children == null) return;
            foreach (var node in Built(_children).Where(n => n.Object != null && n.Object.Id == obj.Id).ToList())
            {
                node._children = null;
                node.UpdateItemView();
                node.OnPropertyChanged(nameof(node.Children));
            }
        }

        private static IEnumerable<BaseTreeNodeVm> Built(IEnumerable<BaseTreeNodeVm> nodes)
        {
            return nodes.SelectMany(n => new[] { n }.Concat(n._children == null ? Enumerable.Empty<BaseTreeNodeVm>() : Built(n._children)));
        }
    }
}
