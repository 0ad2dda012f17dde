using System.Collections.Generic;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Messages;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// A tree node with a context menu, whose commands change the project under its lock.
    /// </summary>
    public abstract class BaseTreeNodeWithCommandsVm : BaseTreeNodeVm
    {
        protected readonly ProjectPresentationDocument.IProjectHolder _ph;
        protected List<ContextMenuItem> _contextMenuItems;

        protected BaseTreeNodeWithCommandsVm(BaseTreeNodeVm parent, NamedObject obj, ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, obj)
        {
            _ph = ph;
            _ph.ProjectReloaded += Project_ProjectReloaded;
        }

        /// <summary>
        /// Built on first read, since subclasses set their fields after this constructor.
        /// </summary>
        public List<ContextMenuItem> ContextMenuItems
        {
            get
            {
                if (_contextMenuItems == null) UpdateContextMenu();
                return _contextMenuItems;
            }
        }

        /// <summary>
        /// Ends the menu that an override has begun: the observer's own entries, then the change notice.
        /// </summary>
        protected virtual void UpdateContextMenu()
        {
            if (_contextMenuItems == null) _contextMenuItems = new List<ContextMenuItem>();
            ObservableCommand.Observer?.AddCustomItemsToMenu(Object, _contextMenuItems);
            OnPropertyChanged(nameof(ContextMenuItems));
        }

        /// <summary>
        /// The editor of the node's object; the object is changed when it closes with OK.
        /// </summary>
        protected virtual Window EditorDialog { get { return null; } }

        /// <summary>
        /// Takes the node's object out of the project; false when it stays.
        /// </summary>
        protected virtual bool HandleDeleteThisItem()
        {
            return false;
        }

        public virtual void RenameCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!CanEdit(locker, LocalizedStrings.Error)) return;
                if (EditorDialog?.ShowDialog() == true)
                {
                    locker.NeedUpdate = true;
                    Name = Object.Name;
                    UpdateItemView();
                    _ph.RaiseCurrentObjectUpdated(Object);
                }
            }
        }

        public virtual bool RenameCmdCanExecute(object parameter)
        {
            return Object != null;
        }

        public virtual void DeleteCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!CanEdit(locker, LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Delete)) return;
                if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.ExcludeConfirmation, Object.Name),
                        LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Delete, MessageBoxButton.YesNo,
                        MessageBoxImage.Question) != MessageBoxResult.Yes || !HandleDeleteThisItem())
                    return;
                locker.NeedUpdate = true;
                _ph.RaiseCurrentObjectUpdated();
                if (_parent != null)
                {
                    _parent._children = null;
                    _parent.OnPropertyChanged(nameof(Children));
                }
            }
        }

        public virtual bool DeleteCmdCanExecute(object parameter)
        {
            return Object != null;
        }

        private bool CanEdit(ProjectLocker locker, string caption)
        {
            if (!locker.Locked)
            {
                Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project, caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (Object == null)
            {
                Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project,
                    caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The project file was reloaded: the node takes its new object and rebuilds what it shows.
        /// </summary>
        protected virtual void Project_ProjectReloaded(object sender, ProjectPresentationDocument.ProjectReloadedEventArgs e)
        {
            UpdateChildren(e.Objects);
            UpdateItemView();
            if (_contextMenuItems != null) UpdateContextMenu();
            if (_children == null) return;
            _children = null;
            OnPropertyChanged(nameof(Children));
        }
    }
}
