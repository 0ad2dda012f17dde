using System.Collections.Generic;
using System.Linq;
using PwdiProject;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// A node of the item browser: a folder or an item, and whether it may be chosen.
    /// </summary>
    public class BrowserNode
    {
        public NamedObject Object { get; set; }
        public string Name { get { return Object.Name; } }
        public bool IsSelectable { get; set; }
        public List<BrowserNode> Children { get; set; }
    }

    /// <summary>
    /// What the item browser shows of a project: its folders, with their items when ShowProjectItems,
    /// only those that have a document when OnlyMappedAllowed; folders can't be chosen when OnlyItemsSelectable.
    /// </summary>
    public class BrowserVm
    {
        public Project Project { get; set; }
        public bool ShowProjectItems { get; set; }
        public bool OnlyMappedAllowed { get; set; }
        public bool OnlyItemsSelectable { get; set; }

        public List<BrowserNode> Nodes
        {
            get
            {
                return Project.Folders.Select(f => new BrowserNode
                {
                    Object = f,
                    IsSelectable = !OnlyItemsSelectable,
                    Children = ShowProjectItems
                        ? f.Items.Where(i => !OnlyMappedAllowed || i.Document != null)
                            .Select(i => new BrowserNode { Object = i, IsSelectable = true, Children = new List<BrowserNode>() }).ToList()
                        : new List<BrowserNode>()
                }).ToList();
            }
        }
    }
}
