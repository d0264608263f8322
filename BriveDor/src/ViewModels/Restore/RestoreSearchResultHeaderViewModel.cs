/*
 * Backs the header shown above restore search results: visibility, search text, the search
 * location and placeholder, and a version list with its selection. Its three commands are built on
 * first read and each raises a parameterless event for the owning view to handle. The constructor
 * subscribes to RestoreViewModelService's item-checked event, which keeps the delete button and
 * the checked flag in step with the result selection. Changing the selected version while the
 * header is visible pushes it to RestoreViewModelService and re-applies the current global search
 * text.
 */
using BriveDor.ViewModels.BaseViewModels;
using IDComponent.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using System.Collections.ObjectModel;

namespace BriveDor.ViewModels.Restore
{
    public class RestoreSearchResultHeaderViewModel : BaseViewModel
    {
        #region private members
        private bool _isEnabled = true;
        private bool _isVisible;
        private bool _isVersionVisible;
        private ObservableCollection<string> wimlibVersionList = new ObservableCollection<string>();
        private string selectedVersion = string.Empty;
        private bool isOnlineSearch;
        private bool isAnyItemChecked;
        private string _searchText;
        private bool _isDeleteBtnEnabled;
        private RelayCommand _goBackCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _shareCommand;

        /// <summary>
        /// Start out as the cloud search location and cloud placeholder until a caller sets
        /// otherwise.
        /// </summary>
        private string searchLocation = Constants.SearchCloudLocation;
        private string searchHeaderName = Constants.PlaceHolderCloud;
        #endregion private members

        #region events
        public event DefaultEventHandler GoBackEvent;
        public event DefaultEventHandler DeleteEvent;
        public event DefaultEventHandler ShareEvent;
        #endregion events

        #region properties
        /// <summary>
        /// These setters notify on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { _isVisible = value; RaisePropertyChanged("IsVisible"); } }
        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; RaisePropertyChanged("IsEnabled"); } }
        public bool IsVersionVisible { get { return _isVersionVisible; } set { _isVersionVisible = value; RaisePropertyChanged("IsVersionVisible"); } }
        public ObservableCollection<string> WimlibVersionList
        {
            get
            {
                return wimlibVersionList;
            }
            set
            {
                if (wimlibVersionList != value)
                {
                    wimlibVersionList = value;
                    RaisePropertyChanged("WimlibVersionList");
                }
            }
        }
        public string SelectedVersion
        {
            get
            {
                return selectedVersion;
            }
            set
            {
                if (selectedVersion == value)
                { return; }
                selectedVersion = value;
                RaisePropertyChanged("SelectedVersion");
                // The version is forwarded only while the header is visible, so selections made
                // while hidden stay local; a null selection is forwarded but does not re-apply the
                // search.
                if (IsVisible)
                {
                    RestoreViewModelService.Instance.SelectedWimVersion = selectedVersion;
                    if (selectedVersion != null)
                    {
                        // Assigns the global search text to itself so that property's setter runs
                        // again with the new version already stored.
                        ViewModelService.Instance.SearchText = ViewModelService.Instance.SearchText;
                    }
                } 
            }
        }

        public string SearchLocation
        {
            get
            {
                return searchLocation;
            }
            set
            {
                searchLocation = value;
                RaisePropertyChanged("SearchLocation");
            }
        }

        public string SearchHeaderName
        {
            get
            {
                return searchHeaderName;
            }
            set
            {
                searchHeaderName = value;
                RaisePropertyChanged("SearchHeaderName");
            }
        }

        public bool IsOnlineSearch
        {
            get
            {
                return isOnlineSearch;
            }
            set
            {
                isOnlineSearch = value;
                RaisePropertyChanged("IsOnlineSearch");
            }
        }

        public bool IsAnyItemChecked
        {
            get
            {
                return isAnyItemChecked;
            }
            set
            {
                // Notifies only on a real change, so repeated events with the same state raise
                // nothing.
                if (isAnyItemChecked != value)
                {
                    isAnyItemChecked = value;
                    RaisePropertyChanged("IsAnyItemChecked");
                }
            }
        }


        public string SearchText { get { return _searchText; } set { _searchText = value; RaisePropertyChanged("SearchText"); } }
        public bool IsDeleteBtnEnabled { get { return _isDeleteBtnEnabled; } set { _isDeleteBtnEnabled = value; RaisePropertyChanged("IsDeleteBtnEnabled"); } }
        #endregion properties

        #region commands
        /// <summary>
        /// Built on first read; a caller may replace it through the setter, after which the getter
        /// returns the replacement. The other two commands work the same way.
        /// </summary>
        public RelayCommand GoBackCommand
        {
            get
            {
                if (_goBackCommand == null)
                {
                    _goBackCommand = new RelayCommand(RaiseGoBackEvent);
                }
                return _goBackCommand;
            }
            set
            { _goBackCommand = value; }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand(RaiseDeleteEvent);
                }
                return _deleteCommand;
            }
            set
            { _deleteCommand = value; }
        }

        public RelayCommand ShareCommand
        {
            get
            {
                if (_shareCommand == null)
                {
                    _shareCommand = new RelayCommand(RaiseShareEvent);
                }
                return _shareCommand;
            }
            set
            { _shareCommand = value; }
        }
        #endregion commands

        #region constructors
        public RestoreSearchResultHeaderViewModel()
        {
            // From here on the service's event holds a reference to this instance, and each
            // notification sets both the delete-button state and IsAnyItemChecked.
            RestoreViewModelService.Instance.IsAnyItemCheckedEventRaised += Instance_IsAnyItemCheckedEventRaised;
        }

        #endregion constructors

        #region methods
        /// <summary>
        /// Hides the header and clears the search text; the version list, selection and location
        /// are left as they are.
        /// </summary>
        public void ResetProperties()
        {
            IsVisible = false;
            SearchText = Constants.EMPTY_STRING;
        }

        private void Instance_IsAnyItemCheckedEventRaised(bool isChecked)
        {
            IsDeleteBtnEnabled = isChecked;
            IsAnyItemChecked = isChecked;
        }
        #endregion methods

        #region eventhandlers
        private void RaiseGoBackEvent(object obj)
        {
            // Does nothing when no handler is attached; the command parameter is ignored by all
            // three raisers.
            GoBackEvent?.Invoke();
        }

        private void RaiseDeleteEvent(object obj)
        {
            DeleteEvent?.Invoke();
        }

        private void RaiseShareEvent(object obj)
        {
            ShareEvent?.Invoke();
        }

        #endregion eventhandlers
    }
}
