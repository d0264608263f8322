/*
 * Drives the restore panel: it switches among the restore grid, a loading bar, a progress bar and
 * a version list, and starts restores through the shared restore service. The constructor
 * subscribes to singleton service events and to TCP progress and completion events.
 * RestoreNowCommandExecute builds the restore-set list, writes it, marks a restore as in progress
 * and awaits the service's restore. Progress and completion records are applied only while
 * ViewModelService.Instance.IsRestoreInProgress is set. Version history is loaded into the
 * Versions collection by VersionHistory, whose completion callbacks switch the panel to the
 * version view or back to the grid.
 */
using System;
using System.Threading;
using System.Windows;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using System.Collections.Generic;
using BriveDor.ViewModels.EVSOperations;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using IDComponent;
using IDComponent.Utility;
using System.Collections.ObjectModel;
using Client.Utility;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Windows.Data;
using IDComponent.TCP;
using BriveDor.ViewModels.TCP;
using IxteZo.RestoreModel;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using to = IDComponent.Utility.EVSGlobals;
using AttributeDetails = BriveDor.ViewModels.Utility.AttributeDetails;

namespace BriveDor.ViewModels.Restore {
    /// <summary>
    /// Only one content panel is meant to show at a time; SetRestoreGridVisible,
    /// SetFluidBarGridVisible, SetProgressBarGridVisible and SetVersionUIVisible each set the
    /// visibility flags together to choose it.
    /// </summary>
    public class RestoreCommonGrid : BaseViewModel {
        #region EventHandler

        public event IsViewLogClick IsViewLogClickRaised;

        #endregion

        #region Member Variables

        private bool isRestoreGridVisible;
        private bool isFluidBarVisible;
        private string restoreMessageInfo;
        /// <summary>
        /// Starts empty; SetRestoreLocation fills it, and the RestoreLocation setter keeps a
        /// trailing backslash on it.
        /// </summary>
        private string restoreLocation = string.Empty;
        private bool isRestoreToOrigChecked;
        private string dragRestoreLocation = string.Empty;
        private bool isAnyItemChecked;
        private bool isLoadingVisible;
        private bool isProgressBarVisible;
        private bool isVersionUIVisible;
        private bool isVersionVisible;
        private string _fileInProgress = string.Empty;
        private string progressPercentage = string.Empty;
        private double progressValue;
        private string elapsedTime = string.Empty;
        private string estimatedTimeLeft = string.Empty;
        private string completedFiles = string.Empty;
        private string remainingFiles = string.Empty;
        private string fileName = string.Empty;
        private bool isRestorePaused;
        private string totalStats = string.Empty;
        private bool isRestoreLocationVisible;
        /// <summary>
        /// Created on first read of PauseCommand.
        /// </summary>
        private RelayCommand pauseCommand;
        /// <summary>
        /// Selected version row; when it is non-null and the version view is showing, a restore is
        /// treated as a version restore.
        /// </summary>
        private VersionClass _version;
        /// <summary>
        /// Version number used in place of the selected row's when the restore command parameter is
        /// boxed true.
        /// </summary>
        private int _nondedupVersion;
        /// <summary>
        /// Passed by reference to VersionHistory, which fills it; Clear is used on it so the
        /// CollectionChanged hook stays attached.
        /// </summary>
        private ObservableCollection<VersionClass> _versions;
        private SynchronizationContext uisync;
        /// <summary>
        /// Replaced by the type given to ResetProperties during construction, so this default is
        /// overwritten at once.
        /// </summary>
        AuthListType _restoreType = AuthListType.OnlineTreeview;

        #endregion

        #region Constructor

        public RestoreCommonGrid(Util ObjUtil, SynchronizationContext uiContext, AuthListType RestoreType) {
            try {
                this.uisync = uiContext;
                // Sets up a fresh Versions collection and the idle grid state before any service
                // events are hooked.
                this.ResetProperties(RestoreType);
                // All three commands report that they can always execute.
                this.RestoreNowCommand = new RelayCommand(o => {
                    this.RestoreNowCommandExecute(o);
                }, o => { return true; });
                this.CloseVersionViewCOmmand = new RelayCommand(o => {
                    this.CloseVersionViewCOmmandExecute(o);
                }, o => { return true; });
                this.StopProgressCommand = new RelayCommand(o => {
                    this.StopProgressCommandExecute(o);
                }, o => { return true; });
                // An external stop request goes to the same handler as the Stop button.
                ViewModelService.Instance.StopRestore += this.StopProgressCommandExecute;

                this.ObjUtil = ObjUtil;
                RestoreViewModelService.Instance.RestoreMessageEventRaised += RestoreGrid_RestoreMessageEventRaised;
                // Version-view events are hooked only for the online tree type given here; later
                // calls to SetAuthListType do not change these subscriptions.
                if (RestoreType.Equals(AuthListType.OnlineTreeview)) {
                    RestoreViewModelService.Instance.PreviousVersionViewOpened += Instance_PreviousVersionViewOpened;
                    // Both handlers run on close, in this order: the grid is shown first, then the
                    // search-grid selection is cleared.
                    RestoreViewModelService.Instance.PreviousVersionViewClosed += SetRestoreGridVisible;
                    RestoreViewModelService.Instance.PreviousVersionViewClosed += UncheckSelectedItems;
                }
                RestoreViewModelService.Instance.IsAnyItemCheckedEventRaised += Instance_IsAnyItemCheckedEventRaised;
                // Hooks the TCP progress and completion events; their handlers ignore records
                // unless a restore is in progress.
                TCPWork();
            } catch (Exception ex) {
                // A failure here is only traced, and the object is still returned, possibly with
                // only part of its subscriptions in place.
                ObjUtil.Write_Trace("RestoreCommonGrid.RestoreCommonGrid " + ex.Message);
            }
        }

        #endregion

        #region Runtime Properties

        public bool IsRestoreGridVisible {
            get { return isRestoreGridVisible; }
            set {
                if(isRestoreGridVisible != value) {
                    isRestoreGridVisible = value;
                    RaisePropertyChanged("IsRestoreGridVisible");
                }
            }
        }

        /// <summary>
        /// Changing this also sets IsRestoreLocationVisible to the opposite value, so the location
        /// box hides while the loading bar shows. IsRestoreLocationVisible is notified before this
        /// property.
        /// </summary>
        public bool IsFluidBarVisible {
            get { return isFluidBarVisible; }
            set {
                if(isFluidBarVisible != value) {
                    isFluidBarVisible = value;
                    IsRestoreLocationVisible = !value;
                    RaisePropertyChanged("IsFluidBarVisible");
                }
            }
        }

        /// <summary>
        /// Raises a change notice on every set, even when the text is the same.
        /// </summary>
        public string RestoreMessageInfo {
            get { return restoreMessageInfo; }
            set {
                restoreMessageInfo = value;
                RaisePropertyChanged("RestoreMessageInfo");
            }
        }

        /// <summary>
        /// Always stores a path that ends in a backslash: "C:\Restore" becomes "C:\Restore\", and
        /// "D:\" is kept as is. A null value throws from EndsWith.
        /// </summary>
        public string RestoreLocation {
            get { return restoreLocation; }
            set {
                restoreLocation = value.EndsWith(@"\") ? value : value + @"\";
                RaisePropertyChanged("RestoreLocation");
            }
        }

        /// <summary>
        /// Used instead of RestoreLocation when RestoreNowCommandExecute runs as a drag-and-drop
        /// restore; it gets the same trailing-backslash rule.
        /// </summary>
        public string DragRestoreLocation {
            get { return dragRestoreLocation; }
            set {
                dragRestoreLocation = value.EndsWith(@"\") ? value : value + @"\";
                RaisePropertyChanged("DragRestoreLocation");
            }
        }

        /// <summary>
        /// Passed to the service's RestoreNow to choose restoring to the original location.
        /// </summary>
        public bool IsRestoreToOrigChecked {
            get { return isRestoreToOrigChecked; }
            set {
                if(isRestoreToOrigChecked != value) {
                    isRestoreToOrigChecked = value;
                    RaisePropertyChanged("IsRestoreToOrigChecked");
                }
            }
        }

        /// <summary>
        /// Kept in step with the service through Instance_IsAnyItemCheckedEventRaised; notifies on
        /// every set.
        /// </summary>
        public bool IsAnyItemChecked {
            get { return isAnyItemChecked; }
            set {
                isAnyItemChecked = value;
                RaisePropertyChanged("IsAnyItemChecked");
            }
        }

        public bool IsLoadingVisible {
            get { return isLoadingVisible; }
            set {
                if(isLoadingVisible != value) {
                    isLoadingVisible = value;
                    RaisePropertyChanged("IsLoadingVisible");
                }
            }
        }

        public bool IsProgressBarVisible {
            get { return isProgressBarVisible; }
            set {
                if(isProgressBarVisible != value) {
                    isProgressBarVisible = value;
                    RaisePropertyChanged("IsProgressBarVisible");
                }
            }
        }

        /// <summary>
        /// Hiding the version view clears _Version, so a later restore does not treat the old
        /// selection as a version restore. The service's copy of the flag is written only when it
        /// differs, which keeps the two from setting each other in a loop.
        /// </summary>
        public bool IsVersionUIVisible {
            get { return isVersionUIVisible; }
            set {
                if(isVersionUIVisible != value) {
                    if(value == false)
                        _Version = null;
                    if(RestoreViewModelService.Instance.IsVersionUIVisible != value)
                        RestoreViewModelService.Instance.IsVersionUIVisible = value;
                    isVersionUIVisible = value;
                    RaisePropertyChanged("IsVersionUIVisible");
                }
            }
        }

        public bool IsVersionVisible {
            get { return isVersionVisible; }
            set {
                if(isVersionVisible != value) {
                    isVersionVisible = value;
                    RaisePropertyChanged("IsVersionVisible");
                }
            }
        }

        #region ProgressFrame Properties

        /// <summary>
        /// The progress properties below skip the change notice when the value is unchanged, so
        /// repeated progress records with the same values do not refresh the view.
        /// </summary>
        public string FileInProgress {
            get { return _fileInProgress; }
            set {
                if(_fileInProgress == value) {
                    return;
                }
                _fileInProgress = value;
                RaisePropertyChanged("FileInProgress");
            }
        }

        /// <summary>
        /// An empty value means no progress is being shown. RestoreNowCommandExecute starts a new
        /// restore only while it is empty, and completion and stop clear it again.
        /// </summary>
        public string ProgressPercentage {
            get { return progressPercentage; }
            set {
                if(progressPercentage == value) {
                    return;
                }
                progressPercentage = value;
                RaisePropertyChanged("ProgressPercentage");
            }
        }

        /// <summary>
        /// Numeric 0 to 100 value parsed from the same percentage text as ProgressPercentage.
        /// </summary>
        public double ProgressValue {
            get { return progressValue; }
            set {
                if(progressValue == value) {
                    return;
                }
                progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }

        public string ElapsedTime {
            get { return elapsedTime; }
            set {
                if(elapsedTime == value) {
                    return;
                }
                elapsedTime = value;
                RaisePropertyChanged("ElapsedTime");
            }
        }

        public string EstimatedTimeLeft {
            get { return estimatedTimeLeft; }
            set {
                if(estimatedTimeLeft == value) {
                    return;
                }
                estimatedTimeLeft = value;
                RaisePropertyChanged("EstimatedTimeLeft");
            }
        }

        public string CompletedFiles {
            get { return completedFiles; }
            set {
                if(completedFiles == value) {
                    return;
                }
                completedFiles = value;
                RaisePropertyChanged("CompletedFiles");
            }
        }

        public string RemainingFiles {
            get { return remainingFiles; }
            set {
                if(remainingFiles == value) {
                    return;
                }
                remainingFiles = value;
                RaisePropertyChanged("RemainingFiles");
            }
        }

        public string FileName {
            get { return fileName; }
            set {
                if(fileName == value) {
                    return;
                }
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public bool IsRestorePaused {
            get { return isRestorePaused; }
            set {
                if(isRestorePaused == value)
                    return;
                isRestorePaused = value;
                RaisePropertyChanged("IsRestorePaused");
            }
        }

        /// <summary>
        /// Unlike the other progress properties, this one notifies even when the value is
        /// unchanged.
        /// </summary>
        public string TotalStats {
            get { return totalStats; }
            set {
                totalStats = value;
                RaisePropertyChanged("TotalStats");
            }
        }

        #endregion

        /// <summary>
        /// Reads the RESTORELOC setting on every set. When the setting is "1", the stored value is
        /// forced to false whatever the caller passed. For example, hiding the loading bar passes
        /// true here, but the box stays hidden under that setting.
        /// </summary>
        public bool IsRestoreLocationVisible {
            get { return isRestoreLocationVisible; }
            set {
                if(!IsRestoreLocSettingVisible())
                    value = false;
                isRestoreLocationVisible = value;
                RaisePropertyChanged("IsRestoreLocationVisible");
            }
        }
        #endregion

        #region Relay Commands

        public RelayCommand RestoreNowCommand { get; set; }
        public RelayCommand CloseVersionViewCOmmand { get; set; }
        public RelayCommand StopProgressCommand { get; set; }

        /// <summary>
        /// The lazily built command has no can-execute predicate; the setter can replace it.
        /// </summary>
        public RelayCommand PauseCommand {
            get {
                if(pauseCommand == null) {
                    pauseCommand = new RelayCommand(PauseCommandExecute);
                }
                return pauseCommand;
            }
            set {
                pauseCommand = value;
            }
        }



        /// <summary>
        /// Notifies under the name "_Version", which is what bindings must use.
        /// </summary>
        public VersionClass _Version {
            get { return _version; }
            set {
                _version = value;
                RaisePropertyChanged("_Version");
            }
        }

        public int _NondedupVersion {
            get { return _nondedupVersion; }
            set {
                _nondedupVersion = value;
                RaisePropertyChanged("_NondedupVersion");
            }
        }
        /// <summary>
        /// Notifies and then moves the CollectionChanged hook onto the new collection. The
        /// remove-then-add keeps a single subscription if the same instance is assigned twice. A
        /// null value throws after the notice has been raised.
        /// </summary>
        public ObservableCollection<VersionClass> Versions {
            get { return _versions; }
            set {
                _versions = value;
                RaisePropertyChanged("Versions");
                _versions.CollectionChanged -= Versions_CollectionChanged;
                _versions.CollectionChanged += Versions_CollectionChanged;
            }
        }

        /// <summary>
        /// Selects the first row as soon as the collection gains items and nothing is selected. For
        /// example, the first Add makes Count 1 and selects item 0; later adds do not replace it,
        /// and a Clear leaves Count 0, so nothing is selected.
        /// </summary>
        void Versions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if(Versions?.Count > 0 && _Version == null)
                _Version = Versions?.ElementAt(0);
        }
        /// <summary>
        /// Sorts only the default collection view by the Version property, ascending; the
        /// underlying collection order, which Versions_CollectionChanged reads, is unchanged.
        /// </summary>
        private void SortVersionsByDefault() {

            ICollectionView view = CollectionViewSource.GetDefaultView(Versions);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("Version", ListSortDirection.Ascending));
            view.Refresh();
        }

        /// <summary>
        /// Goes through the Versions setter, so the new empty collection gets the CollectionChanged
        /// hook.
        /// </summary>
        public void addVersion() {
            Versions = new ObservableCollection<VersionClass>();
        }

        #endregion

        #region Commands

        private void Instance_IsAnyItemCheckedEventRaised(bool isChecked) {
            IsAnyItemChecked = isChecked;
        }

        /// <summary>
        /// Returns the grid to its idle state: fresh versions, restore grid shown, loading bar off,
        /// nothing checked, the localized "retrieving data" message, and the version view hidden.
        /// </summary>
        public void ResetProperties(AuthListType authListType) {
            try {
                _restoreType = authListType;
                addVersion();
                SetRestoreGridVisible();
                IsFluidBarVisible = false;
                if(RestoreViewModelService.Instance.RestoreVM != null) {
                    // RestoreVM may not exist yet during early construction, so the
                    // original-location checkbox is shown only when it does.
                    RestoreViewModelService.Instance.RestoreVM.IsOriginalLocationCheckBoxVisible = true;
                }
                IsAnyItemChecked = false;
                RestoreMessageInfo = LocalizationUtility.GetLocalizedMessage("RETRIEVINGDATA");
                IsVersionUIVisible = false;
            } catch(Exception  ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.ResetProperties " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Changes only the restore type used for later restores; event subscriptions made in the
        /// constructor stay as they were.
        /// </summary>
        public void SetAuthListType(AuthListType authListType) {
            _restoreType = authListType;
        }

        /// <summary>
        /// The message is shown and the loading bar toggled together; through IsFluidBarVisible,
        /// this also hides or shows the location box.
        /// </summary>
        private void RestoreGrid_RestoreMessageEventRaised(string Message, bool visible) {
            RestoreMessageInfo = Message;
            IsFluidBarVisible = visible;
        }

        //To show restore versions when clicked on a file
        private void Instance_PreviousVersionViewOpened() {
            // Opens the version view for the selected file. It takes the file name from the search
            // grid of the current tree type, marks that tree as loading, disables the header and
            // shows the loading bar. It then asks VersionHistory to fill _versions, and the
            // completion or error callback finishes the switch. Clearing FileName first keeps the
            // old name from showing during the load.
            FileName = string.Empty;
            string filename = string.Empty;
            if(RestoreViewModelService.Instance.RestoreVM.restoreType == AuthListType.SnaphotTreeview) {
                filename = RestoreViewModelService.Instance.IsSearchGridEnabled(AuthListType.SnaphotTreeview, true);
                RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsCircularProgressVisible = true;
            } else {
                filename = RestoreViewModelService.Instance.IsSearchGridEnabled
                    (AuthListType.OnlineTreeview, true);
                RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsTreeLoading = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsCircularProgressVisible = true;
            }
            RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.IsRestoreHeaderEnabled = false;

            GlobalOperation objGlobalOperation = new GlobalOperation();
            // Alias of EVSGlobals; only DeviceId is set on it, and only for dedup servers.
            to toDropinfo = new to();

            if(UtilDedup.Instance.IsDedupServer) {
                toDropinfo.DeviceId = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
            } else if(ViewModelService.Instance.authlistType == AuthListType.TrashTreeview) {
                filename = RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.NondedupSelectedItem.FileName;
                RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.NondedupSelectedItem.SelectedTrashItem = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsNondedupTrashViewEnabled = false;
            }

            // The loading bar is shown before the version fetch starts.
            SetFluidBarGridVisible();
            try {
                // Cleared in place rather than replaced, so the instance passed by reference below
                // is the one the view is bound to.
                _versions.Clear();
                RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, false);
                VersionHistory objVersionHistory = new VersionHistory(ref _versions, filename, toDropinfo);
                // Both callbacks are attached before cont_VersionHistory starts the load.
                objVersionHistory.IsVersionLoadCompleted += RestoreCommonGrid_VersionLoadCompleted;
                objVersionHistory.IsVersionLoadCompletedWitherror += RestoreCommonGrid_VersionLoadCompletedWitherror;
                string DeviceID = string.Empty;
                if(UtilDedup.Instance.IsDedupServer) {
                    DeviceID = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                }
                // The device id stays empty unless the server is dedup; the last argument tells
                // the loader whether the trash view is active.
                objVersionHistory.cont_VersionHistory(false, DeviceID,
                    ViewModelService.Instance.authlistType == AuthListType.TrashTreeview);
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.PreviousVersionOpened: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Undoes the version-view setup after a failed load: it closes the version view and clears
        /// the loading flags on the tree that Instance_PreviousVersionViewOpened marked. The trash
        /// case clears RestoreTreeVM because that tree was marked regardless of type. It then
        /// returns to the restore grid.
        /// </summary>
        private void RestoreCommonGrid_VersionLoadCompletedWitherror() {
            IsVersionVisible = false;
            object ob = new object();
            CloseVersionViewCOmmandExecute(ob);
            try {
                if(RestoreViewModelService.Instance.RestoreVM.restoreType == AuthListType.SnaphotTreeview) {
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsCircularProgressVisible = false;
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = false;
                } else {
                    RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsCircularProgressVisible = false;
                    RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsTreeLoading = false;
                }
                if(ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && !UtilDedup.Instance.IsDedupServer) {
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = false;
                }
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.RestoreCommonGrid_VersionLoadCompletedWitherror " + ex.Message.ToString());
            }
            SetRestoreGridVisible();
        }

        /// <summary>
        /// Turns the service path into a quoted Windows path for the header. For example,
        /// "/C/Users/a.txt" is trimmed to "C/Users/a.txt"; its slash is at index 1, so "C/" becomes
        /// "C:/", giving "'C:\Users\a.txt'" after the slash swap. "Users/a.txt" has its first slash
        /// at 5, so it is only quoted, as "'Users\a.txt'".
        /// </summary>
        private void RestoreCommonGrid_VersionLoadCompleted(string val) {
            try {
                val = val.TrimStart('/');
                val = val.IndexOf('/') == 1 ? "'" + val.Replace(val.Substring(0, 2), (val.Substring(0, 1) + @":/")) + "'" : "'" + val + "'";
                FileName = val.Replace('/', '\\');
                // Shows the version list; the restore and search headers stay disabled until
                // CloseVersionViewCOmmandExecute re-enables the search header.
                SetVersionUIVisible();
                if(RestoreViewModelService.Instance.RestoreVM.restoreType == AuthListType.SnaphotTreeview) {
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsCircularProgressVisible = false;
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = false;
                } else {
                    RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsCircularProgressVisible = false;
                    RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsTreeLoading = false;
                }
                if(ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && !UtilDedup.Instance.IsDedupServer) {
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsTreeLoading = false;
                }
                RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.IsRestoreHeaderEnabled = false;
                RestoreViewModelService.Instance.RestoreVM.SearchResultHeaderVM.IsEnabled = false;
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.RestoreCommonGrid_VersionLoadCompleted " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Reads RESTORELOC from the profile under the log path; "1", after trimming, hides the
        /// location box. IsRestoreTooriginalVisible reads the same key under the app path with the
        /// opposite result.
        /// </summary>
        private bool IsRestoreLocSettingVisible() {
            string sRestoreLocSetting = string.Empty;
            ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "RESTORELOC", ref sRestoreLocSetting);
            if(sRestoreLocSetting.Trim() == "1")
                return false;
            return true;
        }

        /// <summary>
        /// Hiding the version view through IsVersionUIVisible also clears _Version. The restore
        /// options and search UI are re-enabled, and for non-dedup trash the trash view that
        /// Instance_PreviousVersionViewOpened disabled is turned back on.
        /// </summary>
        private void CloseVersionViewCOmmandExecute(object o) {
            try {
                IsVersionUIVisible = false;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
                RestoreViewModelService.Instance.RestoreVM.SearchResultHeaderVM.IsEnabled = true;
                RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, true);
                if(ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && !UtilDedup.Instance.IsDedupServer) {
                    RestoreViewModelService.Instance.RestoreVM.RestoreTreeVM.IsNondedupTrashViewEnabled = true;
                }
            } catch(Exception ex) {

                ObjUtil.Write_Trace("RestoreCommonGrid.CloseVersionViewCOmmandExecute " + ex.Message.ToString());
            }
        }
        private void HeaderVM_IsRestoreDeleteSelectedEvent() {
            try {
                // Uses the message handler so the "Deleting" text and the loading bar appear
                // together.
                RestoreGrid_RestoreMessageEventRaised("Deleting", true);
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.HeaderVM_IsRestoreDeleteSelectedEvent " + ex.Message.ToString());
            }
        }

        private void PauseCommandExecute(object o) {

        }

        /// <summary>
        /// Passes a plain object, so the bool cast in RestoreNowCommandExecute throws inside its
        /// inner try. That error is ignored, and the non-dedup version number is not applied.
        /// </summary>
        public void Restorenow() {
            try {
                object o = new object();
                RestoreNowCommandExecute(o);
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.Restorenow " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Starts a restore. The parameter o, when it is a boxed true, selects _NondedupVersion
        /// with size "0"; a null o skips that step. Drag-and-drop restores use the one set given
        /// instead of asking the service for a list. Because the method is async void, errors after
        /// the await are caught only by the try blocks in it.
        /// </summary>
        public async void RestoreNowCommandExecute(object o, bool isDragDropRestore = false, string dragDropRestoreSet = "") {
            try {
               
                // The in-progress flag is set first; the progress and completion handlers drop
                // every record until it is set.
                ViewModelService.Instance.IsRestoreInProgress = true;
                ViewModelService.Instance.RestoreInProgressType = _restoreType;
                RestoreViewModelService.Instance.RestoreVM.displayBackupSummary = true;
                //Setting values to progress bar property
                RestoreProgressViewModel.Instance.ProgressValue = 0;
                // Resets the shared progress view model so values from an earlier restore are not
                // shown.
                RestoreProgressViewModel.Instance.ProgressPercentage = string.Empty;
                RestoreProgressViewModel.Instance.ElapsedTime = string.Empty;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreGridEnabled = false;
                RestoreProgressViewModel.Instance.IsProgressBarVisible = false;
                List<string> backupRestoreSets = new List<string>();
                // With no version selected, the id, size and timestamp stay empty and WLIB stays
                // "0".
                string sBackupId = string.Empty, fileSize = string.Empty, WLIB = "0", timestamp = string.Empty;
                if(_Version != null) {
                    sBackupId = _version.Version.ToString();
                    fileSize = _version.Size;
                    WLIB = _version.Wlib;
                    // The version's date is passed on as Unix seconds, in text form.
                    timestamp = (Util.ConvertToUnixSeconds(_version.dttime, "")).ToString();
                }
                try {
                    if(o != null && (bool)o) {
                        sBackupId = _NondedupVersion.ToString();
                        RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum = sBackupId;
                        fileSize = "0";
                    }

                } catch(Exception ex) {
                }
                backupRestoreSets = !isDragDropRestore ? RestoreViewModelService.Instance.GetRestroreList(_restoreType, sBackupId, fileSize, WLIB, timestamp) : new List<string>() { dragDropRestoreSet };
                if(backupRestoreSets.Any()) {
                    // A version restore writes its set under "ListViewRestoreSet" and flags
                    // IsVersionRestore; other restores use the set name for the current type.
                    if(IsVersionUIVisible == true && _Version != null) {
                        ViewModelService.Instance.IsVersionRestore = true;
                        ViewModelUtility.WriteRestoreSetData(backupRestoreSets, "ListViewRestoreSet");
                    } else {
                        ViewModelService.Instance.IsVersionRestore = false;
                        ViewModelUtility.WriteRestoreSetData(backupRestoreSets, RestoreViewModelService.Instance.GetrestoreFileSetName(_restoreType));
                    }
                    SetFluidBarGridVisible();
                    // Writes the "not stopped" value to the stop file before starting, so a stop
                    // left from an earlier run does not end this one.
                    StopRestoreTransfer(false);
                    // A non-empty percentage means progress records from a running restore are
                    // still showing, so only the progress panel is brought back and no new restore
                    // is started.
                    if(string.IsNullOrEmpty(ProgressPercentage)) {
                        try {
                            await RestoreViewModelService.Instance.RestoreNow(isDragDropRestore ? DragRestoreLocation : RestoreLocation, IsRestoreToOrigChecked, _restoreType);
                        } catch(Exception ex) {
                            // On a failed start, the selection, the in-progress flag and the grid
                            // are all reset so the user can try again.
                            _Version = null;
                            ViewModelService.Instance.IsRestoreInProgress = false;
                            ObjUtil.Write_UITrace("Error in RestoreCommonGrid.RestoreNow: " + ex.Message.ToString());
                            RestoreViewModelService.Instance.RestoreVM.IsRestoreGridEnabled = true;
                            SetRestoreGridVisible();
                        }
                    } else {
                        SetProgressBarGridVisible();
                    }
                } else {
                    // No files to restore: an info box is shown on the UI thread, and the grid and
                    // search list are restored.
                    Application.Current.Dispatcher.Invoke(() => BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_NOFILES"), PopupType.Info | PopupType.OK));
                    ViewModelService.Instance.IsRestoreInProgress = false;
                    SetRestoreGridVisible();
                    RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, true);
                }
                // Cleared after each attempt, and after the awaited restore has returned, so the
                // next restore covers the full set unless a version is picked again.
                _Version = null;
            } catch(Exception ex) {
                ViewModelService.Instance.IsRestoreInProgress = false;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreGridEnabled = true;
                _Version = null;
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.RestoreNow: " + ex.Message.ToString());
            }
        }


        private void TCPWork() {
            TCPClientOperations.Instance.RestoreProgressResponseReceived += RestoreProgressResponseReceived;
            TCPClientOperations.Instance.RestoreCompletedMessageReceived += RestoreCompletedMessageReceived;
        }

        private void RestoreProgressResponseReceived(object sender, ProgressResponse e) {
            try {
                ParseProgressMessage(e);
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.RestoreProgressResponseReceived " + ex.Message.ToString());
            }
        }

        private void RestoreCompletedMessageReceived(object sender, BackupRestoreResult e) {
            try {
                OnRestoreCompleted(e);
            } catch(Exception ex) {
                ObjUtil.Write_Trace("RestoreCommonGrid.RestoreCompletedMessageReceived  " + ex.Message.ToString());
                
            }
        }

        /// <summary>
        /// Contents holds "::"-separated parts, which ProgressParser turns into attribute details.
        /// Only records whose description contains "PREP" reach the progress panel.
        /// </summary>
        private void ParseProgressMessage(ProgressResponse response) {
            try {
                // Only the records of this screen's own restore are taken, as OnRestoreCompleted
                // does.
                if(!ViewModelService.Instance.IsRestoreInProgress) {
                    return;
                }
                string[] responses = response.Contents.Split(new string[] { "::" }, StringSplitOptions.None);
                AttributeDetails fAttributes = ProgressParser.GetAttributeDetailsFromXml(responses, "restore");
                if(fAttributes != null && fAttributes.fDesc.Contains("PREP")) {
                    FillProgressDetails(fAttributes);
                }
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.ParseProgressMessage: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Does nothing once the restore is stopped. The first record that has a percentage
        /// switches to the progress panel. A percentage of "42.5" shows "42.5%" with value 42.5,
        /// and an empty one shows "0%" and 0. Counts read as "12 (3 MB)" from a count and a size.
        /// </summary>
        internal void FillProgressDetails(AttributeDetails fAttributes) {
            try {
                if(!ViewModelService.Instance.IsRestoreStopped) {
                    if(!string.IsNullOrEmpty(fAttributes.FileTotalPercentage) && !IsProgressBarVisible) {
                        SetProgressBarGridVisible();
                    }
                    ProgressPercentage = string.IsNullOrEmpty(fAttributes.FileTotalPercentage) ? "0%" : fAttributes.FileTotalPercentage + "%";
                    ProgressValue = string.IsNullOrEmpty(fAttributes.FileTotalPercentage) ? 0 : double.Parse(fAttributes.FileTotalPercentage);
                    FileInProgress = ViewModelUtility.FormatFileName(fAttributes.FileName) + " [" + fAttributes.FileSize + "]";
                    ElapsedTime = fAttributes.FileTotalElapse;
                    EstimatedTimeLeft = fAttributes.FileTotalLeft;
                    CompletedFiles = fAttributes.FileBackedupFilesCount.ToString() + " (" + fAttributes.FileCompletedSize + ")";
                    RemainingFiles = fAttributes.FileRemainingFilesCount.ToString() + " (" + fAttributes.FileRemainingSize + ")";
                }
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.FillProgressDetails: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Ignored unless a restore is in progress. Both outcomes clear the percentage, so the next
        /// RestoreNowCommandExecute starts fresh, re-enable the search list, show the grid and
        /// clear the in-progress flag.
        /// </summary>
        private void OnRestoreCompleted(BackupRestoreResult backupRestoreResult) {
            try {
                if(!ViewModelService.Instance.IsRestoreInProgress) {
                    return;
                }
                if(backupRestoreResult.Result) {
                    ProgressPercentage = string.Empty;
                    RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, true);
                    SetRestoreGridVisible();
                    // Only a successful restore writes BKPSUMMARYMSG as "0", under the app path.
                    ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BKPSUMMARYMSG", "0");
                    ViewModelService.Instance.IsRestoreInProgress = false;
                } else if(!backupRestoreResult.Result) {
                    ProgressPercentage = string.Empty;
                    RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, true);
                    SetRestoreGridVisible();
                    ViewModelService.Instance.IsRestoreInProgress = false;
                    // The error text is handed on after the in-progress flag has been cleared.
                    BackupRestoreUnsuccessful(backupRestoreResult.Errors);

                }
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.OnRestoreCompleted: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// An empty error is skipped. An error equal, after lowercasing, to the localized
        /// encryption-verification message flags a private-key authentication failure. A null error
        /// throws at ToLowerInvariant, and that error is traced.
        /// </summary>
        private void BackupRestoreUnsuccessful(string strerr) {
            try {
                if(strerr != "") {
                    if(strerr.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED")) {
                        ViewModelService.Instance.IsPrivateKeyAuthenticationFailed = true;
                    } else if(string.Compare(strerr, "account has been cancelled", true) == 0) {
                    } else if(string.Compare(strerr, LocalizationUtility.GetLocalizationString("MSG_LOG_ACT_CANCELLED"), true) == 0) {
                    }
                }
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.BackupRestoreUnsuccessful: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a stop command over TCP, writes the stop value to the stop file and resets the
        /// shell's taskbar state and percentages to -1. It does not clear IsRestoreInProgress, so a
        /// later completion record is still handled.
        /// </summary>
        public void StopProgressCommandExecute(object obj) {
            try {
                RestoreProgressViewModel.Instance.StopButtonContent = false;
                ProgressPercentage = string.Empty;
                RestoreViewModelService.Instance.IsSearchListViewEnabled(AuthListType.OnlineTreeview, true);
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(CurrentUserData.Username, false, "1"));
                StopRestoreTransfer(true);
                StopDisableActionMsgForAdvBackup();
                ShellViewModel.Instance(null).TaskBarProgressState = -1;
                ShellViewModel.Instance(null).RestorePercentage = -1;
                ShellViewModel.Instance(null).BackupPercentage = -1;
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.StopProgressCommandExecute: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Missing VMware or Hyper-V instances count as not subscribed, so the server start/stop
        /// status is reset only when one of those progress subscriptions is active.
        /// </summary>
        public void StopDisableActionMsgForAdvBackup() {
            if((VMWareViewModel.Instance?.VMwareRestoreVM?.isVMWareRestoreProgressSubScribed ?? false) || (HyperVControlViewModel.Instance?.HyperVBackupVM?.IsHypervBackupProgressSubScribed ?? false))
                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
        }

        /// <summary>
        /// Writes "3" to restore_term_&lt;Username&gt;.txt in the app path when stopping, and "0"
        /// otherwise; RestoreNowCommandExecute writes "0" before each start.
        /// </summary>
        public void StopRestoreTransfer(bool stop) {
            try {
                ObjUtil.WriteintoUTF8file(CurrentUserData.AppPath, "restore_term_" + CurrentUserData.Username + ".txt", stop ? "3" : "0", true);
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.StopRestoreTransfer: " + ex.Message.ToString());
            }
        }

        public void SetFluidBarGridVisible() {
            IsRestoreGridVisible = false;
            IsLoadingVisible = true;
            IsProgressBarVisible = false;
        }

        /// <summary>
        /// Also starts the progress view model's timer and hides that view model's own bar, while
        /// this grid's progress panel is shown.
        /// </summary>
        private void SetProgressBarGridVisible() {
            try {
                RestoreProgressViewModel.Instance.IsProgressBarVisible = false;
                RestoreProgressViewModel.Instance.StartTimer();
                IsRestoreGridVisible = false;
                IsLoadingVisible = false;
                IsProgressBarVisible = true;
            } catch(Exception) {

            }
        }

        /// <summary>
        /// Also re-enables the restore header, but only once RestoreVM exists, since this runs
        /// during construction.
        /// </summary>
        private void SetRestoreGridVisible() {
            try {
                IsRestoreGridVisible = true;
                IsLoadingVisible = false;
                IsProgressBarVisible = false;
                if(RestoreViewModelService.Instance.RestoreVM != null)
                    RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.IsRestoreHeaderEnabled = true;
            } catch(Exception) {

            }
        }
        /// <summary>
        /// Clears the search-grid selection for the current tree type when the version view closes.
        /// </summary>
        private void UncheckSelectedItems() {
            try {
                RestoreViewModelService.Instance.IsSearchGridEnabled(RestoreViewModelService.Instance.RestoreVM.restoreType, false);
            } catch(Exception) {

            }
        }

        /// <summary>
        /// Also hides the service's progress grid so the version list is the only content shown.
        /// </summary>
        private void SetVersionUIVisible() {
            IsRestoreGridVisible = false;
            IsLoadingVisible = false;
            IsProgressBarVisible = false;
            IsVersionUIVisible = true;
            RestoreViewModelService.Instance.ShowProgressGrid(false);
        }

        internal void SetProgressBarVisibilty() {
        }

        /// <summary>
        /// Uses the saved destination if there is one; otherwise it uses the user's Documents
        /// folder and saves it. The setter adds the trailing backslash before saving, so the saved
        /// path ends in one.
        /// </summary>
        public void SetRestoreLocation() {
            string sRestoreLocation = "";
            try {
                ObjUtil.Read_File(CurrentUserData.AppPath + "IBCOMMON\\", "RestoreDestination.txt", ref sRestoreLocation);
                if(!string.IsNullOrEmpty(sRestoreLocation)) {
                    RestoreLocation = sRestoreLocation;
                } else {
                    RestoreLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    WriteRestoreDestination(RestoreLocation);
                }
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.SetRestoreLocation: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Overwrites RestoreDestination.txt with the path in Unicode encoding.
        /// </summary>
        public void WriteRestoreDestination(string path) {
            try {
                ObjUtil.WriteFile(CurrentUserData.AppPath + "IBCOMMON\\", "RestoreDestination.txt", path, Encoding.Unicode, false);
            } catch(Exception ex) {
                ObjUtil.Write_UITrace("Error in RestoreCommonGrid.WriteRestoreDestination: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns true only when RESTORELOC, read from the profile under the app path and trimmed,
        /// is "1".
        /// </summary>
        public bool IsRestoreTooriginalVisible() {
            string RestoreTooriginalheader = string.Empty;
            ObjUtil.ReadUserProfile(GlobalOp.sAppPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "RESTORELOC", ref RestoreTooriginalheader);
            if(RestoreTooriginalheader.Trim() == "1")
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Signature of the IsViewLogClickRaised event; it takes no arguments.
        /// </summary>
        public delegate void IsViewLogClick();

        [DllImport("User32.dll")]
        public static extern Int32 FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(int hWnd);
    }
}
