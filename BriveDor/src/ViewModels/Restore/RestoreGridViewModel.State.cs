/*
 * Holds the restore grid's fields, commands and bindable flags, with no logic of its own. The
 * fields are public, so the other parts of the class and outside callers read and write them
 * directly. The flag and text properties raise PropertyChanged for the views on every set.
 * IsTreeLoading alone also forwards its value to IsRestoreTreeLoadCompleted, and the subscription
 * map has a lock object of its own.
 */
namespace BriveDor.ViewModels.Restore
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows.Input;
    using IDComponent.Utility;
    using IxteZo.RestoreModel;
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using TreeControls.Tree;

    /// <summary>
    /// The restore grid's own state: the tree, its type, the search results and the flags the
    /// context menu and the views bind to. The behaviour sits in the other partial files.
    /// </summary>
    public partial class RestoreGridViewModel
    {
        /// <summary>
        /// Handler type of SelectedItemsListModeified; it passes no data, so a subscriber reads
        /// SelectedItemsList itself.
        /// </summary>
        public delegate void SelectedItemsListModifiedHandler();

        /// <summary>Products whose trees cannot be renamed (the local and portable ones).</summary>
        public enum Application
        {
            /// <summary>
            /// The members carry set values of 2 and 3 rather than starting at 0.
            /// </summary>
            TalviVel = 2,
            DriveImage = 3
        }

        /// <summary>Raised after the tree is reloaded, so the view resets its columns.</summary>
        public event GridViewResetHandler GridViewReset;
        /// <summary>
        /// The name is kept as spelled, and subscribers attach with this exact name.
        /// </summary>
        public event SelectedItemsListModifiedHandler SelectedItemsListModeified;
        public event IsRestoreTreeAnyItemIsChecked IsRestoreTreeAnyItemIsCheckedEvent;

        /// <summary>
        /// A public field, not a property, so assigning it raises no change notification.
        /// </summary>
        public TreeList _treeList;
        /// <summary>
        /// The context to post work back to; it stays null until something assigns it.
        /// </summary>
        public SynchronizationContext uiContext;
        public AuthList authlist;
        public bool onlineRestoreModel;
        public bool isReindexApplicable;
        /// <summary>
        /// Nullable, so null means no start date is set.
        /// </summary>
        public DateTime? startDate;
        /// <summary>
        /// Starts empty, never null, so callers can compare it without a null check.
        /// </summary>
        public string deletedAIProviderName = string.Empty;
        public List<string> EnumRstSet = new List<string>();
        /// <summary>
        /// Separate from SelectedItem, and a plain List, so changing its contents notifies no
        /// binding.
        /// </summary>
        public List<SearchResultModel> SelectedItemsList = new List<SearchResultModel>();
        /// <summary>Restores of each tree type currently subscribed to progress.</summary>
        private readonly Dictionary<AuthListType, int> _subscriptionCountByType = new Dictionary<AuthListType, int>();
        /// <summary>
        /// Lock object for _subscriptionCountByType; it is readonly so every caller locks the same
        /// instance, since a Dictionary cannot take concurrent writes.
        /// </summary>
        private readonly object _subscriptionLock = new object();

        public AuthListType RestoreType { get; set; }
        public ComboBoxItemDeviceID SelectedMachine { get; set; }
        public SearchResultModel SelectedItem { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string SelectedWimVersion { get; set; } = string.Empty;
        public string RestoreFileName { get; set; }
        /// <summary>
        /// Sorting starts by Name, and IsAscendingSort starts as false.
        /// </summary>
        public string SortByColumnName { get; set; } = "Name";
        public string ContextMenuSearchPath { get; set; }
        /// <summary>The item chosen in the non-dedup trash list.</summary>
        public NonDedupTrashFile NondedupSelectedItem { get; set; }
        /// <summary>
        /// The commands are settable but raise no notification, so they must be assigned before the
        /// view binds to them.
        /// </summary>
        public ICommand SelectItemsCommand { get; set; }
        public ICommand SearchShareCommand { get; set; }
        public ICommand SearchPreviousVersionCommand { get; set; }
        public ICommand SearchPrevVersionCommand { get; set; }
        public ICommand SearchGetFolderSizeCommand { get; set; }
        public ICommand ReIndexFilesFoldersCommand { get; set; }
        public ICommand ReCreateDbCommand { get; set; }
        public ICommand PreviousVersionCOmmand { get; set; }
        public ICommand NonDedupTrashPrevButtonCommand { get; set; }
        public ICommand NonDedupTrashNextButtonCommand { get; set; }
        public ICommand NonDedupRestoreVersionsCommand { get; set; }
        public ICommand MouseDoubleClick { get; set; }
        public ICommand GetFolderSizeCommand { get; set; }
        public ICommand GetDeviceQuotaCommand { get; set; }
        public ICommand ContextSearchDeleteCommand { get; set; }
        public ICommand ContextMenuSearchCommand { get; set; }
        public ICommand ContextMenuRefreshCommand { get; set; }
        public ICommand ContextMenuNonDedupRenameCommand { get; set; }
        /// <summary>
        /// These auto-properties raise no PropertyChanged, so a view bound to them sees only the
        /// value read when binding.
        /// </summary>
        public bool IsAscendingSort { get; set; }
        public bool IsContextMenuRefreshClicked { get; set; }
        public bool IsDedupTrash { get; set; }
        public bool IsDedupViewTrashClicked { get; set; }
        public bool IsLocalSearchViewClicked { get; set; }
        public bool IsSearchViewClicked { get; set; }
        public bool IsViewTrashClicked { get; set; }
        private bool _isTreeLoading;
        /// <summary>
        /// Raises PropertyChanged and then IsRestoreTreeLoadCompleted with the new value on every
        /// set, for both true and false, even when the value does not change.
        /// </summary>
        public bool IsTreeLoading { get { return _isTreeLoading; } set { _isTreeLoading = value; RaisePropertyChanged("IsTreeLoading"); IsRestoreTreeLoadCompleted?.Invoke(value); } }
        private bool _isCircularProgressVisible;
        /// <summary>
        /// Each backed property below assigns its field and raises PropertyChanged under a string
        /// name on every set, with no equality check; renaming a property means changing its string
        /// too.
        /// </summary>
        public bool IsCircularProgressVisible { get { return _isCircularProgressVisible; } set { _isCircularProgressVisible = value; RaisePropertyChanged("IsCircularProgressVisible"); } }
        private bool _isSearchListViewEnabled;
        public bool IsSearchListViewEnabled { get { return _isSearchListViewEnabled; } set { _isSearchListViewEnabled = value; RaisePropertyChanged("IsSearchListViewEnabled"); } }
        private bool _isWaterMarkVisible;
        public bool IsWaterMarkVisible { get { return _isWaterMarkVisible; } set { _isWaterMarkVisible = value; RaisePropertyChanged("IsWaterMarkVisible"); } }
        private bool _isShareCMVisible;
        public bool IsShareCMVisible { get { return _isShareCMVisible; } set { _isShareCMVisible = value; RaisePropertyChanged("IsShareCMVisible"); } }
        private bool _isPreviousVersionCMVisible;
        public bool IsPreviousVersionCMVisible { get { return _isPreviousVersionCMVisible; } set { _isPreviousVersionCMVisible = value; RaisePropertyChanged("IsPreviousVersionCMVisible"); } }
        private bool _isNonDedupRenameToVisible;
        public bool IsNonDedupRenameToVisible { get { return _isNonDedupRenameToVisible; } set { _isNonDedupRenameToVisible = value; RaisePropertyChanged("IsNonDedupRenameToVisible"); } }
        private bool _isReIndexFilesFoldersVisible;
        public bool IsReIndexFilesFoldersVisible { get { return _isReIndexFilesFoldersVisible; } set { _isReIndexFilesFoldersVisible = value; RaisePropertyChanged("IsReIndexFilesFoldersVisible"); } }
        private bool _isNonDedupRestoreVersionsVisible;
        public bool IsNonDedupRestoreVersionsVisible { get { return _isNonDedupRestoreVersionsVisible; } set { _isNonDedupRestoreVersionsVisible = value; RaisePropertyChanged("IsNonDedupRestoreVersionsVisible"); } }
        private bool _isSearchGridEnabled;
        public bool IsSearchGridEnabled { get { return _isSearchGridEnabled; } set { _isSearchGridEnabled = value; RaisePropertyChanged("IsSearchGridEnabled"); } }
        private bool _isSearchInProgress;
        public bool IsSearchInProgress { get { return _isSearchInProgress; } set { _isSearchInProgress = value; RaisePropertyChanged("IsSearchInProgress"); } }
        private bool _isSearchCMVisible;
        public bool IsSearchCMVisible { get { return _isSearchCMVisible; } set { _isSearchCMVisible = value; RaisePropertyChanged("IsSearchCMVisible"); } }
        private bool _isLocalRestoreVisibleContext;
        public bool IsLocalRestoreVisibleContext { get { return _isLocalRestoreVisibleContext; } set { _isLocalRestoreVisibleContext = value; RaisePropertyChanged("IsLocalRestoreVisibleContext"); } }
        private bool _isFolderSizeCMVisible;
        public bool IsFolderSizeCMVisible { get { return _isFolderSizeCMVisible; } set { _isFolderSizeCMVisible = value; RaisePropertyChanged("IsFolderSizeCMVisible"); } }
        private bool _isRefreshCMVisible;
        public bool IsRefreshCMVisible { get { return _isRefreshCMVisible; } set { _isRefreshCMVisible = value; RaisePropertyChanged("IsRefreshCMVisible"); } }
        private bool _isRecreateDBVisible;
        public bool IsRecreateDBVisible { get { return _isRecreateDBVisible; } set { _isRecreateDBVisible = value; RaisePropertyChanged("IsRecreateDBVisible"); } }
        private bool _isRestoreVisualCueVisible;
        public bool IsRestoreVisualCueVisible { get { return _isRestoreVisualCueVisible; } set { _isRestoreVisualCueVisible = value; RaisePropertyChanged("IsRestoreVisualCueVisible"); } }
        private bool _restoreErrorMessageVisible;
        /// <summary>
        /// Pairs with RestoreErrorMessage: one controls visibility and the other holds the text,
        /// and each is set separately.
        /// </summary>
        public bool RestoreErrorMessageVisible { get { return _restoreErrorMessageVisible; } set { _restoreErrorMessageVisible = value; RaisePropertyChanged("RestoreErrorMessageVisible"); } }
        private bool _istreeenabled;
        public bool Istreeenabled { get { return _istreeenabled; } set { _istreeenabled = value; RaisePropertyChanged("Istreeenabled"); } }
        private bool _getDeviceQuotaVisibilty;
        public bool GetDeviceQuotaVisibilty { get { return _getDeviceQuotaVisibilty; } set { _getDeviceQuotaVisibilty = value; RaisePropertyChanged("GetDeviceQuotaVisibilty"); } }
        private bool _isVersionColumnVisible;
        public bool IsVersionColumnVisible { get { return _isVersionColumnVisible; } set { _isVersionColumnVisible = value; RaisePropertyChanged("IsVersionColumnVisible"); } }
        private bool _isDataRestoring;
        public bool IsDataRestoring { get { return _isDataRestoring; } set { _isDataRestoring = value; RaisePropertyChanged("IsDataRestoring"); } }
        private bool _isNondedupTrashViewEnabled;
        public bool IsNondedupTrashViewEnabled { get { return _isNondedupTrashViewEnabled; } set { _isNondedupTrashViewEnabled = value; RaisePropertyChanged("IsNondedupTrashViewEnabled"); } }
        private string _noItemsWatermarkText = string.Empty;
        /// <summary>
        /// The text properties start as empty strings, so bindings never show null before the first
        /// set.
        /// </summary>
        public string NoItemsWatermarkText { get { return _noItemsWatermarkText; } set { _noItemsWatermarkText = value; RaisePropertyChanged("NoItemsWatermarkText"); } }
        private string _restoreErrorMessage = string.Empty;
        public string RestoreErrorMessage { get { return _restoreErrorMessage; } set { _restoreErrorMessage = value; RaisePropertyChanged("RestoreErrorMessage"); } }
        private string _contextMenuNonDedupRenameText = string.Empty;
        public string ContextMenuNonDedupRenameText { get { return _contextMenuNonDedupRenameText; } set { _contextMenuNonDedupRenameText = value; RaisePropertyChanged("ContextMenuNonDedupRenameText"); } }
        private string _contextMenuSearchText = string.Empty;
        public string ContextMenuSearchText { get { return _contextMenuSearchText; } set { _contextMenuSearchText = value; RaisePropertyChanged("ContextMenuSearchText"); } }
        private string _restoreRootNode = string.Empty;
        public string RestoreRootNode { get { return _restoreRootNode; } set { _restoreRootNode = value; RaisePropertyChanged("RestoreRootNode"); } }
        private string _rootNodeName = string.Empty;
        public string RootNodeName { get { return _rootNodeName; } set { _rootNodeName = value; RaisePropertyChanged("RootNodeName"); } }
        private ObservableCollection<SearchResultModel> _searchResultList = new ObservableCollection<SearchResultModel>();
        /// <summary>
        /// Replacing the collection raises PropertyChanged for the new instance, while adding or
        /// removing items relies on ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<SearchResultModel> SearchResultList { get { return _searchResultList; } set { _searchResultList = value; RaisePropertyChanged("SearchResultList"); } }
    }
}
