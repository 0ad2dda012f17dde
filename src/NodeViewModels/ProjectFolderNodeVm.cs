/*
 * Tree node of a project folder. Its children are built on first read: one ItemNodeViewModel per
 * item in the folder's order, then one AttachmentsNodeVm for the folder itself. All children share
 * this node's project holder _ph.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PwdiProject;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Tree node for one project folder: its items, then its References.
    /// </summary>
    public class ProjectFolderNodeVm : BaseTreeNodeWithCommandsVm
    {
        public ProjectFolderNodeVm(BaseTreeNodeWithCommandsVm parent, ProjectFolder folder, ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, folder, ph)
        {
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // Built once and then cached; items added to folder.Items afterwards appear only
                // after _children is cleared.
                if (_children == null)
                {
                    var folder = (ProjectFolder)Object;
                    _children = new ObservableCollection<BaseTreeNodeVm>(folder.Items.Select(i => new ItemNodeViewModel(this, i, _ph)));
                    // The attachments node always comes last, even for a folder with no items.
                    _children.Add(new AttachmentsNodeVm(this, folder, _ph));
                }
                return _children;
            }
        }
    }
}
