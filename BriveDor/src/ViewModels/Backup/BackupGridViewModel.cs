/*
 * Keeps one backup set's grid state in step with the UI and the background backup service: the
 * item collections, the lock flag, the scan text and the per-entry size and count. The constructor
 * reads the set type and name first, creates the commands and collections, and then attaches
 * handlers to the ViewModelService and BackupViewModelService singletons, so later events find a
 * named set with non-null collections. Stop and pause requests are passed on as marker files,
 * profile values and TCP pause commands. Enumeration statistics are matched to grid rows by path,
 * and rows whose path cannot be found on disk are relabelled as missing or invalid. Several
 * handlers act only on default dedup-server sets, found by the "Default BackupSet_" name prefix.
 */
using IDComponent;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Threading;
using Client.Utility;
using System.Windows;
using Microsoft.Win32;
using BriveDor.ViewModels.TCP;
using IDComponent.MFTEnumeration;
using FileInfo = System.IO.FileInfo;
using IDUserControlLib.ViewModels.Utility;
using IxteZo;
using UserControls;
using System.Threading;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Backup
{
    public partial class BackupGridViewModel : BaseViewModel
    {
        #region Public members

        /// <summary>
        /// The constructor attaches VmService_HandleServiceStopped to this event of the same
        /// instance, so raising it runs that handler here.
        /// </summary>
        public event EventHandler HandleServiceStopped;

        /// <summary>
        /// Each command below is built in the constructor with a can-execute predicate that returns
        /// true, so the bound controls stay enabled whatever state the view model is in.
        /// </summary>
        public RelayCommand ModifyBackupSetCommand { get; private set; }

        public RelayCommand BackupNowCommand { get; set; }

        public RelayCommand ShowSchedulerCommand { get; private set; }

        public RelayCommand RemoveAllCommand { get; set; }

        public RelayCommand ShowMappedDrivesCommand { get; set; }

        public RelayCommand RemoveSelectedItemsCommand { get; set; }

        public RelayCommand RefreshItemsCommand { get; set; }

        public RelayCommand CopyselectedCommand { get; set; }

        public RelayCommand ArchiveCleanupCommand { get; set; }

        public RelayCommand PasteselectedCommand { get; set; }

        /// <summary>
        /// Stores the selected items in the tree view control
        /// </summary>
        public Utility.ExtendedList<string> SelectedTreeViewItems { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow exclude
        /// </summary>
        public bool ShouldDisplayExcludeContextMenuItem { get; set; }

        /// <summary>
        /// Public and nullable; EnumerationStatsReceived only reschedules this timer when it is
        /// already non-null and never creates it.
        /// </summary>
        public System.Threading.Timer backupsetTimer;

        #endregion

        #region Private Members

        /// <summary>
        /// Filled in the constructor from the "scheduletermfile" resource; Instance_StopBackup
        /// writes "3" into this file under the log path while a scheduled backup is running.
        /// </summary>
        private string SCH_TERM_FILE = string.Empty;

        /// <summary>
        /// Backing text for ScanningStats; the language-change handler looks for its zero-files
        /// form to decide whether to rebuild or reinitialise it.
        /// </summary>
        private string scanningStats = string.Empty;

        /// <summary>
        /// Looked up in the constructor from the "IBID_DISKIMAGEEXE" resource key.
        /// </summary>
        private string IBID_DISKIMAGEBACKUPEXE = string.Empty;

        /// <summary>
        /// Cleared just before the bucket-creation handler writes the backup set XML.
        /// </summary>
        List<string> oldList = new List<string>();

        private string progressTitle = string.Empty;

        private bool isMappedDriveAuthenticationRequired;

        private bool isScanningInProgress;

        private long EstBackupSetSize;

        #endregion

        #region Public Properties
        /// <summary>
        /// Wraps mappedItems and raises the change only when a different collection instance is
        /// assigned; items added to the same collection are reported by ObservableCollection
        /// itself.
        /// </summary>
        public ObservableCollection<BackupSetModel> NetworkItems
        {
            get
            {
                return mappedItems;
            }
            set
            {
                if (mappedItems != value)
                {
                    mappedItems = value;
                    RaisePropertyChanged("NetworkItems");
                }
            }
        }
        /// <summary>
        /// Drive letters or UNC paths that still need credentials; ShowMappedDrivesCommandExecute
        /// reduces it to one entry per drive or server and removes those that become reachable.
        /// </summary>
        List<string> lstAuthenticationReqDrives = new List<string>();

        /// <summary>
        /// ShowMappedDrivesCommandExecute sets this back to false once every entry in
        /// lstAuthenticationReqDrives has been cleared; the setter raises the change only when the
        /// value differs.
        /// </summary>
        public bool IsMappedDriveAuthenticationRequired
        {
            get
            {
                return isMappedDriveAuthenticationRequired;
            }
            set
            {
                if (isMappedDriveAuthenticationRequired != value)
                {
                    isMappedDriveAuthenticationRequired = value;
                    RaisePropertyChanged("IsMappedDriveAuthenticationRequired");
                }
            }
        }

        /// <summary>
        /// Static, so the value is shared by every instance of this view model rather than held per
        /// grid.
        /// </summary>
        private static bool displayBackupSummary = false;

        private static bool IsMappedDriveGridVisible = false;

        /// <summary>
        /// Captured in the constructor from the creating thread; it is null if that thread has no
        /// synchronization context.
        /// </summary>
        private System.Threading.SynchronizationContext uiContext;

        private string backupDestinationPath = string.Empty;

        private bool isBackupGridVisible = false;
        private ObservableCollection<BackupSetModel> defaultItems;
        private ObservableCollection<BackupSetModel> mappedItems;

        /// <summary>
        /// Holds the default grid rows that the enumeration handlers and UpdatePathCollection
        /// update in place; a change is raised only when a different collection instance is
        /// assigned.
        /// </summary>
        public ObservableCollection<BackupSetModel> Items
        {
            get
            {
                return defaultItems;
            }
            set
            {
                if (defaultItems != value)
                {
                    defaultItems = value;
                    RaisePropertyChanged("Items");
                }
            }
        }


        public bool IsBackupGridVisible
        {
            get
            {
                return isBackupGridVisible;
            }
            set
            {
                if (isBackupGridVisible != value)
                {
                    isBackupGridVisible = value;
                    RaisePropertyChanged("IsBackupGridVisible");
                }
            }
        }

        private bool isBackupContentLocked = false;
        /// <summary>
        /// Unlike most properties here, the setter raises the change on every assignment, even when
        /// the value is the same.
        /// </summary>
        public bool IsBackupContentLocked
        {
            get
            {
                return isBackupContentLocked;
            }
            set
            {
                isBackupContentLocked = value;
                RaisePropertyChanged("IsBackupContentLocked");
            }
        }


        private bool isDataBackingUp;

        public bool IsDataBackingUp
        {
            get { return isDataBackingUp; }
            set
            {
                if (isDataBackingUp == value)
                    return;
                isDataBackingUp = value;
                RaisePropertyChanged("IsDataBackingUp");
            }
        }



        /// <summary>
        /// Raises the change on every assignment; Instance_ApplicationLanguageChanged inspects this
        /// text before deciding how to refresh it.
        /// </summary>
        public string ScanningStats
        {
            get
            {
                return scanningStats;
            }
            set
            {


                scanningStats = value;
                RaisePropertyChanged("ScanningStats");
            }
        }

        string localBackupDestination = string.Empty;

        /// <summary>
        /// The constructor compares this value to choose between the mapped-drive visibility
        /// subscription and the online tree view subscription.
        /// </summary>
        public BackupSetType InstanceType { get; set; }

        /// <summary>
        /// UpdateLockStatus reads this to choose which remote-manage flag goes into
        /// IsBackupContentLocked; a value matching none of the three control types leaves the lock
        /// unchanged.
        /// </summary>
        public Util.BackupControlType BackupControlType { get; set; }






        bool isBackupSetEmpty;
        public bool IsBackupSetEmpty
        {
            get
            {
                return isBackupSetEmpty;
            }
            set
            {
                if (isBackupSetEmpty == value)
                {
                    return;
                }
                isBackupSetEmpty = value;
                RaisePropertyChanged("IsBackupSetEmpty");
            }
        }


        private string backupType = string.Empty;
        /// <summary>
        /// Set from the constructor argument; the setter raises no change, and the constructor
        /// compares the value case-insensitively to "online" before subscribing to
        /// RefreshBackupset.
        /// </summary>
        public string BackupType
        {
            get { return backupType; }
            set
            {
                if (backupType != value)
                {
                    backupType = value;

                }
            }
        }

        private string backupSetName = string.Empty;

        /// <summary>
        /// The enumeration and bucket-creation handlers test this name for the "Default BackupSet_"
        /// prefix, and the first-login handler compares it to the default set name.
        /// </summary>
        public string BackupSetName
        {
            get { return backupSetName; }
            set
            {
                if (backupSetName == value)
                    return;
                backupSetName = value;
                RaisePropertyChanged("BackupSetName");
            }
        }

        BackupSetType backupSetType;

        private DiskImageOpType bdiskimagerunning;
        /// <summary>
        /// Plain stored value with no change notification; Instance_StopBackup writes the
        /// disk-image stop marker when it equals NonDiskImageBackup.
        /// </summary>
        public DiskImageOpType bDiskImageRunning
        {
            get
            {
                return bdiskimagerunning;
            }
            set
            {
                bdiskimagerunning = value;
            }
        }

        private bool isFullScreenExpand;
        /// <summary>
        /// After raising its own change, the setter copies the value into the shared
        /// BackupViewModelService.IsLHSGridVisible, so the side grid follows this grid's expansion.
        /// </summary>
        public bool IsFullScreenExpand
        {
            get
            {
                return isFullScreenExpand;
            }
            set
            {
                isFullScreenExpand = value;
                RaisePropertyChanged("IsFullScreenExpand");
                BackupViewModelService.Instance.IsLHSGridVisible = isFullScreenExpand;
            }
        }

        #endregion


        #region Constructors
        public BackupGridViewModel(string type)
        {
            #region Get the backup type and assign properties accordingly
            // The whole setup runs in one try block: an exception at any step is logged, and every
            // later step is skipped, including command creation and event registration.
            try
            {
                // The type and set name are assigned first, because the online-only subscription
                // further down and the name-prefix checks in the handlers depend on them.
                this.BackupType = type;
                AssignBackupSetName(type);
                #endregion

                this.SCH_TERM_FILE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("scheduletermfile");
                // Clears the shared stop flag on the service singleton each time a grid view model
                // is created.
                ViewModelService.Instance.IsBackupStopped = false;

                #region Initialize commands

                // RelayCommand takes an execute delegate and a can-execute delegate; each one here
                // forwards the command parameter to the matching private method.
                RefreshItemsCommand = new RelayCommand(
                o => this.RefreshItemsCommandExecute(o),
                 o => { return true; });

                RemoveSelectedItemsCommand = new RelayCommand(
                o => this.RemoveSelectedItemsCommandExecute(o),
                 o => { return true; });

                RemoveAllCommand = new RelayCommand(
                    o => RemoveAllItemsCommandExecute(o),
                    o => { return true; });

                BackupNowCommand = new RelayCommand(
                o => BackupNowCommandExecute(o),
                 o => { return true; });

                ShowMappedDrivesCommand = new RelayCommand(
                o => ShowMappedDrivesCommandExecute(o),
                 o => { return true; });

                ModifyBackupSetCommand = new RelayCommand(
                o => this.ModifyBackupSetExecute(o),
                 o => { return true; });

                CopyselectedCommand = new RelayCommand(
                o => this.CopySelectedCommandExecute(o),
                 o => { return true; });

                PasteselectedCommand = new RelayCommand(
                o => this.PasteItemCommandExecute(o),
                 o => { return true; });

                ArchiveCleanupCommand = new RelayCommand(
                o => this.ArchiveCleanupCommandExecute(o),
                 o => { return true; });

                ShowSchedulerCommand = new RelayCommand(
                o => ShowSchedulerCommandExecute(o),
                 o => { return true; });

                #endregion
                IBID_DISKIMAGEBACKUPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBID_DISKIMAGEEXE");
                // The collections are created before any handler is attached and before TCPWork
                // runs, so a handler that fires afterwards never finds Items or NetworkItems null.
                Items = new ObservableCollection<BackupSetModel>();
                NetworkItems = new ObservableCollection<BackupSetModel>();
                this.SelectedTreeViewItems = new Utility.ExtendedList<string>();

                this.IsBackupGridVisible = true;

                #region  Register events
                // Each subscription below stores a reference to this instance in the singleton's
                // event, so the service can call into this view model for as long as the handler
                // stays attached.
                ViewModelService currentInstance = ViewModelService.Instance;
                BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.CreateDefaultBackupsetForFirstLogin
                    += new ViewModelService.UpdateSchedulerForFirstLoginHandler(Instance_UpdateBackupsetForFirstLogin);
                currentInstance.LoginStatusReceived += new BriveDor.ViewModels.ViewModelServices.ViewModelService.LoginStatusHandler(VmService_LoginStatusReceived);
                currentInstance.StopBackup += new BriveDor.ViewModels.ViewModelServices.ViewModelService.StopBackupHandler(VmService_StopBackup);
                currentInstance.BackupContentLocked += new ViewModelService.BackupContentLockedHandler(VmService_BackupContentLocked);
                // Sets the initial lock state now; VmService_BackupContentLocked recomputes it
                // whenever the service reports a remote lock change.
                UpdateLockStatus();
                // Only one of these two subscriptions is made, chosen by InstanceType; other types
                // get neither.
                if (InstanceType == BackupSetType.NetworkBackup)
                    currentInstance.MappedDriveVisibilityStatusReceived +=
                        new BriveDor.ViewModels.ViewModelServices.ViewModelService.MappedDriveVisibilityHandler(Instance_MappedDriveVisibilityStatusReceived);
                else if(InstanceType == BackupSetType.OnlineBackup)
                    currentInstance.UpdateOnlineTreeviewItems += new BriveDor.ViewModels.ViewModelServices.ViewModelService.OnlineTreeVieItemsHandler(VmService_UpdateOnlineTreeviewItems);
                currentInstance.ForceStopBackup += new BriveDor.ViewModels.ViewModelServices.ViewModelService.ForceStopLocalBackupHandler(OverrideBackup);
                this.HandleServiceStopped += new EventHandler(VmService_HandleServiceStopped);

                // Records the context of the thread that builds the view model, normally the UI
                // thread when the view creates it.
                this.uiContext = System.Threading.SynchronizationContext.Current;
                currentInstance.BackupRestartEvent += new ViewModelService.BackupRestartHandler(VmService_BackupRestartEvent);
                currentInstance.UpdateWarningMessageVisibility += new ViewModelService.UpdateWarningMessageVisibilityHandler(VmService_UpdateWarningMessageVisibility);
                BackupViewModelService.Instance.StopBackup += new BackupViewModelService.RaiseStopBackupHandler(Instance_StopBackup);

                TCPWork();

                BriveDor.ViewModels.LoginProcess.DeviceRegistration.BucketCreationCompleted += new BriveDor.ViewModels.LoginProcess.ShowPvtEncViewHandler(DeviceRegistration_BucketCreationComleted);
                // Only the online backup grid reacts to the service's refresh requests, which
                // arrive from the file scan process over TCP.
                if (string.Equals(BackupType, "online", StringComparison.OrdinalIgnoreCase))
                    ViewModelService.Instance.RefreshBackupset += new ViewModelService.RefreshBackupSetHandler(RefreshBackupSet);
                ViewModelService.Instance.ApplicationLanguageChanged += new ViewModelService.LanguageChangedHandler(Instance_ApplicationLanguageChanged);

                #endregion
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel Constructor " + ex.Message);
            }
        }
        private void Instance_ApplicationLanguageChanged()
        {
            // When the text still shows zero files and "(0.00 B)", only the localized words are
            // rebuilt, giving MSG_TOTAL + " 0" + MSG_FLS + " (0.00 B)" in the new language; any
            // other text is recomputed through InitializeBackupset.
            if (ScanningStats.Contains(" 0") && ScanningStats.Contains(" (0.00 B)"))
                ScanningStats = LocalizationUtility.GetLocalizationString("MSG_TOTAL") + " 0" + LocalizationUtility.GetLocalizationString("MSG_FLS") + " (0.00 B)";
            else
                InitializeBackupset();
        }
        private void VmService_UpdateWarningMessageVisibility()
        {
            // Re-checks which mapped drives need credentials whenever the service asks for the
            // warning message visibility to be updated, and logs any failure instead of throwing.
            try
            {
                CheckForMappedDriveAuthentication();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel VmService_UpdateWarningMessageVisibility " + ex.Message);
            }
        }
        /// <summary>
        /// Event handler for ShowMappedDrivesCommand
        /// </summary>
        /// <param name="o"></param>
        async void ShowMappedDrivesCommandExecute(object o)
        {
            // Groups entries by server for UNC paths and by upper-cased drive letter otherwise,
            // keeping the first of each group: "\\\\srv\\a" and "\\\\srv\\b" share the key
            // "\\\\srv", while "c:\\x" and "C:\\y" share "C". The UNC key is compared
            // case-sensitively.
            try
            {
                // First, make sure we're only showing distinct drive
                lstAuthenticationReqDrives = (from path in lstAuthenticationReqDrives
                                              group path by path.StartsWith("\\\\")
                                                  ? "\\\\" + path.TrimStart('\\').Split('\\')[0]
                                                  : path.Substring(0, 1).ToUpperInvariant()
                                              into @group
                                              select @group.First()).ToList();

                // Walks the list from the end, so removing the current entry does not shift any
                // entry that has not yet been visited.
                int index = lstAuthenticationReqDrives.Count - 1;
                while (index >= 0)
                {
                    string drive = lstAuthenticationReqDrives[index];
                    // Paths that start with a backslash are checked synchronously as UNC paths;
                    // the others are checked asynchronously as mapped network drives.
                    if (drive.StartsWith(@"\"))
                    {
                        if (CheckMapDrive.CheckForUNCPath(drive, ObjUtil))
                            lstAuthenticationReqDrives.Remove(drive);
                    }
                    else
                    {
                        // Control returns to the caller at this await; because the method is async
                        // void, a failure after it is still caught and logged by the surrounding
                        // try block.
                        if (await CheckMapDrive.CheckForNetworkDrive(drive, ObjUtil))
                        {
                            lstAuthenticationReqDrives.Remove(drive);
                        }
                    }
                    index--;
                }
                // The flag is only cleared here and never set to true; the warning visibility is
                // raised whether or not any drive was removed.
                if (lstAuthenticationReqDrives.Count() == 0)
                    IsMappedDriveAuthenticationRequired = false;
                ViewModelService.Instance.RaiseWarningMessageVisibility();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel ShowMappedDrivesCommandExecute " + ex.Message);
            }
        }
        /// <summary>
        /// Event handlet to refreh the backupset files when TCP command recieved from file scan process.
        /// </summary>
        private void RefreshBackupSet()
        {
            // Runs only for the online grid, as subscribed in the constructor, and reuses the
            // refresh command's execute path with a null parameter.
            try
            {
                RefreshItemsCommandExecute(null);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RefreshBackupSet " + ex.Message);
            }
        }
        /// <summary>
        /// Event handler for login, to create the default backup.
        /// </summary>
        private void Instance_UpdateBackupsetForFirstLogin()
        {
            try
            {
                List<string> defaultBackupSet = new List<string>();
                // Applies only to the default set, or, on a thin client, to sets whose names start
                // with "LocalBackupSet_".
                if (this.BackupSetName == ViewModelUtility.DefaultBackupSetName
                    || (Util.IsThinClient && BackupSetName.StartsWith("LocalBackupSet_")))
                {
                    string bkpsetFile = ObjUtil.GetBackupsetFilename(this.BackupSetName, CurrentUserData.Username, false);
                    // A thin client skips the file check; otherwise the default set is written
                    // only when the user's backup set .txt file already exists under the app path.
                    if (Util.IsThinClient ||
                        File.Exists(CurrentUserData.AppPath + "/" + IBCOMMON + "/" + CurrentUserData.Username + "/" + bkpsetFile + ".txt"))
                    {
                        ObjUtil.Write_UITrace("Adding DefaultBackupset UpdateBackupsetForFirstLogin: " + backupSetName);
                        defaultBackupSet = CreateDefaultBackupset();
                        WriteBackupSetToXml(defaultBackupSet);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel Instance_UpdateBackupsetForFirstLogin " + ex.Message);
            }
        }

        private void DeviceRegistration_BucketCreationComleted()
        {
            try
            {
                //Need to add the file only for dedup server because dedup may modify the path according to active/passive nature.
                if (BackupSetName.StartsWith("Default BackupSet_") && UtilDedup.Instance.IsDedupServer)
                {
                    //Reset and create default backup set only if xml file not exist in user specific directory.
                    //Ensure that we did not overwrite the default backup set file when the passive deivce is made active.
                    List<string> backupSet = new List<string>();
                    // Reads the set's current content first, so the XML below is built from the
                    // existing entries and not from a new default list.
                    InternalReadBackupSetContent(BackupSetName, CurrentUserData.Username, ref backupSet);
                    string xmlFileWithPath = "{0}\\{1}\\{2}\\{3}.xml";
                    var updateStatsToMainUIEventArgs = new UpdateStatsToMainUIEventArgs(CurrentUserData.Username, BackupSetName);
                    var bkpsetFile = ObjUtil.GetBackupsetFilename(BackupSetName, CurrentUserData.Username, false);
                    // The XML is written only when it is not on disk yet and the read produced at
                    // least one entry, so an existing XML is never replaced here.
                    if (!File.Exists(string.Format(xmlFileWithPath, AppPath, IBCOMMON, CurrentUserData.Username, bkpsetFile)) && backupSet.Count > 0)
                    {
                        oldList.Clear();
                        WriteBackupSetToXml(backupSet);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.DeviceRegistration_BucketCreationComleted: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Stops the backup when the stop button in status bar clicked, by calling the common stop backup.
        /// </summary>
        private void Instance_StopBackup()
        {
            try
            {
                // Backup files are updated before the stop markers are written; the value "3" is
                // written to each marker file under the log path.
                UpdateBackupFiles(true);
                if (this.bDiskImageRunning == DiskImageOpType.NonDiskImageBackup)
                    ObjUtil.WriteintoUTF8file(GlobalOp.sLogPath, "sch_term_diskimg.txt", "3", true);
                if (ViewModelService.Instance.SchBackupIsRunning == true)
                {
                    ObjUtil.WriteintoUTF8file(GlobalOp.sLogPath, SCH_TERM_FILE, "3", true);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.Instance_StopBackup " + ex.Message);
            }
        }
        /// <summary>
        /// Stops the backup when the LHS menu items clicking
        /// </summary>
        /// <param name="value">bool indicating whether modify/preference page</param>
        private void VmService_StopBackup(bool value, string prevUser = "")
        {
            // Forwards both arguments to StopBackupTransfer; when the caller gives no previous
            // user, an empty string is passed.
            StopBackupTransfer(value, prevUser);
        }

        private void UpdateLockStatus()
        {
            try
            {
                string user = string.Empty;

                // The user name comes from the shared profile, so the lock state reflects the
                // profile's user and not only the logged-in session.
                ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref user);
                string lockFlagSettings = ObjUtil.GetRemoteManageLockSettings(user);
                bool isBackupAllowed = true;
                bool isOnlyArchiveCleanupAllowed = false;
                // The flag string is used only if it has at least 22 characters; character 7 sets
                // isBackupAllowed and character 8 sets isOnlyArchiveCleanupAllowed, and each is
                // true only when that character is '1'.
                if (!string.IsNullOrEmpty(lockFlagSettings) && lockFlagSettings.Length >= 22)
                    isBackupAllowed = lockFlagSettings[7] == '1';
                if (!string.IsNullOrEmpty(lockFlagSettings) && lockFlagSettings.Length >= 22)
                    isOnlyArchiveCleanupAllowed = lockFlagSettings[8] == '1';

                // For example, with an empty flag string the defaults remain, so the quick and
                // local controls get IsBackupContentLocked true and the online control gets false.
                if (BackupControlType == Util.BackupControlType.OnlineBackupControl)
                {
                    IsBackupContentLocked = isOnlyArchiveCleanupAllowed;
                }
                if (BackupControlType == Util.BackupControlType.QuickBackupControl)
                    IsBackupContentLocked = isBackupAllowed;
                if (BackupControlType == Util.BackupControlType.LocalBackupControl)
                    IsBackupContentLocked = isBackupAllowed;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.UpdateLockStatus " + ex.Message);
            }
        }

        /// <summary>
        /// updates the UI when locked by remote manage. 
        /// </summary>
        private void VmService_BackupContentLocked()
        {
            try
            {
                // Recomputes the lock from the current profile and remote-manage settings each
                // time the service signals a lock change.
                UpdateLockStatus();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.VmService_BackupContentLocked " + ex.Message);
            }
        }
        /// <summary>
        /// Pause the backup when user switch window.
        /// </summary>
        private void Instance_IsBackupPaused(bool isbackupPaused)
        {
            try
            {
                GlobalOperation go = new GlobalOperation();
                string username = "";
                // The user name is read from the shared profile under the log path, and the pause
                // values below are written under the app path.
                ObjUtil.ReadUserProfile(go.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref username);
                // A pause request writes "0" and a resume request writes "1", both into the user's
                // PAUSEBACKUP value and, during a scheduled backup, into PAUSEBACKUP_SCH, before
                // the same value is sent over TCP.
                if (isbackupPaused)
                {
                    if (ViewModelService.Instance.SchBackupIsRunning)
                        ObjUtil.WriteUserProfile(go.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
                    ObjUtil.WriteUserProfile(go.sAppPath + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "0");
                    // The pause type is chosen in this order: a running scheduled backup, then an
                    // ongoing process named "local" in any case, which becomes a quick backup, and
                    // otherwise a normal backup.
                    if (ViewModelService.Instance.SchBackupIsRunning)
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseSchedulerBackup, username, "0"));
                    else if (ViewModelService.Instance.OnGoingBackupProcess.ToLowerInvariant() == "local")
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseQuickBackup, username, "0"));
                    else
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseBackup, username, "0"));
                }
                else
                {
                    ObjUtil.WriteUserProfile(go.sAppPath + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "1");
                    if (ViewModelService.Instance.SchBackupIsRunning)
                        ObjUtil.WriteUserProfile(go.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "1");
                    if (ViewModelService.Instance.SchBackupIsRunning)
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseSchedulerBackup, username, "1"));
                    else if (ViewModelService.Instance.OnGoingBackupProcess.ToLowerInvariant() == "local")
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseQuickBackup, username, "1"));
                    else
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.PauseCommand(IDComponent.TCP.PauseType.PauseBackup, username, "1"));
                }
            }
            catch { }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Acts as a TCP entry point: for default dedup-server sets it logs the message and passes
        /// it to the overload with isTCPUpdate true, which re-checks the same condition.
        /// </summary>
        private void EnumerationStatsReceived(object sender, UpdateStatsToMainUIEventArgs e)
        {
            try
            {
                if (BackupSetName.StartsWith("Default BackupSet_") && UtilDedup.Instance.IsDedupServer)
                {
                    ObjUtil.Write_UITrace("Received TCP Message: Enum Stats: ");
                    EnumerationStatsReceived(sender, e, true);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace($"Error in BackupGridViewModel.EnumerationStatsReceived {ex.Message}");
            }

        }

        void EnumerationStatsReceived(object sender, UpdateStatsToMainUIEventArgs e, bool isTCPUpdate = true)
        {
            try
            {
                //Need to add the file only for dedup server because dedup may modify the path according to active/passive nature.
                if (BackupSetName.StartsWith("Default BackupSet_") && UtilDedup.Instance.IsDedupServer)
                {
                    // Stopping and then restarting the timer with a due time of 0 and a period of
                    // 30000 makes it fire at once and then every 30 seconds; a null timer is left
                    // alone.
                    if (backupsetTimer != null)
                    {
                        backupsetTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }

                    backupsetTimer?.Change(0, 30000);
                    // For TCP updates, every row is first checked on disk, so rows that do not
                    // exist are labelled before any statistics are applied.
                    if (isTCPUpdate) UpdatePathCollection();
                    // Nothing is matched when the grid has no rows or the message carries no
                    // statistics.
                    if (Items == null || Items.Count == 0) return;
                    if (e.stats == null || e.stats.Count == 0) return;

                    var statisticssDictionary = e.stats.ToDictionary(s => s.Path, s => s);
                    // ToDictionary throws on a duplicate FileName; the exception is caught below
                    // and logged, and no row gets new statistics from this message.
                    var backupsetModelDictionary = (from s in Items select s).ToDictionary(s => s.FileName, s => s);
                    foreach (var item in e.stats)
                    {
                        BackupSetModel model;
                        // A statistic is applied only when its Path equals a row's FileName
                        // exactly under the default case-sensitive comparison; statistics with no
                        // matching row are ignored.
                        if (backupsetModelDictionary.TryGetValue(item.Path, out model ))
                        {
                            // We're unable to determine file/folder path that contains invalid characters (unicode or unrecognized)
                            if (!Path.IsPathRooted(model.FileName))
                            {
                                model.FilesCount = "";
                                model.FileSize = LocalizationUtility.GetLocalizationString("LBL_ENUM_INVALIDPATH");
                                continue;
                            }

                            if(isTCPUpdate)
                            {
                                // A trailing backslash marks a folder or drive. It counts as
                                // missing only when the attribute lookup fails (hfile -1) with an
                                // error other than access denied, so a denied folder still
                                // receives its size and count.
                                if (model.FileName.EndsWith(@"\"))
                                {                                
                                    int hfile = 0; //  will be -1 if failed
                                    int dwAttribNText = 0;
                                    string inputFileName = model.FileName;
                                    Util.GetFileattributesForLongfilePaths(true, true, ref inputFileName, ref hfile, ref dwAttribNText);
                                    if (hfile == -1 && !Util.IsAccessDeniedError(dwAttribNText))
                                    {
                                        // A missing folder gets the localized label and a missing
                                        // drive gets the literal "Drive Missing"; any other type
                                        // keeps its size text but its count is cleared.
                                        if (model.Type == FileType.Folder)
                                            model.FileSize = LocalizationUtility.GetLocalizationString("MSG_FOLDER_MISSING");
                                        else if (model.Type == FileType.Drive)
                                            model.FileSize = "Drive Missing";
                                        model.FilesCount = "";
                                        continue;
                                    }
                                }
                                else
                                {
                                    int hfile = 0; //  will be -1 if failed
                                    int dwAttribNText = 0;
                                    string inputFileName = model.FileName;
                                    Util.GetFileattributesForLongfilePaths(true, true, ref inputFileName, ref hfile, ref dwAttribNText);
                                    // For file paths, only rows of type File are relabelled and
                                    // skipped; other types go on to receive the statistics.
                                    if (hfile == -1 && !Util.IsAccessDeniedError(dwAttribNText) && model.Type == FileType.File)
                                    {
                                        if (model.Type == FileType.File)
                                            model.FileSize = LocalizationUtility.GetLocalizationString("MSG_FILE_MISSING");
                                        continue;
                                    }
                                }
                            }
                            
                            // A numeric size is formatted with Util.FormatSize, so "1048576"
                            // becomes FormatSize(1048576); non-numeric text is shown as it
                            // arrives.
                            if (long.TryParse(item.Size, out long itemsize))
                                model.FileSize = Util.FormatSize(itemsize);
                            else
                                model.FileSize = item.Size;
                            model.FilesCount = Util.FormatCount(item.Count);
                        }
                    }

                    // Completion is read from fresh event arguments for this user and set, not
                    // from the message just received, so totals are refreshed even when no row
                    // matched.
                    UpdateStatsToMainUIEventArgs updateStatsToMainUIEventArgs = new UpdateStatsToMainUIEventArgs(CurrentUserData.Username, BackupSetName);

                    if (updateStatsToMainUIEventArgs.IsEnumCompleted)
                    {
                        var registerListData = IDComponent.MFTEnumeration.EnumerationStatistics.Instance.GetTotalStatistics(CurrentUserData.Username, BackupSetName);
                        // When enumeration is complete, the stored totals for the user and set are
                        // pushed into the summary through UpdateEnumerationTotalStatistics.
                        UpdateEnumerationTotalStatistics(BackupSetName, registerListData.Count, registerListData.Size);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace($"Error in BackupGridViewModel.EnumerationStatsReceived {ex.Message}");
            }
        }

        public void UpdatePathCollection()
        {
            try
            {
                {
                    // Checks every row against the disk: an unrooted name gets the invalid-path
                    // label; any name ending in a backslash gets the folder-missing label whatever
                    // its Type; any other name gets the file-missing label. Each label clears the
                    // count.
                    foreach (var model in Items)
                    {
                        if (!Path.IsPathRooted(model.FileName))
                        {
                            model.FileSize = LocalizationUtility.GetLocalizationString("LBL_ENUM_INVALIDPATH");
                            model.FilesCount = "";
                        }
                        else if (model.FileName.EndsWith(@"\"))
                        {
                            int hfile = 0; //  will be -1 if failed
                            int dwAttribNText = 0;
                            string inputFileName = model.FileName;
                            Util.GetFileattributesForLongfilePaths(true, true, ref inputFileName, ref hfile, ref dwAttribNText);
                            // Access-denied failures are treated as present and leave the row
                            // unchanged; only other lookup failures change its labels.
                            if (hfile == -1 && !Util.IsAccessDeniedError(dwAttribNText))
                            {
                                model.FileSize = LocalizationUtility.GetLocalizationString("MSG_FOLDER_MISSING");
                                model.FilesCount = "";
                            }
                        }
                        else
                        {
                            int hfile = 0; //  will be -1 if failed
                            int dwAttribNText = 0;
                            string inputFileName = model.FileName;
                            Util.GetFileattributesForLongfilePaths(true, true, ref inputFileName, ref hfile, ref dwAttribNText);
                            if (hfile == -1 && !Util.IsAccessDeniedError(dwAttribNText))
                            {
                                model.FileSize = LocalizationUtility.GetLocalizationString("MSG_FILE_MISSING");
                                model.FilesCount = "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, leaving later rows unchecked, and the full
                // exception text is logged rather than just the message.
                ObjUtil.Write_UITrace("Exception in BackupGridViewModel.UpdatePathCollection()" + ex.ToString());
            }
        }
        #endregion Private methods
    }
}
