/*
 * Presents one project item as a tree node. The constructor and UpdateItemView work out the
 * repository mapping flags and the display name, margin and font weight from the wrapped
 * ProjectItem. UpdateContextMenu builds the node's menu from the same repository type, folder role
 * and version data, and binds each entry to a command method in this class. Most commands that
 * change the project take a ProjectLocker on the project document first and report problems
 * through Ump.Provider message boxes. After a change they set NeedUpdate and clear the cached
 * children on this node and its parent, so bindings re-read the tree. Children, Preview and
 * ConnectedUser are computed on demand from the item's document and attachments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DmsApi;
using DmsApi.Interfaces;
using PwdiProject;
using PwdiProjectPresentationDms;
using PwdiProjectPresentation.Controls;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.NodeViewModels
{
    public class ItemNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// Casts the base node's Object to ProjectItem, which gives null when Object is some other
        /// type. Members here dereference it directly, so Object must be a ProjectItem.
        /// </summary>
        private ProjectItem Pitem => Object as ProjectItem;
        /// <summary>
        /// Thumbnail cache filled by Preview. It stays null while no thumbnail could be made, and
        /// every later read of Preview then tries again.
        /// </summary>
        private BitmapSource _preview;

        /// <summary>
        /// Sets the attachment icon and runs the same two refreshes as UpdateItemView, so a new
        /// node shows its mapping flags and styled name at once.
        /// </summary>
        public ItemNodeViewModel(BaseTreeNodeWithCommandsVm parent, ProjectItem item, ProjectPresentationDocument.IProjectHolder ph) : base(parent, item, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/attachment.png";
            UpdateMappingState();
            UpdateItemStyles();
        }

        /// <summary>
        /// Works out the display text and emphasis. For an item named Plan with VersionUI B and
        /// Version #2, Name becomes "Plan (B)". With Version #0 it becomes Plan followed by the
        /// localized Initial label. The node is semi-bold and marked active only when it sits in an
        /// Update folder, the item is active and other versions exist.
        /// </summary>
        private void UpdateItemStyles()
        {
            if (Pitem.VersionUI != null)
            {
                // The indent margin applies only when a Version string exists. With VersionUI set
                // and Version null, the name still gets the VersionUI suffix, because null is not
                // equal to #0.
                if (Pitem.Version != null)
                {
                    Margin = "11 0 0 0";
                }
                Name = Pitem.Version != "#0" ? $"{Pitem.Name} ({Pitem.VersionUI})" : $"{Pitem.Name} ({LocalizedStrings.Initial})";
            }

            if (Pitem.ParentFolder.FolderRole == FolderRole.Update && Pitem.IsActive && Pitem.GetOtherVersions().Any())
            {
                FontWeight = FontWeights.SemiBold;
                IsActive = true;
            }
            else
            {
                // This branch resets both values, so a refresh after a version switch clears an
                // earlier active emphasis.
                FontWeight = FontWeights.Normal;
                IsActive = false;
            }
        }

        /// <summary>
        /// All five flags are cleared before one is set, so a repeated refresh leaves at most one
        /// flag true. When Document is null, the flags keep whatever values they had before.
        /// </summary>
        private void UpdateMappingState()
        {
            if(Pitem.Document != null)
            {
                IsPwMapped = false;
                IsLocalMapped = false;
                IsRsMapped = false;
                IsA360Mapped = false;
                IsProjectShareMapped = false;

                // A repository type not handled in this chain leaves every flag false.
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Dms)
                {
                    IsPwMapped = true;
                }
                else if (Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
                {
                    IsLocalMapped = true;
                }
                else if (Pitem.Document.Repository.RepositoryType == RepositoryType.RSMap)
                {
                    IsRsMapped = true;
                }
                else if (Pitem.Document.Repository.RepositoryType == RepositoryType.A360)
                {
                    IsA360Mapped = true;
                }
                else if (Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
                {
                    IsProjectShareMapped = true;
                }
            }
        }

        /// <summary>
        /// Re-reads the item after outside changes such as a version switch. It does not rebuild
        /// the context menu or the cached children.
        /// </summary>
        public override void UpdateItemView()
        {
            UpdateMappingState();
            UpdateItemStyles();
        }

        /// <summary>
        /// Rebuilds the menu list from scratch on each call and then raises ContextMenuItems, so
        /// bindings pick up the new list. Entries appear in the order they are added below. The
        /// observer sees the list before the final Properties entry is appended.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>();

            if(Pitem.Document != null)
            {
                // Plain Open is offered only for documents outside ProjectShare whose Version is
                // null or empty.
                if (Pitem.Document.Repository.RepositoryType != RepositoryType.ProjectShare)
                {
                    if (string.IsNullOrEmpty(Pitem.Version))
                    {
                        _contextMenuItems.Add(new ContextMenuItem
                        {
                            Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object, CommandId.Open)
                        });
                    }
                }

                // Read-only open is offered for DMS-mapped items and for every ProjectShare
                // document, whatever their Version.
                if(Pitem.IsPwMapped || Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
                {
                    _contextMenuItems.Add(new ContextMenuItem
                    {
                        Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open_as_Read_Only,
                        Parameter = Object,
                        ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object, CommandId.OpenReadOnly)
                    });
                }
            }

            // Create Local Copy appears only for Local documents in the Main folder. It goes
            // through OpenCmdExecute with CommandId.CreateLocalCopy.
            if(Pitem.ParentFolder.FolderRole == FolderRole.Main && Pitem.Document != null)
            {
                if(Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
                {
                    _contextMenuItems.Add(new ContextMenuItem
                    {
                        Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Create_Local_Copy,
                        Parameter = Object,
                        ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object, CommandId.CreateLocalCopy)
                    });
                }
            }

            // Items in an Update folder get no Exclude entry.
            if (Pitem.ParentFolder.FolderRole != FolderRole.Update)
            {
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.Exclude_item,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute, Object, CommandId.Delete)
                });
            }

            // This test uses the item's own mapping properties, not the node flags set in
            // UpdateMappingState. ShowInExplorerCmdCanExecute repeats the same test.
            if (Pitem.IsPwMapped || Pitem.IsProjectShareMapped || Pitem.IsLocallyMapped)
            {
                _contextMenuItems.Add(ContextMenuItem.Separator);
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Show_in_explorer,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(ShowInExplorerCmdCanExecute, ShowInExplorerCmdExecute, Object, CommandId.ShowInExplorer)
                });
            }

            // Only inactive DMS-mapped items inside an Update folder get this entry.
            // SetAsActiveCmdCanExecute also requires that other versions exist.
            if (Pitem.IsPwMapped && Pitem.ParentFolder.FolderRole == FolderRole.Update && !Pitem.IsActive)
            {
                _contextMenuItems.Add(ContextMenuItem.Separator);
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Set_as_active_version,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(SetAsActiveCmdCanExecute, SetAsActiveCmdExecute, Object, CommandId.SetAsActiveVersion)
                });
            }

            // Called with null only to decide whether the entry is shown. The same predicate then
            // acts as the command's can-execute check.
            if (DocumentPropertiesCmdCanExecute(null))
            {
                _contextMenuItems.Add(ContextMenuItem.Separator);
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Document_properties___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(DocumentPropertiesCmdCanExecute, DocumentPropertiesCmdExecute, Object, CommandId.DocumentProperties)
                });
            }

            // Observer is a static hook on ObservableCommand. When it is set, it receives this
            // node's Object and the list before the final Properties entry is added.
            if (ObservableCommand.Observer != null)
            {
                ObservableCommand.Observer.AddCustomItemsToMenu(Object, _contextMenuItems);
            }

            // Properties is always the last entry. It opens the editor through the rename command.
            _contextMenuItems.Add(ContextMenuItem.Separator);
            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___,
                Parameter = Object,
                ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, Object, CommandId.Rename)
            });

            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ContextMenuItems));
        }

        /// <summary>
        /// Excludes the item from the project. The lock is taken first and released when the using
        /// block ends. Each early exit shows an error box and leaves the project unchanged.
        /// </summary>
        public override void DeleteCmdExecute(object parameter)
        {
            using (var logger = new ScopesLogger())
            {
                using (var projectLocker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!projectLocker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project,
                            LocalizedStrings.Exclude_item,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    if (Object == null)
                    {
                        Ump.Provider.MsgBox(
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project,
                            LocalizedStrings.Exclude_item,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    // Two confirmations can occur: this general one, and a second one inside
                    // HandleDeleteThisItem when master projects link the item.
                    if (Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.ExcludeConfirmation, Object.Name),
                            LocalizedStrings.Exclude_item,
                            MessageBoxButton.YesNo, 
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // NeedUpdate is set only once HandleDeleteThisItem has removed the item,
                        // not when the user declined at the linked-projects prompt.
                        if (HandleDeleteThisItem())
                        {
                            projectLocker.NeedUpdate = true;
                            // Drops this node's children and raises Children. It then nulls the
                            // parent's cached children and raises Children on the parent, so
                            // bindings re-read both levels.
                            _children?.Clear();
                            Name = Object.Name;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                            _ph.RaiseCurrentObjectUpdated(null);
                            if (_parent != null)
                            {
                                _parent._children = null;
                                _parent.OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                            }
                        }
                    }
                }
            }
        }

        public bool ShowInExplorerCmdCanExecute(object parameter)
        {
            // The same items that get the Show in explorer menu entry.
            return Pitem.IsPwMapped || Pitem.IsProjectShareMapped || Pitem.IsLocallyMapped;
        }

        /// <summary>
        /// Opens the item's location according to repository type: a DMS moniker, a ProjectShare
        /// portal URL, Windows Explorer with a local file selected, or the repository path for any
        /// other type. Any exception, including one from a null Document, is caught and shown as a
        /// single cannot-open message.
        /// </summary>
        public void ShowInExplorerCmdExecute(object parameter)
        {
            try
            {
                if(Pitem.Document.Repository.RepositoryType == RepositoryType.Dms)
                {
                    var moniker = Dms.Provider.DocumentInfo.GetMoniker(Pitem.Document.RepositoryId);
                    if (moniker != null)
                    {
                        Process.Start(moniker);
                    }
                }
                else if(Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
                {
                    // The folder id comes from the parent folder's mapped repository folder when
                    // there is one, otherwise from the document's own parent id.
                    var url = ProjectShareAPI.GetPortalFileUrl(Pitem.ParentFolder.Project.ConnectProjectId, Pitem.ParentFolder.MappedRepositoryFolder != null ? Pitem.ParentFolder.MappedRepositoryFolder.RepositoryId : Pitem.Document.ParentRepositoryId, Pitem.Document.RepositoryId);
                    Process.Start(url);
                }
                else if (Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
                {
                    // For a path C:\p\a b.dwg, the arguments become /select, "C:\p\a b.dwg". The
                    // quotes keep a path with spaces as one argument, and /select highlights the
                    // file in its folder.
                    string args = "/select, \"" + Pitem.Document.RepositoryPath + "\"";
                    Process.Start("explorer.exe", args);
                }
                else
                {
                    Process.Start(Pitem.Document.RepositoryPath);
                }
            }
            catch 
            {
                Ump.Provider.MsgBox(LocalizedStrings.CannotOpenLocation, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }

        /// <summary>
        /// True only for DMS or Local documents. It controls both the menu entry and whether the
        /// command can run.
        /// </summary>
        public bool DocumentPropertiesCmdCanExecute(object parameter)
        {
            return Pitem.Document != null && (Pitem.Document.Repository.RepositoryType == RepositoryType.Dms || Pitem.Document.Repository.RepositoryType == RepositoryType.Local);
        }

        /// <summary>
        /// Each branch returns after its own work, and other repository types do nothing. For Local
        /// documents, RepositoryId is used as a file path and checked with File.Exists before the
        /// shell properties dialog opens.
        /// </summary>
        public void DocumentPropertiesCmdExecute(object parameter)
        {
            using (var logger = new ScopesLogger())
            {
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Dms)
                {
                    // Only FILE_NOT_FOUND is reported; other dialog results pass silently.
                    DmsDialogResult result = Dms.Provider.UI.DocumentProperties(Pitem.Document.RepositoryId);
                    if (DmsDialogResult.FILE_NOT_FOUND == result)
                    {
                        Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_The_file_is_not_existing, Pitem.Name),
                            LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_Properties,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    return;
                }
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
                {
                    if (File.Exists(Pitem.Document.RepositoryId))
                    {
                        Utils.Shell32.ShowFileProperties(Pitem.Document.RepositoryId);
                    }
                    else
                    {
                        Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_The_file_is_not_existing, Pitem.Name),
                            LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_Properties,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a new window and view model on each read, bound to the current project document
        /// and this item.
        /// </summary>
        protected override Window EditorDialog
        {
            get
            {
                return new ItemEditorWindow
                {
                    Title = LocalizedStrings.ItemNodeViewModel_EditorDialog_Item_Properties,
                    DataContext = new ItemEditorViewModel
                    {
                        ProjectDocument = _ph.ProjectDocument,
                        Item = Pitem
                    }
                };
            }
        }
        
        /// <summary>
        /// Returns false only when master projects link the item and the user declines. Otherwise
        /// it removes the item and returns true. DeleteCmdExecute calls it while holding the
        /// project lock.
        /// </summary>
        protected override bool HandleDeleteThisItem()
       {
           const int linkedProjectLimit = 5;
           var linkedProjects = _ph.ProjectDocument.Project.GetMasterProjects(new List<ProjectItem> {Pitem});
           if(linkedProjects.Count > 0)
           {
               // Joins at most five names with newlines. With seven linked projects, five names
               // are listed and "..." is appended. With three, a trailing newline is added
               // instead. Aggregate without a seed needs at least one element, which the Count
               // check above guarantees.
               var names = linkedProjects.Take(linkedProjectLimit).Select(item => item.Name).Aggregate((i, j) => i + "\n" + j);
               names += linkedProjects.Count > linkedProjectLimit ? "..." : "\n";
               // Surrounding newlines set the list apart from the message text. The count passed
               // to the template is the full total, not the number of names shown.
               names = "\n" + names + "\n";
               names = string.Format(LocalizedStrings.ItemNodeViewModel_HandleDeleteThisItem_Selected_to_exclude_item_is_linked_by_project_s_Are_you_sure_you_want_to_exclude_selected_item_anyway, linkedProjects.Count, names);
               if (MessageBoxResult.Yes != Ump.Provider.MsgBox(names, LocalizedStrings.ItemNodeViewModel_HandleDeleteThisItem_Exclude_item, MessageBoxButton.YesNo, MessageBoxImage.Question))
               {
                   return false;
               }
           }

           // Removes the item from the project model first, then from its parent folder, which
           // holds the tree's view of it.
           _ph.ProjectDocument.Project.Remove(Pitem);
           // Remove from Tree
           Pitem.ParentFolder.Remove(Pitem);
               
            return true;            
        }

        public void OpenCmdExecute(object parameter)
        {
        }

        public bool OpenCmdCanExecute(object parameter)
        {
            // Always true, so the Open, Open as Read Only and Create Local Copy entries are always
            // enabled.
            return true;
        }

        /// <summary>
        /// Makes this item the active version. Checks run in this order: the lock, the object being
        /// present, no master holding unsaved links, and user consent when more than one open
        /// document uses the item. Any failed check returns before the project changes. After a
        /// successful switch, changed attachments get their links reloaded and each distinct master
        /// is refreshed in the project browser.
        /// </summary>
        public void SetAsActiveCmdExecute(object parameter)
        {
            using (var logger = new ScopesLogger())
            {
                using (var projectLocker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!projectLocker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project,
                            LocalizedStrings.Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    if (Object == null)
                    {
                        Ump.Provider.MsgBox(
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project,
                            LocalizedStrings.Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    // The switch is refused outright while any master holds unsaved links to this
                    // item. Master names are joined with a newline followed by a carriage return
                    // for the error text.
                    var mastersWithNotSaveLinks = _ph.LinkReloader.GetMastersWithNotSaveLinksTo(new List<ProjectItem> { Pitem });
                    if (mastersWithNotSaveLinks.Any())
                    {
                        var messageMasterNames = mastersWithNotSaveLinks.Select(m => m.Name).Aggregate((a, b) => a + "\n\r" + b);
                        Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.NotSavedLinksVersionSwitchError, messageMasterNames),
                            LocalizedStrings.Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    // The count test comes first, so the question is asked only when more than one
                    // open document uses the item. Only the answer No stops the switch.
                    if (_ph.LinkReloader.GetUsagesInActiveDocumentsCount(Pitem) > 1 && 
                            Ump.Provider.MsgBox(
                                string.Format(LocalizedStrings.References0LinkedToMoreThanOneOpened, Pitem.Name),
                                LocalizedStrings.ItemNodeViewModel_SetAsActiveCmdExecute_Confirmation,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    
                    List<Attachment> updatedAttachments;
                    // A false result returns before NeedUpdate is set, so the tree is left
                    // untouched.
                    if (!_ph.ProjectDocument.SetAsActiveVersionWithSwitch(Pitem, out updatedAttachments, true))
                    {
                        return;
                    }
                    
                    projectLocker.NeedUpdate = true;

                    if (updatedAttachments.Any())
                    {
                        _ph.LinkReloader.ReloadLinks(updatedAttachments.ToList());
                    }

                    // Several attachments can share one master, so Distinct keeps one browser
                    // refresh per master. A master that is not a ProjectItem is passed as null.
                    var updatedParentItems = updatedAttachments.Select(a=>a.MasterObject).Distinct().ToList();
                    updatedParentItems.ForEach(m=>_ph.ProjectBrowserViewModel.Update(m as ProjectItem));
                    
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    _ph.RaiseCurrentObjectUpdated(null);
                    if (_parent != null)
                    {
                        _parent._children = null;
                        _parent.OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                }
            }
        }

        public bool SetAsActiveCmdCanExecute(object parameter)
        {
            // Enabled only for an inactive item that has at least one other version.
            return !Pitem.IsActive && Pitem.GetOtherVersions().Any();
        }
        
        /// <summary>
        /// Built on first read and cached. It holds a single AttachmentsNodeVm when the item has
        /// attachments and is empty otherwise. Setting _children to null, as the commands do,
        /// forces a rebuild on the next read.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    if (Pitem.Attachments != null && Pitem.Attachments.Count > 0)
                    {
                        _children.Add(new AttachmentsNodeVm(this, Pitem, _ph));
                    }
                }

                return _children;
            }
        }

        /// <summary>
        /// Loads a 256 by 256 shell thumbnail of the item's local file on first use. Null is
        /// returned without caching when there is no document, no local path, the file is missing
        /// or extraction gives nothing.
        /// </summary>
        public BitmapSource Preview
        {
            get
            {
                if (_preview != null)
                {
                    return _preview;
                }
                if (Pitem.Document == null)
                {
                    return null;
                }
                string fname = Pitem.GetLocalPath(false);
                if (string.IsNullOrEmpty(fname) || !File.Exists(fname))
                {
                    return null;
                }
                _preview = ThumbnailExtractor.GetThumbnail(fname, 256, 256, ThumbnailOptions.ThumbnailOnly);
                if (_preview != null)
                {
                    // Freezing makes the bitmap read-only, which WPF requires before a Freezable
                    // can be used from threads other than the one that created it.
                    _preview.Freeze();
                }
                return _preview;
            }
        }

        /// <summary>
        /// For a logged-in DMS connection with User u1 and Datasource ds1, the text is "u1 @ ds1".
        /// Every other case gives an empty string.
        /// </summary>
        public string ConnectedUser
        {
            get
            {
                if (!IsPwItem) return "";
                IConnection conn = Dms.Provider.GetConnectionByDocument(Pitem.Document.RepositoryId);
                if (conn == null || !conn.IsLoggedIn) return "";
                return conn.User + " @ " + conn.Datasource;
            }
        }

        /// <summary>
        /// True only when the item has a document in a DMS repository. ConnectedUser checks it
        /// first, so connections are looked up only for DMS items.
        /// </summary>
        public bool IsPwItem
        {
            get
            {
                if (Pitem.Document == null) return false;
                if (Pitem.Document.Repository.RepositoryType != RepositoryType.Dms) return false;
                return true;
            }
        }
    }
}
