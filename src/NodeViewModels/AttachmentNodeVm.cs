/*
 * Tree node view model for a single attachment. It records which repository type backs the
 * attached item and builds a context menu of open, reload, detach, custom and properties entries,
 * then runs those commands against the project. Detach and property editing both take a project
 * lock and report a failed lock in a message box. Reload can first relink an attachment that has
 * no project item to a source item found at the same path with the version removed. Preview loads
 * a 256 by 256 thumbnail of the local file on demand and keeps it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.NodeViewModels
{
    public class AttachmentNodeVm : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// Cached thumbnail for Preview. While it stays null, every read of Preview tries to load
        /// it again.
        /// </summary>
        private BitmapSource _preview;
        public Attachment Attachment { get; set; }

        /// <summary>
        /// The base-class parent cast to AttachmentsNodeVm. It is null when the parent is another
        /// node type, and EditorDialog and DetachCmdExecute use it without a check.
        /// </summary>
        private AttachmentsNodeVm Parent
        {
            get { return _parent as AttachmentsNodeVm; }
        }

        public AttachmentNodeVm(BaseTreeNodeWithCommandsVm parent, Attachment attachment, ProjectPresentationDocument.IProjectHolder ph)
            : base(parent, null, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/attachment.png";
            Attachment = attachment;
            UpdateItemPresentation();
            UpdateContextMenu();
        }

        /// <summary>
        /// Sets one mapping flag that matches the repository type of the item's document. Other
        /// repository types set none, and nothing here clears a flag, so a flag set by an earlier
        /// call stays true after a relink.
        /// </summary>
        private void UpdateItemPresentation()
        {
            if (Attachment.ProjectItem != null && Attachment.ProjectItem.Document != null)
            {
                if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.ProjectWise)
                    IsPwMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.Local)
                    IsLocalMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.ProjectWiseWsg)
                    IsRsMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.ConnectMgmtSvc)
                    IsA360Mapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.Share)
                    IsProjectShareMapped = true;                
            }
        }
        /// <summary>
        /// True only when the attachment has a project item with a non-empty VersionUI.
        /// </summary>
        private bool HasVersionName
        {
            get
            {
                return Attachment.ProjectItem != null && !string.IsNullOrEmpty(Attachment.ProjectItem.VersionUI);
            }
        }

        /// <summary>
        /// A null IsVersion on the project item counts as not a version.
        /// </summary>
        private bool IsVersion
        {
            get
            {
                return Attachment.ProjectItem != null && (Attachment.ProjectItem.IsVersion ?? false);
            }
        }
        /// <summary>
        /// With a version name, Name appends it in parentheses, unless Version is "#0", where the
        /// localized Initial text is used instead. For example, "Plan" with VersionUI "B" and
        /// Version "#2" gives "Plan (B)". The setter ignores its value.
        /// </summary>
        public override string Name
        {
            get
            {
                if (HasVersionName)
                {
                    if (Attachment.ProjectItem.Version != "#0")
                        return Attachment.Name + " (" + Attachment.ProjectItem.VersionUI + ")";
                    return Attachment.Name + " (" + LocalizedStrings.Initial + ")";
                }
                return Attachment.Name;
            }
            set { }
        }

        /// <summary>
        /// Attachment nodes are leaves and never expose children.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the whole menu list on each call, so calling it again after the attachment
        /// changes cannot leave stale entries behind.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>();


            // Share-mapped documents and versions are only offered read-only opening. This relies
            // on UpdateItemPresentation having run before this method, which the constructor order
            // ensures.
            if (IsProjectShareMapped || IsVersion)
            {
                // The read-only entry and the plain open entry share the same execute and
                // can-execute delegates and differ only in label and CommandId.
                _contextMenuItems.Add(
                    new ContextMenuItem
                    {
                        Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open_as_Read_Only,
                        Parameter = Attachment,
                        ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, this, CommandId.OpenReadOnly)
                    });
            }
            else
            {
                _contextMenuItems.Add(
                    new ContextMenuItem
                    {
                        Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Open,
                        Parameter = Attachment,
                        ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, this, CommandId.Open)
                    });
            }

            // Reload is added for every attachment, and its can-execute only requires a non-null
            // Attachment.
            _contextMenuItems.Add(
                new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Reload,
                    Parameter = Attachment,
                    ItemCommand = new ObservableCommand(ReloadCmdCanExecute, ReloadCmdExecute, this, CommandId.Reload)
                });

            // Uses the same test as DetachCmdCanExecute, so the Detach entry appears only when the
            // command could run. Attachments whose master is a ProjectItem cannot be detached.
            if (Attachment != null && !(Attachment.MasterObject is ProjectItem))
                _contextMenuItems.Add(
                    new ContextMenuItem
                    {
                        Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                        Parameter = Attachment,
                        ItemCommand = new ObservableCommand(DetachCmdCanExecute, DetachCmdExecute, this, CommandId.Delete)
                    });

            // An observer, when one is registered, may append its own entries here. This runs
            // before Properties is added, so Properties always ends the menu.
            if (ObservableCommand.Observer != null)
            {
                ObservableCommand.Observer.AddCustomItemsToMenu(Attachment, _contextMenuItems);
            }

            _contextMenuItems.Add(
                new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Properties___,
                    Parameter = Attachment,
                    ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, this, CommandId.Rename)
                }); 
            
            // Notifies bindings that the menu list was replaced, since ContextMenuItems now
            // returns the new list.
            OnPropertyChanged(() => ContextMenuItems);
        }

        /// <summary>
        /// Each read creates a new window. Its view model wraps the attachment with the same Id
        /// taken from the parent's source collection, or null if none matches, rather than this
        /// node's Attachment instance.
        /// </summary>
        protected override Window EditorDialog
        {
            get {
                return new AttachmentEditorWindow(_ph) { Title = LocalizedStrings.AttachmentNodeVm_EditorDialog_Attachment_Properties, 
                    DataContext = new AttachmentVm(Parent.AttachmentSource.Attachments.FirstOrDefault(a => a.Id == Attachment.Id)) };
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the attachment from the parent's source collection
        /// while holding the project lock.
        /// </summary>
        public void DetachCmdExecute(object parameter)
        {
            using (var sl = new ScopesLogger())
            {
                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!locker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return ;
                    }

                    // Matches by Id because the source collection may hold a different instance
                    // than this node. If no match is found, the method returns without asking the
                    // user.
                    var a = Parent.AttachmentSource.Attachments.FirstOrDefault(attachment => attachment.Id == Attachment.Id);
                    if (a == null) return;
                    if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Do_you_want_to_detach_, a.Name), LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                    // NeedUpdate is set only once the user has answered Yes, so a declined detach
                    // leaves it unset.
                    locker.NeedUpdate = true;
                    Parent.AttachmentSource.Attachments.Remove(a);
                    _ph.RaiseCurrentObjectUpdated();
                    if (_parent != null)
                    {
                        // Clearing the parent's cached children and raising Children makes the
                        // parent rebuild its child nodes, which drops this node from the tree.
                        _parent._children = null;
                        _parent.OnPropertyChanged(() => Children);
                    }                    
                }
            }
        }

        public virtual bool DetachCmdCanExecute(object parameter)
        {
            return Attachment != null && !( Attachment.MasterObject is ProjectItem );
        }

        public override string ObjectType
        {
            get { return Attachment == null ? null : Attachment.GetType().Name; }
        }

        public BitmapSource Preview
        {
            get
            {
                // Only tried when the item has a document. A missing file or an empty path leaves
                // _preview null.
                if (_preview == null && Attachment.ProjectItem != null && Attachment.ProjectItem.Document != null)
                {
                    string path = Attachment.ProjectItem.GetLocalPath(false);
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (File.Exists(path))
                        {
                            _preview = ThumbnailExtractor.GetThumbnail(path, 256, 256,
                                                                    ThumbnailOptions.ThumbnailOnly);
                        }
                        // Freezing the WPF bitmap makes it read-only and usable from threads other
                        // than the one that created it.
                        if (_preview != null)
                            _preview.Freeze();
                    }

                }
                return _preview;
            }
        }

        /// <summary>
        /// Opens the properties editor under the project lock. When the dialog is accepted, it
        /// adopts the edited attachment and refreshes the node.
        /// </summary>
        public override void RenameCmdExecute(object parameter)
        {
            using (var sl = new ScopesLogger())
            {
                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!locker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, LocalizedStrings.AttachmentNodeVm_RenameCmdExecute_Edit_attachment,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // EditorDialog always returns an AttachmentEditorWindow, so this cast yields a
                    // fresh window each time.
                    var w = EditorDialog as AttachmentEditorWindow;

                    if (w.ShowDialog() == true)
                    {
                        locker.NeedUpdate = true;
                        // The dialog's view model supplies the attachment, which may be a
                        // different instance from the one this node held before.
                        Attachment = w.AttachmentVm.Attachment;
                        _ph.RaiseCurrentObjectUpdated(Attachment);
                        Name = Attachment != null ? Attachment.Name : "";
                        OnPropertyChanged(() => Name);
                        // The menu is rebuilt because an edit can turn the attachment into a
                        // version, which switches Open to Open as Read Only.
                        UpdateContextMenu();
                        if (w.AttachmentVm.VersionChanged)
                        {
                            // When the version changed, refreshes the browser for the folder of
                            // the selected version.
                            _ph.ProjectBrowserViewModel.Update(w.AttachmentVm.SelectedVersion.ParentFolder);
                        }
                    }                    
                }
            }
        }

        public override bool RenameCmdCanExecute(object parameter)
        {
            return Attachment != null;
        }

        /// <summary>
        /// Returns the first item in the flat item list that sits in a Sources folder and whose
        /// document's repository path equals itemPath exactly, or null if there is none.
        /// </summary>
        private ProjectItem GetContentItemWithPath(string itemPath)
        {
            return _ph.ProjectDocument.Project.ItemsFlat.FirstOrDefault(it => it.ParentFolder != null && it.ParentFolder.FolderRole == FolderRole.Sources &&
                                                                               it.Document != null && it.Document.RepositoryPath == itemPath);

        }

        /// <summary>
        /// When the attachment has no project item, offers to relink it to a source item at the
        /// same path without version. It then refreshes the linked item's local copy and shows an
        /// error if that fails.
        /// </summary>
        public void ReloadCmdExecute(object parameter)
        {
            using (var sl = new ScopesLogger())
            {
                if (Attachment == null) return;
                if (Attachment.ProjectItem == null)
                {
                    // Strips the version from the attachment's moniker so that a source item at
                    // the unversioned path can be matched.
                    var path = Attachment.RepositoryPath.GetMonikerWithoutVersion();
                    var item = GetContentItemWithPath(path);
                    if (item != null)
                    {

                        // The relink goes ahead only on Yes. No ends the command without the error
                        // shown further down.
                        if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.Linked0NotAvailableUse1Instead,
                                Attachment.RepositoryPath, path), LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Reload_Reference,
                            MessageBoxButton.YesNo, MessageBoxImage.Question)==MessageBoxResult.Yes)
                        {
                            using (var locker = new ProjectLocker(_ph.ProjectDocument))
                            {
                                if (!locker.Locked)
                                {
                                    Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, LocalizedStrings.AttachmentNodeVm_RenameCmdExecute_Edit_attachment,
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }

                                // Finds the master item and the attachment again, by Id, in the
                                // current project, so the relink is applied to the instances the
                                // project holds. If either is missing, the command ends silently.
                                var master = _ph.ProjectDocument.Project.ItemsFlat.FirstOrDefault(it => it.Id == Attachment.MasterObject.Id);
                                if (master == null) return;
                                var attachment =
                                    master.Attachments.FirstOrDefault(at => at.Id == Attachment.Id);
                                if (attachment == null) return;
                                Attachment = attachment;
                                // The lookup is repeated once the lock is held, rather than
                                // reusing the earlier result.
                                item = GetContentItemWithPath(path);
                                Attachment.ProjectItem = item;
                                locker.NeedUpdate = true;
                            }
                            // Runs after the lock is released. The relinked item may sit in
                            // another repository type, which changes the mapping flags and the
                            // menu.
                            UpdateItemPresentation();
                            UpdateContextMenu();
                        }
                        else
                            return;
                    }
                }
                // Reached when no matching source item was found, or when the relink lookup
                // returned null.
                if (Attachment.ProjectItem == null)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Cannot_find_the_project_item_, LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Reload_Reference,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var res = false;
                // Items in a Sources folder are refreshed through GetMappedPath, which reports
                // success through res. Any other item counts as refreshed when GetLocalPath(true)
                // returns a non-empty path.
                if (Attachment.ProjectItem.ParentFolder != null && Attachment.ProjectItem.ParentFolder.FolderRole == FolderRole.Sources)
                {
                    _ph.ProjectDocument.GetMappedPath(Attachment.ProjectItem, true, out res);
                }
                else
                    res = !string.IsNullOrEmpty(Attachment.ProjectItem.GetLocalPath(true));
                // A failed refresh only shows a message. The attachment keeps its relinked item.
                if (!res)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.CannotUpdateTheDocument, LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Reload_Reference,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        public bool ReloadCmdCanExecute(object parameter)
        {
            return Attachment != null;
        }
        public void OpenCmdExecute(object parameter)
        {
        }

        /// <summary>
        /// The open entries are always enabled.
        /// </summary>
        public bool OpenCmdCanExecute(object parameter)
        {
            return true;
        }
    }
}
