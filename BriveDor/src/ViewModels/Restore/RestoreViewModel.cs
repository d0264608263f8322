namespace BriveDor.ViewModels.Restore
{
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.Utility;

    /// <summary>
    /// The restore screen: one grid per tree type (online, local/express, wimlib, snapshot and
    /// trash), the header grids and the flags RestoreViewModelService reaches through RestoreVM.
    /// </summary>
    public partial class RestoreViewModel : BaseViewModel
    {
        public RestoreGridViewModel RestoreOnlineTreeVM;
        public RestoreGridViewModel RestoreExpressTreeVM;
        public RestoreGridViewModel RestoreWimlibLocalTreeVM;
        public RestoreGridViewModel RestoreTreeVM;
        public RestoreSearchResultHeaderViewModel SearchResultHeaderVM;
        public RestoreCommonHeaderGrid RestoreCommonHeaderVM;
        public RestoreTrashHeaderViewModel RestoreTrashHeaderVM;
        public RestoreCommonGrid RestoreCommonGrid;
        public AuthListType restoreType;
        public string NonDedupVersionNum;
        public bool displayBackupSummary;
        public bool IsSearchDeleteExecuted;
        /// <summary>Watches the drives for the drop of a drag-and-drop restore from the trees.</summary>
        public WatcherSystem DragDropDriveWatcher = new WatcherSystem();

        /// <summary>The restore screen's view (RestoreMainControl) makes the one restore view model.</summary>
        public System.Windows.Controls.UserControl userControl;
        /// <summary>Asks the view to confirm a restore to the original location; true when confirmed (the view then restores).</summary>
        public event System.Func<bool, bool> RaiseRtoWindowEvent;

        public RestoreViewModel() : this(System.Threading.SynchronizationContext.Current)
        {
        }

        public RestoreViewModel(System.Threading.SynchronizationContext uiContext)
        {
            // Registered first: the grids and the service reach the screen through RestoreVM.
            ViewModelServices.RestoreViewModelService.Instance.RestoreVM = this;
            RestoreOnlineTreeVM = new RestoreGridViewModel(AuthListType.OnlineTreeview, uiContext);
            RestoreExpressTreeVM = new RestoreGridViewModel(AuthListType.LocalTreeview, uiContext);
            RestoreWimlibLocalTreeVM = new RestoreGridViewModel(AuthListType.WimlibLocalTreeview, uiContext);
            RestoreTreeVM = new RestoreGridViewModel(AuthListType.SnaphotTreeview, uiContext);
            SearchResultHeaderVM = new RestoreSearchResultHeaderViewModel();
            RestoreCommonHeaderVM = new RestoreCommonHeaderGrid();
            RestoreTrashHeaderVM = new RestoreTrashHeaderViewModel();
            RestoreCommonGrid = new RestoreCommonGrid(ObjUtil, uiContext, AuthListType.OnlineTreeview);
        }

        public bool IsRestoreToOrigChecked
        {
            get { return RestoreCommonGrid.IsRestoreToOrigChecked; }
            set { RestoreCommonGrid.IsRestoreToOrigChecked = value; RaisePropertyChanged("IsRestoreToOrigChecked"); }
        }

        /// <summary>
        /// Restore now: a restore to the original location not yet confirmed goes through the
        /// view's confirmation, which restores again with isRtoConfirmed on yes.
        /// </summary>
        public void RestoreNowButtonCommandExecute(object o, bool isDragDropRestore, string dragDropRestoreSet, bool isRtoConfirmed)
        {
            if (IsRestoreToOrigChecked && !isRtoConfirmed && RaiseRtoWindowEvent != null)
            {
                RaiseRtoWindowEvent(true);
                return;
            }
            RestoreCommonGrid.RestoreNowCommandExecute(o, isDragDropRestore, dragDropRestoreSet);
        }

        private bool isRestoreGridEnabled;
        public bool IsRestoreGridEnabled { get { return isRestoreGridEnabled; } set { isRestoreGridEnabled = value; RaisePropertyChanged("IsRestoreGridEnabled"); } }
        private bool isOriginalLocationCheckBoxVisible;
        public bool IsOriginalLocationCheckBoxVisible { get { return isOriginalLocationCheckBoxVisible; } set { isOriginalLocationCheckBoxVisible = value; RaisePropertyChanged("IsOriginalLocationCheckBoxVisible"); } }
        private bool isRestoreOptionEnabled;
        public bool IsRestoreOptionEnabled { get { return isRestoreOptionEnabled; } set { isRestoreOptionEnabled = value; RaisePropertyChanged("IsRestoreOptionEnabled"); } }
        private bool isLoading;
        public bool IsLoading { get { return isLoading; } set { isLoading = value; RaisePropertyChanged("IsLoading"); } }
        private bool isAnyItemChecked;
        public bool IsAnyItemChecked { get { return isAnyItemChecked; } set { isAnyItemChecked = value; RaisePropertyChanged("IsAnyItemChecked"); } }
        private bool isOnlineRestoreVisible;
        public bool IsOnlineRestoreVisible { get { return isOnlineRestoreVisible; } set { isOnlineRestoreVisible = value; RaisePropertyChanged("IsOnlineRestoreVisible"); } }
        private bool isLocalRestoreVisible;
        public bool IsLocalRestoreVisible { get { return isLocalRestoreVisible; } set { isLocalRestoreVisible = value; RaisePropertyChanged("IsLocalRestoreVisible"); } }
        private bool isExpressRestoreVisible;
        public bool IsExpressRestoreVisible { get { return isExpressRestoreVisible; } set { isExpressRestoreVisible = value; RaisePropertyChanged("IsExpressRestoreVisible"); } }
    }
}
