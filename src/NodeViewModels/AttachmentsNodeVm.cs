/*
 * Presents a tree node for the attachments of a NamedWithAttachments object, with context-menu
 * commands to reload them all, to manage link versions and to attach a project item. The child
 * list is built lazily from AttachmentSource.Attachments. After an edit the list is set to null
 * and a Children change is raised, so the tree rebuilds it on its next read. The editing commands
 * first take a ProjectLocker and stop with an error box if the lock fails; the lock is released
 * when the using block ends. On a project reload, AttachmentSource is swapped for the reloaded
 * object with the same Id, and the menu's command parameters are repointed to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using PwdiProject;

// ReSharper disable once CheckNamespace
namespace PwdiProjectPresentation.NodeViewModels
{
    public class AttachmentsNodeVm : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// Replaced on reload and in UpdateChildren with the object of the same Id. The `as` cast
        /// leaves it null if that object is not a NamedWithAttachments.
        /// </summary>
        internal NamedWithAttachments AttachmentSource { get; set; }

        /// <summary>
        /// The base node gets a null object, so the attached object lives only in AttachmentSource.
        /// UpdateContextMenu must run after AttachmentSource is set, because the menu items capture
        /// it as their parameter and the visibility checks read it.
        /// </summary>
        public AttachmentsNodeVm(BaseTreeNodeWithCommandsVm parent, NamedWithAttachments obj,
            ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, null, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/references.png";
            // инициализация объекта, сообщаемого в дерево с командами
            AttachmentSource = obj;
            // создание списка команд контекстного меню
            UpdateContextMenu();
        }

        /// <summary>
        /// Always the same localized caption; values assigned to the setter are ignored.
        /// </summary>
        public override string Name
        {
            get { return LocalizedStrings.AttachmentsNodeVm_Name_References; }
            set { }
        }

        public override string ObjectType { get { return "Attachments"; }}

        /// <summary>
        /// Rebuilds the menu from scratch. "Reload all" is always listed, and its CanExecute
        /// decides whether it is enabled. The other two items are listed only when their conditions
        /// hold at build time.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>();
            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.AttachmentsNodeVm_UpdateContextMenu_Reload_all,
                Parameter = AttachmentSource,
                ItemCommand = new ObservableCommand(ReloadAllAttachmentsCmdCanExecute, ReloadAllAttachmentsCmdExecute,
                    AttachmentSource, CommandId.ReloadAll)
            });
            // Checked once, when the menu is built. If other versions appear later, the item stays
            // absent until UpdateContextMenu runs again.
            if (ManageVersionsCmdCanExecute(null))
            {
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentsNodeVm_UpdateContextMenu_Manage_Link_Versions___,
                    Parameter = AttachmentSource,
                    ItemCommand =
                        new ObservableCommand(ManageVersionsCmdCanExecute, ManageVersionsCmdExecute, AttachmentSource,
                            CommandId.ManageLinksVersions)
                });
            }

            // For example, the attachments of a ProjectItem, or a node whose parent wraps a
            // ProjectItem, get no Attach entry.
            if (AttachmentSource is ProjectItem == false
                && Parent.Object is ProjectItem == false)
            {
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentsNodeVm_UpdateContextMenu_Attach___,
                    Parameter = AttachmentSource,
                    ItemCommand = new ObservableCommand(AttachCmdCanExecute, AttachCmdExecute, AttachmentSource)
                });
            }
            base.UpdateContextMenu();
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // A null _children means stale. Each Attachment is wrapped in an AttachmentNodeVm
                // that shares this node's project holder.
                if (_children == null)
                {
                    // заполнение дочерних объектов
                    _children = new ObservableCollection<BaseTreeNodeVm>(
                        AttachmentSource.Attachments.Select(a => new AttachmentNodeVm(this, a, _ph))
                        );
                }
                return _children;
            }
        }

        /// <summary>
        /// Only AttachmentSource is swapped here; _children is kept. If the Id is missing from
        /// actualObjects, the old source stays in place.
        /// </summary>
        public override void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects) // обновление деревa 
        {
            if (AttachmentSource == null)
                return;
            NamedObject obj;
            if (actualObjects.TryGetValue(AttachmentSource.Id, out obj))
                AttachmentSource = obj as NamedWithAttachments;
        }

        public void ManageVersionsCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                // The same error text is shown whenever the lock cannot be taken. Nothing has been
                // changed at this point.
                if (!locker.Locked)
                {
                    Messages.Ump.Provider.MsgBox(
                        LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project,
                        LocalizedStrings.AttachmentNodeVm_RenameCmdExecute_Edit_attachment,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Distinct makes each folder sync and refresh only once before the dialog opens.
                // For example, three attachments spread over two folders give two SyncFolder calls
                // and two Update calls.
                List<ProjectFolder> oldModifiedFolders =
                    AttachmentSource.Attachments
                        .Where(a => a.ProjectItem != null && a.ProjectItem.ParentFolder != null)
                        .Select(a => a.ProjectItem.ParentFolder).Distinct().ToList();
                oldModifiedFolders.ForEach(
                        l => _ph.ProjectDocument.SyncFolder(l, false));
                oldModifiedFolders.ForEach(l => _ph.ProjectBrowserViewModel.Update(l));

                // ManageVersionsCmdCanExecute only allows ProjectItem sources, so the cast yields
                // the source when the command is enabled.
                var manageLinksVm = new Links.ManageLinksVm(AttachmentSource as ProjectItem);
                var manageLinks = new Links.ManageLinks
                {
                    ManageLinksVm = manageLinksVm
                };
                // ShowDialog returns a nullable bool; comparing with true treats both cancel
                // (false) and null as not accepted.
                if (manageLinks.ShowDialog() == true)
                {
                    // The tree is refreshed only when ApplyChanges reports success. NeedUpdate is
                    // set for any accepted dialog, whether or not ApplyChanges succeeded.
                    if (manageLinksVm.ApplyChanges(_ph))
                    {
                        // Обновить дерево
                        _children = null;

                        // Refreshes every location and master object that the dialog reports as
                        // affected, as well as this node's own children.
                        manageLinksVm.AffectedLocations.ForEach(l => _ph.ProjectBrowserViewModel.Update(l));
                        manageLinksVm.AffectedMasters.ForEach(m => _ph.ProjectBrowserViewModel.Update(m));
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                    locker.NeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// True only for a ProjectItem source with at least one attached item that has other
        /// versions. This is the opposite source condition to Reload and Attach, so at most one of
        /// these groups can be enabled for a given source.
        /// </summary>
        public virtual bool ManageVersionsCmdCanExecute(object parameter)
        {
            return AttachmentSource != null
                   && AttachmentSource is ProjectItem
                   && AttachmentSource.Attachments.Any(
                       at => at.ProjectItem != null && at.ProjectItem.GetOtherVersions().Any());
        }

        /// <summary>
        /// Takes no project lock. Null attachments, and attachments without a ProjectItem, are
        /// skipped.
        /// </summary>
        public void ReloadAllAttachmentsCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            foreach (Attachment a in AttachmentSource.Attachments)
            {
                if (a != null && a.ProjectItem != null)
                {
                    bool isProjectStoredElement;
                    // Items in a ProjectDocument folder are fetched through the document's mapped
                    // path, all others, those without a folder too, through their own local path.
                    // The returned paths are discarded.
                    if (a.ProjectItem.ParentFolder != null && a.ProjectItem.ParentFolder.FolderRole == FolderRole.ProjectDocument)
                        _ph.ProjectDocument.GetMappedPath(a.ProjectItem, true, out isProjectStoredElement);
                    else
                        a.ProjectItem.GetLocalPath(true);
                }
            }
        }

        /// <summary>
        /// Enabled for any non-null source that is not a ProjectItem.
        /// </summary>
        public virtual bool ReloadAllAttachmentsCmdCanExecute(object parameter)
        {
            return AttachmentSource != null && AttachmentSource is ProjectItem == false;
        }

        /// <summary>
        /// The flow is: lock the project, let the user pick a mapped project item, pre-fill an
        /// Attachment from it, and open the attachment editor. The attachment is committed only if
        /// the editor is accepted.
        /// </summary>
        public void AttachCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!locker.Locked)
                {
                    Messages.Ump.Provider.MsgBox(
                        LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project,
                        LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Attach,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The browser offers only mapped project items and lets only items, not folders,
                // be selected.
                var win = new PwdiProjectPresentation.Browsers.ProjectItemsBrowser
                {
                    Title = LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Select_item_to_attach,
                    BrowserVm = new PwdiProjectPresentation.Browsers.BrowserVm
                    {
                        Project = _ph.ProjectDocument.Project,
                        ShowProjectItems = true,
                        OnlyMappedAllowed = true,
                        OnlyItemsSelectable = true
                    }
                };

                if (win.ShowDialog() == true)
                {
                    ProjectItem pi = win.SelectedItem as ProjectItem;
                    // If the dialog was accepted but the selection is not a ProjectItem, nothing
                    // happens.
                    if (pi != null)
                    {
                        // The Attachment is built before the editor opens, but it joins the
                        // collection only after OK. Cancelling therefore discards it without
                        // touching AttachmentSource.
                        var a = new Attachment
                        {
                            ProjectItem = pi,
                            AttachmentType = pi.Type,
                            MasterObject = AttachmentSource,
                            Name = pi.Name
                        };
                        var editorWindow = new Editors.AttachmentEditorWindow(_ph)
                        {
                            Title = LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Create_attachment,
                            DataContext = new Editors.AttachmentVm(a)
                        };

                        if (editorWindow.ShowDialog() == true)
                        {
                            // The new attachment is added to the source's collection. NeedUpdate
                            // is set, and the child list is dropped and announced so the tree
                            // rebuilds it with the new entry.
                            AttachmentSource.Attachments.Add(a);
                            locker.NeedUpdate = true;
                            _children = null;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same condition as ReloadAllAttachmentsCmdCanExecute: a non-null source that is not a
        /// ProjectItem.
        /// </summary>
        public virtual bool AttachCmdCanExecute(object parameter)
        {
            return AttachmentSource != null && AttachmentSource is ProjectItem == false;
        }

        /// <summary>
        /// Repoints both the command's Paramater and the item's Parameter of every non-separator
        /// item to the current AttachmentSource. It then raises CanExecuteChanged so enablement is
        /// re-evaluated. Which items are present is not changed.
        /// </summary>
        private void UpdateContextMenuCommandParameter()
        {
            foreach (var item in _contextMenuItems)
            {
                if (item.IsSeparator)
                    continue;
                item.ItemCommand.Paramater = AttachmentSource;
                item.Parameter = AttachmentSource;
                item.ItemCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// When AttachmentSource is null, the lookup is skipped, but the parameters are still
        /// refreshed.
        /// </summary>
        protected override void Project_ProjectReloaded(object sender,
            ProjectPresentationDocument.ProjectReloadedEventArgs e)
        {
            NamedObject obj;
            if (AttachmentSource != null)
            {
                if (e.Objects.TryGetValue(AttachmentSource.Id, out obj))
                {
                    AttachmentSource = obj as NamedWithAttachments;
                    // При перезагрузке меняется объект Tag, поэтому нужно перезаписать команды
                    // с новым AttachmentSource
                }
            }
            UpdateContextMenuCommandParameter();
        }
    }
}
