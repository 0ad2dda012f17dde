/*
 * Backs the editor for one project attribute source: a CONNECT project id and name, a ProjectWise
 * work area and a display name. Assigning ProjectAttrSource copies the source's values into this
 * view model. The browse and remove commands then change those copies and raise the change
 * notifications themselves, because the id, name and work area properties do not. Every such
 * change ends with PopulateAttributes, which rebuilds the attribute preview either at once or in a
 * background task. Nothing reaches the source object until ApplyChangesToObject writes the copies
 * back and flags whether the id or work area differ.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Mappings;
using PwdiProjectPresentation.Messages;

namespace PwdiProjectPresentation.Editors
{
    public class ProjectAttrSourceEditorViewModel : PropertyObservable
    {
        #region private data

        /// <summary>
        /// The object being edited; it is read when assigned and written only by
        /// ApplyChangesToObject.
        /// </summary>
        private ProjectAttributesSource _projectAttrSource;
        private string _name;
        private bool _attributesAreLoading;
        /// <summary>
        /// Counts PopulateAttributes calls. Each call takes the new count as its token, and a
        /// background load adds its results only while its token is still the latest.
        /// </summary>
        private int _attributesLoad;

        #endregion

        #region construction/initialization

        public ProjectAttrSourceEditorViewModel()
        {
            // Each command pairs a can-execute check with its handler. The remove checks depend on
            // state that the handlers change, so the handlers call RaiseCanExecuteChanged
            // afterwards.
            BrowsePwCmd = new RelayCommand(BrowsePwCmdCanExecute, BrowsePwCmdExecute);
            BrowseConnectCmd = new RelayCommand(BrowseConnectCmdCanExecute, BrowseConnectCmdExecute);
            RemovePwCmd = new RelayCommand(RemovePwCmdCanExecute, RemovePwCmdExecute);
            RemoveConnectCmd = new RelayCommand(RemoveConnectCmdCanExecute, RemoveConnectCmdExecute);
            // Created empty here, before any source is assigned, because PopulateAttributes clears
            // it on every call.
            AtttributesWithValues = new ObservableCollection<AttributeWithValue>();
        }

        #endregion

        #region command execution approval

        /// <summary>
        /// Removing the work area is offered only while one is set, and removing the CONNECT
        /// project only while its id is non-empty; browsing is always allowed.
        /// </summary>
        public bool RemovePwCmdCanExecute(object parameter) { return null != WorkArea; }
        public bool RemoveConnectCmdCanExecute(object parameter) { return (!string.IsNullOrEmpty(ConnectedProjectId)); }
        public bool BrowseConnectCmdCanExecute(object parameter) { return true; }
        public bool BrowsePwCmdCanExecute(object parameter) { return true; }

        #endregion

        #region public properties and methods

        public ProjectAttributesSource ProjectAttrSource
        {
            get { return _projectAttrSource; }
            // The value must not be null, because its members are read at once. Of the values
            // copied here, only Name raises a notification, and that one is for OkEnabled.
            set 
            {
                _projectAttrSource = value;
                ConnectedProjectName = value.ConnectedProjectName;
                ConnectedProjectId = value.ConnectedProjectId;
                WorkArea = value.WorkArea;
                Name = value.Name;

                PopulateAttributes();
            }
        }

        #region Commands actions

        public void RemoveConnectCmdExecute(object parameter)
        {
            // Empty strings, not null, are stored; IsValidSource and the remove check treat both
            // alike through string.IsNullOrEmpty. The work area is kept, so a source that still
            // has one stays valid while Name is set.
            ConnectedProjectId = "";
            ConnectedProjectName = "";
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectId));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectName));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));

            // Re-evaluates the remove check, which now returns false because the id is empty.
            RemoveConnectCmd.RaiseCanExecuteChanged();

            PopulateAttributes();
        }

        public void RemovePwCmdExecute(object parameter)
        {
            // Only the work area is cleared and the CONNECT id and name are kept, so if an id is
            // set the next PopulateAttributes takes the background path.
            WorkArea = null;
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => WorkArea));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectId));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectName));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));

            RemovePwCmd.RaiseCanExecuteChanged();

            PopulateAttributes();
        }

        public void BrowseConnectCmdExecute(object parameter)
        {
            var projId = "";
            var projName = "";

            // ChooseProject fills projId and projName through ref; a false return leaves every
            // value here unchanged.
            if (!ConnectClient.ConnectClient.Instance.ChooseProject(LocalizedStrings.ProjectAttrSourceEditorViewModel_BrowseConnectCmdExecute_Select_Project, 0, ref projId, ref projName))
            {
                return;
            }

            // update name if not other has been chosen.
            if (string.IsNullOrEmpty(Name))
            {
                Name = projName;
            }

            ConnectedProjectId = projId;
            ConnectedProjectName = projName;

            // The Name setter notifies only OkEnabled, which is why Name is notified again here.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectId));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectName));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));

            // Both remove checks are re-evaluated; the connect one becomes true because the id is
            // now set.
            RemovePwCmd.RaiseCanExecuteChanged();
            RemoveConnectCmd.RaiseCanExecuteChanged();

            PopulateAttributes();
        }


        public void BrowsePwCmdExecute(object parameter)
        {
            // The dialog starts at the current work area's parent folder, or with an empty id when
            // no work area is set; SelectFolder replaces folderId through ref.
            var folderId = WorkArea != null ? WorkArea.ParentRepositoryId : "";
            if (PwdiProjectPresentationDms.Dms.Provider.UI.SelectFolder(LocalizedStrings.FolderEditorViewModel_BrowsePwCmdExecute_Select_folder_to_link, true, false, ref folderId, true) != DmsApi.DmsDialogResult.Ok)
                return;

            // A folder that is not a work area is rejected with an error, and nothing is changed.
            if (PwdiProjectPresentationDms.Dms.Provider.Folder.IsProject(folderId) == false)
            {
                Ump.Provider.MsgBox(LocalizedStrings.ProjectAttrSourceEditorViewModel_BrowsePwCmdExecute_Not_a_Work_Area_is_selected, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // update name if not other has been chosen.
            if (string.IsNullOrEmpty(Name))
            {
                Name = PwdiProjectPresentationDms.Dms.Provider.Folder.GetName(folderId);
            }

            // The reference is built after the name default, so OriginalName gets the folder name
            // when Name was empty. Any earlier work area is replaced.
            WorkArea = new RepositoryObjectRef
            {
                Repository = new Repository { RepositoryType = RepositoryType.ProjectWise },
                RepositoryId = folderId,
                RepositoryPath = PwdiProjectPresentationDms.Dms.Provider.Folder.GetMoniker(folderId),
                OriginalName = Name
            };

            //send a notification if property definitions have not been assigned
            if (PwdiProjectPresentationDms.Dms.Provider.Folder.GetProperties(folderId).Count == 0)
            {
                // The warning does not stop the selection; a work area without properties is still
                // stored.
                Ump.Provider.MsgBox(LocalizedStrings.ProjectAttrSourceEditorViewModel_BrowsePwCmdExecute_Selected_Work_Area_have_no_properties_, LocalizedStrings.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // checking if there is a connect project associated
            if (string.IsNullOrEmpty(ConnectedProjectId))
            {
                // The work area's associated project is taken over only when no CONNECT project is
                // set yet, so a project that is already set is never overwritten.
                var id = PwdiProjectPresentationDms.Dms.Provider.Folder.GetConnectedProject(folderId);
                // Guid.Empty means the work area has no associated project, so nothing is looked
                // up.
                if (id != Guid.Empty)
                {
                    // there is a project, see if we can get the name from connect client
                    var connectProject = ConnectClient.ConnectClient.Instance.GetProjectInfo(id.ToString());
                    // The id is stored only when its project info could be fetched, so an id is
                    // never kept without a name; otherwise the id stays empty and only a warning
                    // is shown.
                    if (connectProject != null)
                    {
                        ConnectedProjectName = connectProject.Name;
                        // Stored in the same Guid text form that was passed to GetProjectInfo.
                        ConnectedProjectId = id.ToString();
                    }
                    else
                    {
                        // connect is not available.
                        Ump.Provider.MsgBox(LocalizedStrings.ProjectAttrSourceEditorViewModel_BrowsePwCmdExecute_The_ProjectWise_project_associated_with_Work_Area_is_not_available, LocalizedStrings.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }

            // All five are raised because any of them may have changed on this path, and the
            // setters used above raise none of them.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => WorkArea));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectId));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ConnectedProjectName));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));
            RemovePwCmd.RaiseCanExecuteChanged();
            RemoveConnectCmd.RaiseCanExecuteChanged();

            // With a work area now set, PopulateAttributes reads the attributes on this thread.
            PopulateAttributes();
        }

        #endregion
        #region Commands

        public RelayCommand BrowsePwCmd { get; set; }
        public RelayCommand BrowseConnectCmd { get; set; }
        public RelayCommand RemovePwCmd { get; set; }
        public RelayCommand RemoveConnectCmd { get; set; }

        #endregion

        #region properties

        public string Name
        {
            get { return _name; }
            set
            {
                // Setting the same value does nothing. A change raises only OkEnabled, never Name
                // itself, so code that changes Name raises Name on its own, as the command
                // handlers do.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));
            }
        }
        public string ConnectedProjectName { get; private set; }
        public string ConnectedProjectId { get; private set; }
        /// <summary>
        /// Raises no notification; callers raise WorkArea themselves after changing it.
        /// </summary>
        public RepositoryObjectRef WorkArea { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Requires ProjectAttrSource to have been assigned. SourceWasChanged is set when the id or
        /// work area differs from the stored ones. A change to Name or ConnectedProjectName alone
        /// does not set it, and this method never clears it.
        /// </summary>
        public void ApplyChangesToObject()
        {
            if (_projectAttrSource.ConnectedProjectId != ConnectedProjectId ||
                _projectAttrSource.WorkArea != WorkArea)
            {
                SourceWasChanged = true;
            }

            _projectAttrSource.ConnectedProjectName = ConnectedProjectName;
            _projectAttrSource.ConnectedProjectId = ConnectedProjectId;
            _projectAttrSource.WorkArea = WorkArea;
            _projectAttrSource.Name = Name;
        }

        public bool SourceWasChanged { get; set; }

        /// <summary>
        /// Example: Name "Site" with id "" and no work area is invalid; adding either an id or a
        /// work area makes it valid. An empty Name is always invalid.
        /// </summary>
        public bool IsValidSource { get { return !string.IsNullOrEmpty(Name) && (!string.IsNullOrEmpty(ConnectedProjectId) || (null != WorkArea)); } }

        /// <summary>
        /// OK follows validity exactly; it is the property the handlers notify after any change
        /// that can alter it.
        /// </summary>
        public bool OkEnabled { get { return IsValidSource; } }

        public bool AttributesAreLoading
        {
            get { return _attributesAreLoading; }
            set
            {
                // Each real change notifies both this flag and its inverse AttributesAreReady, so
                // bindings to either stay in step.
                if (_attributesAreLoading == value)
                    return;
                _attributesAreLoading = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AttributesAreLoading));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AttributesAreReady));
            }
        }

        public bool AttributesAreReady { get { return !AttributesAreLoading; } }

        /// <summary>
        /// Rebuilds the preview from the current id and work area. The list is cleared first, so a
        /// removed source shows no attributes, and a load that an earlier call started adds nothing.
        /// </summary>
        private void PopulateAttributes()
        {
            AtttributesWithValues.Clear();
            var load = ++_attributesLoad;
            // The reader is given a new source holding only the current id and work area, not the
            // edited object.
            var reader = new ProjectAttrReader(new ProjectAttributesSource() { ConnectedProjectId = this.ConnectedProjectId, WorkArea = this.WorkArea });

            // if we are opening a ConnectProject wait for the list to be ready
            if (!string.IsNullOrEmpty(this.ConnectedProjectId) && this.WorkArea == null)
            {
                // Set before the task starts; only the continuation of the latest load sets it
                // back. This path is taken, for example, after BrowseConnect on a source with no
                // work area.
                this.AttributesAreLoading = true;
                // Items are added through the calling (UI) thread's Dispatcher, taken here,
                // because the bound collection must change on the UI thread.
                var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                // The continuation runs whether the read succeeded or failed. Invoke hands it to
                // the UI thread and blocks the pool thread until it has run.
                Task.Factory.StartNew(() => reader.Attributes).ContinueWith(
                    t => dispatcher.Invoke(
                        (Action) (() =>
                        {
                            // A later call has rebuilt the list; this load's attributes are not its own.
                            if (load != _attributesLoad) return;
                            // On failure the innermost exception's message is shown, and the list
                            // stays empty because it was cleared above.
                            if (t.IsFaulted)
                                Ump.Provider.MsgBox(t.Exception.GetBaseException().Message, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            else
                                foreach (var attribute in t.Result)
                                {
                                    this.AtttributesWithValues.Add(new AttributeWithValue(attribute));
                                }

                            // Reached on both success and failure, so the loading flag cannot stay
                            // set for the latest load.
                            this.AttributesAreLoading = false;
                        })))
                        ;
            }
            else
            {
                // An earlier load, if one runs, no longer fills the list, so it is not loading.
                this.AttributesAreLoading = false;
                // Read on the calling thread. An exception from the reader here propagates to the
                // command handler that called PopulateAttributes.
                foreach (var attribute in reader.Attributes)
                {
                    this.AtttributesWithValues.Add(new AttributeWithValue(attribute));
                }
            }
        }

        #endregion

        #region public properties
        public ObservableCollection<AttributeWithValue> AtttributesWithValues { get; set; }
        public ProjectAttrSourceWindow ProjectAttrSourceWindow { get; set; }
        #endregion

        #endregion
    }
}
