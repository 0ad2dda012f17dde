/*
 * Backs a settings panel whose visibility is SettingsShown and which CloseCmd closes. The two
 * selections read and write Settings.Default directly, and each set saves it at once, so there is
 * no separate apply step. Showing the panel raises both selections again so that the view rereads
 * the stored values.
 */
using System.Collections.Generic;
using System.Linq;
using PwdiProjectPresentation.Properties;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Editors
{
    public class SettingsViewModel : PropertyObservable
    {
        #region private data

        private bool _settingsShown;
        /// <summary>
        /// The choices offered for the recent-list size; SelectedRecentListSize does not check that
        /// the stored value is one of them.
        /// </summary>
        private readonly List<int> _numberOfItemsValues = new List<int>
        {
            3,
            5, 
            7, 
            12, 
            25
        };

        /// <summary>
        /// Each entry pairs a localized label with the SourceType that the default-source setting
        /// stores as an int.
        /// </summary>
        private readonly List<DefSourceItem> _defaultSourceItemsValues = new List<DefSourceItem>
        {
            new DefSourceItem { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_Do_Not_Use, SourceType = SourceType.NotSet } ,
            new DefSourceItem { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_CONNECT, SourceType = SourceType.Connect },
            new DefSourceItem { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_ProjectWise, SourceType = SourceType.ProjectWise }
        };

        #endregion

        #region construction/initialization

        public SettingsViewModel()
        {
            CloseCmd = new RelayCommand(CloseCmdCanExecute, CloseCmdExecute);
        }

        #endregion

        #region commands

        public RelayCommand CloseCmd { get; set; }

        #endregion

        #region commands handlers

        public void CloseCmdExecute(object parameter)
        {
            SettingsShown = false;
        }

        public bool CloseCmdCanExecute(object parameter)
        {
            return true;
        }

#endregion

#region public properties and methods

        public bool SettingsShown
        {
            get { return _settingsShown; }
            set
            {
                // Unchanged values are ignored, so setting true on a panel that is already shown
                // raises nothing.
                if (_settingsShown == value) return;
                _settingsShown = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SettingsShown));
                // Only on showing: the stored settings may have changed while the panel was
                // hidden, and raising both again makes the bound controls pick up the current
                // values.
                if (_settingsShown)
                {
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedSource));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedRecentListSize));
                }
            }
        }

        public List<DefSourceItem> AllowedSources
        {
            get { return _defaultSourceItemsValues; }
        }

        public List<int> AllowedRecentListSizes
        {
            get { return _numberOfItemsValues; }
        }


        public DefSourceItem SelectedSource
        {
            get
            {
                // Matches the stored int against each item's SourceType; if none matches, null is
                // returned and no item is selected.
                return 
                    _defaultSourceItemsValues.FirstOrDefault(s => (int) s.SourceType == Settings.Default.DefaultProjectSource);
            }
            set
            {
                // value must not be null; its SourceType is stored as an int and saved
                // immediately.
                Settings.Default.DefaultProjectSource =(int)value.SourceType;
                Settings.Default.Save();
            }
        }

        public int SelectedRecentListSize
        {
            get { return Settings.Default.MaxListSize; }
            set
            {
                Settings.Default.MaxListSize = value;
                Settings.Default.Save();
            }
        }

#endregion
    }
}
