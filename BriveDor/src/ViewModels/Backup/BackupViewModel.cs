/*
 * Keeps the state behind the backup screen: which backup set is selected (online, local or
 * express), where local and express backups are written, the next schedule time, the last backup
 * time and whether the progress area is shown and expanded. The constructor subscribes to events
 * from the shared ViewModelService, BackupViewModelService and TCPClientOperations singletons, and
 * those handlers drive the view model. Progress and completion messages from the backup service
 * update the progress view. They also hand VMware and Hyper-V progress to those view models, and
 * they log the user off on certain errors. Destination choices are saved as profile settings and
 * sent to the service over TCP. A 3-second timer refreshes the schedule text, but only after the
 * backup tab has first gained focus.
 */
#region USINGREGION
using IDComponent;
using IDComponent.Scheduler;
using IxteZo;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Client.Utility;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDUserControlLib;
#endregion

namespace BriveDor.ViewModels.Backup
{
    /// <summary>
    /// Bound to the backup user control. Every selection change is copied into ViewModelService and
    /// BackupViewModelService so that other screens read the same values.
    /// </summary>
    public class BackupViewModel : BaseViewModel
    {
        #region Constants
        /// <summary>
        /// Backing flags for the three backup-set selections. The setters below never clear one
        /// another, so keeping only one of them true depends on the callers.
        /// </summary>
        private bool isOnlineBackupSet;
        private bool isLocalBackupSet;
        private bool isExpressBackupSet;
        /// <summary>
        /// True only while the online set is selected and the last mapped-drive list was not empty.
        /// </summary>
        private bool isMappedDriveBackupSet;
        /// <summary>
        /// Last list of network items from the mapped-drive visibility event. Its only use is in
        /// the IsOnlineBackupSet setter, which decides whether IsMappedDriveBackupSet follows the
        /// online flag.
        /// </summary>
        private System.Collections.Generic.List<string> NetworkItems;
        #endregion Constants

        #region Constructor
        /// <summary>
        /// Captured from the constructing thread and used by Instance_SchedulerChanged to run the
        /// schedule refresh there. The constructor must therefore run on a thread that has a
        /// SynchronizationContext.
        /// </summary>
        private SynchronizationContext uiContext;
        /// <summary>
        /// Polls the scheduler status. It is created in the constructor but not enabled until the
        /// backup tab first gains focus.
        /// </summary>
        System.Timers.Timer timer_SchStatus = null;

        System.Windows.Controls.UserControl backupControl = null;

        /// <summary>
        /// One-shot timer that hides the backup visual cue 20 seconds after a cue raised from the
        /// adopt-PC flow. It is held in a field so that the timer stays referenced until it fires.
        /// </summary>
        System.Threading.Timer backupVisualCueTimer;

        /// <summary>
        /// Order matters here. IsOnlineBackupSet is set before NetworkItems is created, so its
        /// setter runs with NetworkItems still null, and the null check in that setter covers this
        /// case. The event hookups come next, then the commands, then the initial last-backup time,
        /// the default local destination and the schedule timer.
        /// </summary>
        public BackupViewModel(System.Windows.Controls.UserControl userControl)
        {
            backupControl = userControl;
            IsOnlineBackupSet = true;

            NetworkItems = new List<string>();

            IsProgressGridVisible = false;

            // Must be read on the UI thread; Instance_SchedulerChanged later uses Send on this
            // context.
            uiContext = SynchronizationContext.Current;
            ViewModelService.Instance.MappedDriveVisibilityStatusReceived += new ViewModelService.MappedDriveVisibilityHandler(Instance_MappedDriveVisibilityStatusReceived);
            ViewModelService.Instance.SchedulerChanged += Instance_SchedulerChanged;
            ViewModelService.Instance.OnlineOrLocalStatusReceived += new ViewModelService.OnlineOrLocalStatusHandler(Instance_OnlineOrLocalStatusReceived);
            ViewModelService.Instance.BackupTabOnFocus += new ViewModelService.BackupTabOnFocusHandler(Instance_BackupTabOnFocus);
            ViewModelService.Instance.BackupsetChanged += new ViewModelService.BackupsetChangedHandler(Instance_BackupsetChanged);
            ViewModelService.Instance.LastBackupTimeChanged += new ViewModelService.LastBackupTimeChangedHandler(Instance_LastBackupTimeChanged);
            BackupViewModelService.Instance.ShowProgressMainGrid += new BackupViewModelService.ShowProgressGridHandler(ShowProgressMainGrid);

            BackupViewModelService.Instance.UpdateSpaceUsed += new BackupViewModelService.RaiseUpdateSpaceUsedHandler(Instance_UpdateSpaceUsed);
            // The backup service's progress, completion, backup-set and pause messages arrive
            // through these four events.
            TCPClientOperations.Instance.BackupCompletedMessageReceived += BackupCompletedMessageReceived;
            TCPClientOperations.Instance.BackupProgressResponseReceived += BackupProgressResponseReceived;
            TCPClientOperations.Instance.BackupSetValueReceived += BackupSetValueReceived;
            TCPClientOperations.Instance.PauseCommandReceived += PauseCommandReceived;
            BackupViewModelService.Instance.HideLHSGrid += Instance_HideLHSGrid;
            BackupViewModelService.Instance.ExpandProgress += Instance_ExpandProgress;



            // The three commands below can always execute; any checks happen inside the Execute
            // methods.
            SelectBackupLocationCommand = new RelayCommand((object o) => { SelectBackupLocationCommandExecute(o); }
            , delegate (object o) { return true; });
            NextScheduleEventCommand = new RelayCommand((object o) => { NextScheduleEventCommandExecute(o); }
            , delegate (object o) { return true; });
            LastBackupTimeCommand = new RelayCommand((object o) => { LastBackupTimeCommandExecute(o); }
            , delegate (object o) { return true; });
            onHelpBackupCommand = new RelayCommand((object o) => { OnHelpBackupCommandExecute(o); });
            // Fills the last-backup text and makes sure a local destination exists in the profile
            // before the user first opens the tab.
            UpdateLastBackupTime();
            AddDefaultLocalBackupDestination();
            StartTimerForNextScheduler();
            ViewModelService.Instance.BackUpVisualCueVisibilityEvent += Instance_BackUpVisualCueVisibilityEvent;
            // Assigns the shared cue visibility to itself so that its current value goes through
            // the service property setter once this handler is attached.
            ViewModelService.Instance.IsBackUpVisualCueVisible = ViewModelService.Instance.IsBackUpVisualCueVisible;
            ViewModelService.Instance.PostLogoutevent += Instance_PostLogoutevent;
            // Drive information for the folder tree is built on a pool thread so that the
            // constructor does not wait for drive enumeration.
            Task.Run(() =>
            {
                DirectoryNodeViewModel.CreateDrivesInfo();
            });
            // Visible by default; Instance_UpdateVisibilityForMicrocentreAccountEvent hides it
            // when the account flag arrives as true.
            IsExpressOptionVisible = true;
            ViewModelService.Instance.UpdateVisibilityForMicrocentreAccountEvent += Instance_UpdateVisibilityForMicrocentreAccountEvent;
        }

        /// <summary>
        /// Re-reads the last backup time when the service reports that it changed. Errors are only
        /// traced, so a failed read leaves the old text on screen.
        /// </summary>
        private void Instance_LastBackupTimeChanged()
        {
            try
            {
                UpdateLastBackupTime();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in Instance_LastBackupTimeChanged :" + ex.Message);
            }

        }

        /// <summary>
        /// The express option is shown exactly when the account flag is false.
        /// </summary>
        private void Instance_UpdateVisibilityForMicrocentreAccountEvent(bool isMicrocentre)
        {
            IsExpressOptionVisible = !isMicrocentre;
        }

        /// <summary>
        /// After logout the screen returns to the online set. This also refreshes the progress grid
        /// and the shared online flag through the setter.
        /// </summary>
        void Instance_PostLogoutevent()
        {
            IsOnlineBackupSet = true;
        }

        void Instance_ExpandProgress(bool expand)
        {
            IsProgressExpandGridVisible = expand;
        }

        /// <summary>
        /// The first argument sets the cue directly. When the cue came from the adopt-PC flow, a
        /// new one-shot timer (20-second delay, infinite period) is started, and it later clears
        /// the shared cue visibility.
        /// </summary>
        void Instance_BackUpVisualCueVisibilityEvent(bool isBackUpVisualQueVisible, bool isVisualCueVisibleFromAdoptPC)
        {
            IsBackUpVisualCueVisible = isBackUpVisualQueVisible;
            if (isVisualCueVisibleFromAdoptPC)
            {
                backupVisualCueTimer = new System.Threading.Timer(BackupCueTimerCallback, null, TimeSpan.FromSeconds(20), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It clears the shared ViewModelService flag rather than
        /// this instance's property, so the change reaches this view model through the
        /// cue-visibility event.
        /// </summary>
        void BackupCueTimerCallback(object state)
        {
            ViewModelService.Instance.IsBackUpVisualCueVisible = false;
        }

        /// <summary>
        /// Raises a change for the selected destination's property so that bindings read it again,
        /// for example to refresh the space used on that destination. When the online set is
        /// selected, nothing is raised.
        /// </summary>
        void Instance_UpdateSpaceUsed()
        {
            try
            {
                if (IsLocalBackupSet)
                {
                    RaisePropertyChanged("LocalBackupDestination");
                }
                else if (IsExpressBackupSet)
                {
                    RaisePropertyChanged("ExpressBackupDestination");
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.Instance_UpdateSpaceUsed" + ex.Message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only creates and configures the timer. Elapsed fires on a thread-pool thread every 3000
        /// ms once Instance_BackupTabOnFocus enables it, and AutoReset keeps its default of
        /// repeating.
        /// </summary>
        private void StartTimerForNextScheduler()
        {
            try
            {
                timer_SchStatus = new System.Timers.Timer();
                timer_SchStatus.Interval = 3000;

                timer_SchStatus.Elapsed += new System.Timers.ElapsedEventHandler(timer_SchStatus_Tick);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.StartTimerForNextScheduler" + ex.Message);
            }
        }

        /// <summary>
        /// Also called directly, with null arguments, from Instance_BackupTabOnFocus for an
        /// immediate refresh. It does nothing while the user is not logged in. The scheduler status
        /// code chooses the text: 2 shows the localized paused message and 4 the disabled label.
        /// Status 1 leaves ScheduleTime unchanged. Any other value shows the next schedule time.
        /// </summary>
        void timer_SchStatus_Tick(object sender, EventArgs e)
        {
            try
            {
                string value = string.Empty;
                if (!Client.Utility.UserDetails.GetUserDetailsObj().bLogedin)
                {
                    return;
                }

                // Status 4 is also the value NextScheduleEventCommandExecute treats as all
                // schedulers disabled.
                int status = ProgressData.CheckSchBkpStatus();

                GlobalOperation objGlob = new GlobalOperation();

                if (status == 1)
                {
                    var backupMode = string.Empty;
                    ObjUtil.ReadUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SchBackupMode", ref backupMode);
                }
                else if (status == 2)
                {
                    ScheduleTime = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("MSG_STAT_PAUSED");
                }
                else if (status == 4)
                {
                    value = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("LBL_MAINUI_SCH_BKP_STAT_DISABLED");
                    // If the localized label is empty, the built-in MSG_STAT_DISABLED text is used
                    // so that the field is never blank for this status.
                    value = string.IsNullOrEmpty(value) ? IDComponent.AppResource.MKeys.MSG_STAT_DISABLED : value;
                    ScheduleTime = value;
                }

                else
                {
                    // An empty result keeps the previous ScheduleTime instead of clearing it.
                    string scheduleTime = ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil);
                    if (!string.IsNullOrEmpty(scheduleTime))
                    {
                        ScheduleTime = scheduleTime;
                    }

                }
                Thread.Sleep(2);
            }
            catch (Exception Ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.timer_SchStatus_Tick: " + Ex.Message);
            }
        }


        /// <summary>
        /// The parameter means show, so the collapsed flag is its negation: true collapses the
        /// left-hand grid.
        /// </summary>
        void Instance_HideLHSGrid(bool showLHS)
        {
            IsLHSCollapsed = !showLHS;
        }
        #region Command Events
        /// <summary>
        /// Raises two shared flags that other view models watch to open the log view from the
        /// last-backup link.
        /// </summary>
        private void LastBackupTimeCommandExecute(object o)
        {
            ViewModelService.Instance.IsLastSelectBackupClicked = true;
            ViewModelService.Instance.IsViewLogClicked = true;
        }

        /// <summary>
        /// When every scheduler is disabled (status 4), the user must first agree to enable them.
        /// Otherwise the method stops without opening the scheduler. If they agree, the disabled
        /// setting is written as "0" and the service is sent the enable/disable command with "0".
        /// The next schedule time is then recomputed, though its return value is not used here.
        /// </summary>
        private void NextScheduleEventCommandExecute(object o)
        {
            try
            {
                if (ProgressData.CheckSchBkpStatus() == 4)
                {
                    //show message that before creating scheduler, schedulers need to be enabled
                    var result = BriveDorMessageBoxForm.ShowYesNoDialog(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_POPUP_ENABLEALLSCHEDULED_JOBS"), PopupType.QUESTION);

                    if (result)
                    {
                        ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", "0");
                        var enableAllSchedulerCommand = new IDComponent.TCP.TCPCommand(IDComponent.TCP.Commands.S_C_ENBL_DSBL_SCHDLRS, "0") { IsProfileSpecific = false };
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(enableAllSchedulerCommand);
                        ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil);
                    }
                    else
                    {
                        return;
                    }
                }
                // Reads the soonest scheduled job for the user; sName is filled with its
                // backup-set name when there is one.
                var scheduler = new IDComponent.Scheduler.Scheduler(AppPath);
                var sCommand = default(string);
                var sFreq = default(string);
                var sName = string.Empty;
                var sFromDate = string.Empty;
                var bSchDisabled = false;
                scheduler.GetImmediateSchedulerData(CurrentUserData.Username, ObjUtil, IBCOMMON, ref sCommand, ref sFreq, ref sName, ref sFromDate, ref bSchDisabled);
                // Without a scheduled job, the scheduler opens for the set now selected. Local is
                // checked first, then express, and online is the default. With both local and
                // express flags set, the local name wins.
                if (string.IsNullOrEmpty(sName))
                {
                    sName = IsLocalBackupSet ? ViewModelUtility.LocalBackupSetName : IsExpressBackupSet ? ViewModelUtility.ExpressBackupSetName : ViewModelUtility.DefaultBackupSetName;
                }
                ViewModelService.Instance.SetSchedulerVisibility(true, sName);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.NextScheduleEventCommandExecute" + ex.Message);
            }
        }

        /// <summary>
        /// Opens help only when both the base help URL and the backup help page resource are
        /// non-empty. The page resource is appended directly to the base URL.
        /// </summary>
        protected void OnHelpBackupCommandExecute(object o)
        {
            try
            {
                if (!string.IsNullOrEmpty(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("HelpBackupLink")) && !string.IsNullOrEmpty(IDComponent.Utility.Util.HelpURL))
                {
                    IDComponent.Utility.Util.OpenHelpUrl(Util.HelpURL + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("HelpBackupLink"));
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.OnHelpBackupCommandExecute" + ex.Message);
            }
        }

        void Instance_OnlineOrLocalStatusReceived(bool val)
        {
        }

        /// <summary>
        /// Called when the backup set changes. Unlike the timer, it assigns the result even when it
        /// is empty.
        /// </summary>
        void Instance_BackupsetChanged()
        {
            try
            {
                ScheduleTime = ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.Instance_BackupsetChanged" + ex.Message);
            }
        }

        /// <summary>
        /// A backup-set message with an empty set name, received while the local set is selected,
        /// is taken as a reason to reload the local destination from the profile.
        /// </summary>
        private void BackupSetValueReceived(object sender, IDComponent.TCP.RemoteManagBkpsetCommand e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.BackupSetName) && IsLocalBackupSet)
                {
                    UpdateLocalBackupDestination();
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.BackupSetValueReceived " + ex.Message);
            }
        }

        /// <summary>
        /// For every progress message, first makes sure the VMware and Hyper-V view models are
        /// subscribed to progress and completion events, then passes the message to the shared
        /// progress view.
        /// </summary>
        private void BackupProgressResponseReceived(object sender, IDComponent.TCP.ProgressResponse e)
        {
            try
            {
                // A message counts as VMware progress when its type is OPVMW, when its contents
                // contain the VMware progress key, or when it is an OPBKP message for a set whose
                // name begins with "IDVMwareBkset".
                if (e != null && (e.OpType == IDComponent.TCP.OpType.OPVMW || e.Contents.Contains("MSG_ADV_VMWARE_BKPPROG") || (e.OpType == IDComponent.TCP.OpType.OPBKP && e.Contents.Contains("bkpSetName=\"IDVMwareBkset"))))
                {
                    // Double-checked locking: the flag is tested outside the lock for speed and
                    // again inside it. If two progress messages race, the handlers are still added
                    // only once.
                    if (!VMWareViewModel.Instance.VMwareBackupVM.isVMWareBackupProgressSubScribed)
                    {
                        lock (VMWareViewModel.signleTonLockObj)
                        {
                            if (!VMWareViewModel.Instance.VMwareBackupVM.isVMWareBackupProgressSubScribed)
                            {
                                // The dedup-server status of the current user is stored on the
                                // VMware view model before it receives any progress.
                                if (IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username))
                                {
                                    VMWareViewModel.Instance.VMwareBackupVM.IsDedupUser = true;
                                }
                                else
                                {
                                    VMWareViewModel.Instance.VMwareBackupVM.IsDedupUser = false;
                                }
                                BriveDor.ViewModels.TCP.TCPClientOperations.Instance.BackupProgressResponseReceived += new EventHandler<IDComponent.TCP.ProgressResponse>(VMWareViewModel.Instance.VMwareBackupVM.BackupProgressResponseReceived);
                                BriveDor.ViewModels.TCP.TCPClientOperations.Instance.BackupCompletedMessageReceived += new EventHandler<IDComponent.TCP.BackupRestoreResult>(VMWareViewModel.Instance.VMwareBackupVM.BackupCompletedMessageReceived);
                                // The message that triggered the subscription is forwarded by
                                // hand. The handlers just added only see later messages, so
                                // without this call the first one would be lost.
                                VMWareViewModel.Instance.VMwareBackupVM.BackupProgressResponseReceived(sender, e);
                                // Set only after subscribing and forwarding, so the outer check
                                // stays false until the view model is fully wired.
                                VMWareViewModel.Instance.VMwareBackupVM.isVMWareBackupProgressSubScribed = true;
                            }
                        }
                    }
                }

                // Same detection and one-time subscription as above, for Hyper-V: type OPHYPERV,
                // the Hyper-V progress key, or an OPBKP set named with "IDHyperVBkset".
                if (e != null && (e.OpType == IDComponent.TCP.OpType.OPHYPERV || e.Contents.Contains("MSG_ADV_HYPERV_BKPPROG") || (e.OpType == IDComponent.TCP.OpType.OPBKP && e.Contents.Contains("bkpSetName=\"IDHyperVBkset"))))
                {
                    if (!HyperVControlViewModel.Instance.HyperVBackupVM.IsHypervBackupProgressSubScribed)
                    {
                        lock (HyperVControlViewModel.signleTonLockObj)
                        {
                            if (!HyperVControlViewModel.Instance.HyperVBackupVM.IsHypervBackupProgressSubScribed)
                            {
                                if (IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username))
                                {
                                    HyperVControlViewModel.Instance.HyperVBackupVM.IsDedupUser = true;
                                }
                                else
                                {
                                    HyperVControlViewModel.Instance.HyperVBackupVM.IsDedupUser = false;
                                }
                                BriveDor.ViewModels.TCP.TCPClientOperations.Instance.BackupProgressResponseReceived += new EventHandler<IDComponent.TCP.ProgressResponse>(HyperVControlViewModel.Instance.HyperVBackupVM.BackupProgressResponseReceived);
                                BriveDor.ViewModels.TCP.TCPClientOperations.Instance.BackupCompletedMessageReceived += new EventHandler<IDComponent.TCP.BackupRestoreResult>(HyperVControlViewModel.Instance.HyperVBackupVM.BackupCompletedMessageReceived);
                                HyperVControlViewModel.Instance.HyperVBackupVM.BackupProgressResponseReceived(sender, e);
                                HyperVControlViewModel.Instance.HyperVBackupVM.IsHypervBackupProgressSubScribed = true;
                            }
                        }

                    }
                }

                // Records which profile is backing up; BackupCompletedMessageReceived clears it
                // again.
                ViewModelService.Instance.Bckuprunningforprofile = e.ProfileName;
                ProgressViewModel.Instance.ProgressReceived(e);

                // On the first OPBKP message while no scheduled backup is flagged as running, the
                // schedule is refreshed once. The flag is then set to true, so later progress
                // messages of the same run do not refresh again.
                if (e.OpType == IDComponent.TCP.OpType.OPBKP)
                {
                    if (!ViewModelService.Instance.SchBackupIsRunning)
                    {
                        ViewModelService.Instance.RaiseRefreshSchedule(false);
                    }
                    ViewModelService.Instance.SchBackupIsRunning = (e.OpType == IDComponent.TCP.OpType.OPBKP);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.BackupProgressResponseReceived " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the pause or resume state from the service to the shared progress view.
        /// </summary>
        private void PauseCommandReceived(object sender, bool e)
        {
            try
            {
                ProgressViewModel.Instance.PauseCommandExecute(e);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.PauseCommandReceived" + ex.Message);
            }
        }

        /// <summary>
        /// Ignores "BKP_UNDERWAY" results entirely. A non-CDP result refreshes the schedule and
        /// space used and requests an activity-log update. A CDP result only requests the log
        /// update when it is an AI operation. After that the running profile is cleared and the
        /// last backup time reloaded, and the error text is checked in order. The first branch that
        /// matches decides the logoff reason or the quota prompt.
        /// </summary>
        void BackupCompletedMessageReceived(object sender, IDComponent.TCP.BackupRestoreResult backupRestoreResult)
        {
            try
            {
                if (backupRestoreResult.Errors == "BKP_UNDERWAY")
                {
                    return;
                }
                if (!backupRestoreResult.IsCDP)
                {
                    ViewModelService.Instance.RaiseRefreshSchedule(false);
                    BackupViewModelService.Instance.RaiseUpdateSpaceUsed();
                    ViewModelService.Instance.IsActivityLogUpdateRequested = true;
                }

                if (backupRestoreResult.IsCDP && backupRestoreResult.IsAIOperation)
                {
                    ViewModelService.Instance.IsActivityLogUpdateRequested = true;
                }
                ViewModelService.Instance.Bckuprunningforprofile = string.Empty;
                UpdateLastBackupTime();
                // This first check is case-sensitive. The device-deleted checks that follow
                // lowercase the error text first.
                if (backupRestoreResult.Errors.Contains("replaced by another computer"))
                {
                    ObjUtil.Write_UITrace("Backup failed, logging off from account due to invalid device-id");
                    Logout logout = new Logout();
                    logout.LogOffFromAccount(Logout.LogOffAccountReason.DeleteOrAdopted);
                    // After local logoff, a stop command for the current user and profile is sent
                    // so that the service stops work for this account.
                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.RemoteManageStopCommand(CurrentUserData.Username,CurrentUserData.ProfileName , string.Empty));
                }
                else if ((backupRestoreResult.Errors.ToLowerInvariant().Contains("device deleted from account") || backupRestoreResult.Errors.ToLowerInvariant().Contains("device deleted or removed from account")))
                {
                    ObjUtil.Write_UITrace("Backup failed and logging off from account due to the device deleted from account");
                    // Only this branch stops sync before logging off.
                    ViewModelService.Instance.RaiseStopSync();
                    Logout logout = new Logout();
                    logout.LogOffFromAccount(Logout.LogOffAccountReason.CloudDelete);
                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.RemoteManageStopCommand(CurrentUserData.Username, CurrentUserData.ProfileName, string.Empty));
                }
                else if (backupRestoreResult.Errors.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"))
                {
                    ObjUtil.Write_UITrace("Backup failed and logging off from account due to private key verification failure");
                    Logout logout = new Logout();
                    logout.LogOffFromAccount(Logout.LogOffAccountReason.ComputerAdopted);
                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.RemoteManageStopCommand(CurrentUserData.Username, CurrentUserData.ProfileName, string.Empty));
                }
                else if (backupRestoreResult.Errors == "QUOTAFULL_NOFILES_BACKEDUP")
                {
                    ViewModelService.Instance.ShowQuotaUpgradeConfirmation = true;
                }
                else if (string.Compare(backupRestoreResult.Errors, "account has been cancelled", true) == 0
                    || string.Compare(backupRestoreResult.Errors, LocalizationUtility.GetLocalizationString("MSG_LOG_ACT_CANCELLED"), true) == 0)
                {
                    Logout logout = new Logout();
                    logout.LogOffFromAccount(Logout.LogOffAccountReason.AccountCANCELLED);
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.BackupCompletedMessageReceived " + ex.Message);
            }
        }


        /// <summary>
        /// Runs each time the backup tab gains focus. It enables the schedule timer, which is not
        /// running before the first focus, and calls the tick once so the text is current at once.
        /// It then reloads the last backup time and the computer name. It moves the selection to
        /// the set whose progress is showing, and reloads the destination of each selected local or
        /// express set.
        /// </summary>
        void Instance_BackupTabOnFocus()
        {
            try
            {
                if (!timer_SchStatus.Enabled)
                    timer_SchStatus.Enabled = true;

                timer_SchStatus_Tick(null, null);
                UpdateLastBackupTime();
                PCName = ObjUtil.GetCompName(CurrentUserData.Username);

                // If a backup's progress is showing, the selection moves to that backup's type, so
                // the user sees the running job. Each setter then refreshes the progress grid
                // itself.
                if (BackupViewModelService.Instance.IsProgressMainGridVisible)
                {
                    if (BackupViewModelService.Instance.ProgressTypeVisibility == ProgressVisibility.Online)
                    {
                        IsOnlineBackupSet = true;
                    }
                    else if (BackupViewModelService.Instance.ProgressTypeVisibility == ProgressVisibility.Local)
                        IsLocalBackupSet = true;
                    else if (BackupViewModelService.Instance.ProgressTypeVisibility == ProgressVisibility.Express)
                        IsExpressBackupSet = true;
                }

                // The warning-visibility check runs on a pool thread so the focus handler returns
                // at once.
                Task.Run(() =>
                {
                    ViewModelService.Instance.RaiseWarningMessageVisibility();
                });

                if (IsLocalBackupSet)
                {
                    UpdateLocalBackupDestination();
                }
                if (IsExpressBackupSet)
                {
                    UpdateExpressBackupDestination();
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.Instance_BackupTabOnFocus" + ex.Message);
            }
        }

        /// <summary>
        /// The progress grid follows the service flag. It is expanded only when the selected set
        /// matches the type in progress: local progress with the online set selected shows the grid
        /// collapsed. The result is copied to IsBackupProgressVisible for other screens.
        /// </summary>
        private void ShowProgressMainGrid()
        {
            try
            {
                if (BackupViewModelService.Instance.IsProgressMainGridVisible)
                {
                    IsProgressGridVisible = true;
                    ProgressVisibility progressType = BackupViewModelService.Instance.ProgressTypeVisibility;
                    // Only the first matching pair is needed; if no selection matches the progress
                    // type the grid stays collapsed.
                    IsProgressExpandGridVisible = (IsOnlineBackupSet && progressType == ProgressVisibility.Online)
                        || (IsLocalBackupSet && progressType == ProgressVisibility.Local)
                        || (IsExpressBackupSet && progressType == ProgressVisibility.Express);
                }
                else
                {
                    IsProgressGridVisible = false;
                }
                Task.Run(() =>
                {
                    ViewModelService.Instance.RaiseWarningMessageVisibility();
                });
                ViewModelService.Instance.IsBackupProgressVisible = IsProgressGridVisible;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.ShowProgressMainGrid" + ex.Message);
            }
        }

        /// <summary>
        /// Loads the express destination from the "PortableDrive" setting (under the application
        /// path) and its name-and-type string (under the log path), builds a DriveDetails, then
        /// publishes the display text to both services and to the bound property. If nothing is
        /// stored, the system drive is used.
        /// </summary>
        private async void UpdateExpressBackupDestination()
        {
            try
            {
                GlobalOperation objGlob = new GlobalOperation();
                string driveAndDriveType = string.Empty;

                ObjUtil.ReadUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref driveAndDriveType);

                string DeviceInfo = string.Empty;
                ObjUtil.ReadUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref DeviceInfo);

                // A UNC value such as \\srv\share only loses a trailing colon. A drive value has
                // trailing backslashes and colons removed and one colon added, so "E" and "E:\"
                // both become "E:".
                DriveDetails drive =DriveDetails.ParseDriveString(driveAndDriveType.StartsWith(@"\") ? driveAndDriveType.TrimEnd(':') :
                    driveAndDriveType.TrimEnd('\\', ':') + ":", DeviceInfo);

                //for unc path
                if (string.IsNullOrEmpty(driveAndDriveType))
                {
                    // Fallback when nothing is stored: the first character of the system
                    // directory's root, e.g. "C" from C:\, gives a local drive shown as "Local
                    // Disk [C]" with path "C:".
                    driveAndDriveType = Path.GetPathRoot(Environment.SystemDirectory)[0].ToString();
                    drive = new DriveDetails(string.Format("{0} [{1}]", "Local Disk", driveAndDriveType), driveAndDriveType + ":", DriveConnectionType.Local);
                }

                if (drive != null)
                {
                    // A path starting with a backslash that Util.IsDriveLocation does not accept
                    // is marked as a network connection, whatever type was stored.
                    if (drive.Path.StartsWith(@"\") && !IDComponent.Utility.Util.IsDriveLocation(drive.Path))
                        drive.DriveConnectionType = DriveConnectionType.NetworkConnection;

                    BackupViewModelService.Instance.SelectedExpressDrive = drive;
                    string destination = string.Empty;
                    // Wireless devices are shown by display name. Any other drive shows its path
                    // without trailing backslashes and colons, so "E:" is shown as "E".
                    if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                    {
                        destination = drive.DisplayName;
                    }
                    else
                        destination = drive.Path.TrimEnd('\\', ':');
                    BackupViewModelService.Instance.ExpressBackupDestination = destination;
                    ViewModelService.Instance.ExpressBackupDestination = destination;
                    ExpressBackupDestination = destination;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.UpdateLocalBackupDestination" + ex.Message);
            }
        }

        /// <summary>
        /// Same steps as UpdateExpressBackupDestination, but it reads the local keys
        /// "LocalPortableDrive" and "LocalPortableNameAndType" and updates SelectedLocalDrive. Only
        /// the LocalBackupDestination property is set, and its setter passes the value on to
        /// CurrentUserData and both services.
        /// </summary>
        void UpdateLocalBackupDestination()
        {
            try
            {
                GlobalOperation objGlob = new GlobalOperation();
                string driveAndDriveType = string.Empty;

                ObjUtil.ReadUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref driveAndDriveType);

                string DeviceInfo = string.Empty;
                ObjUtil.ReadUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableNameAndType", ref DeviceInfo);

                // Drive values are normalised to one trailing colon ("E\" becomes "E:"); UNC paths
                // only lose a trailing colon.
                DriveDetails drive =DriveDetails.ParseDriveString(driveAndDriveType.StartsWith(@"\") ? driveAndDriveType.TrimEnd(':') :
                    driveAndDriveType.TrimEnd('\\').TrimEnd(':') + ":", DeviceInfo);
                //for unc path
                if (string.IsNullOrEmpty(driveAndDriveType))
                {
                    // With no stored local drive, the system drive is shown as a local disk, as in
                    // the express case.
                    driveAndDriveType = Path.GetPathRoot(Environment.SystemDirectory)[0].ToString();
                    drive = new DriveDetails(string.Format("{0} [{1}]", "Local Disk", driveAndDriveType), driveAndDriveType + ":", DriveConnectionType.Local);
                }

                if (drive != null)
                {
                    if (drive.Path.StartsWith(@"\") && !IDComponent.Utility.Util.IsDriveLocation(drive.Path))
                        drive.DriveConnectionType = DriveConnectionType.NetworkConnection;
                    BackupViewModelService.Instance.SelectedLocalDrive = drive;
                    string destination = string.Empty;
                    if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                    {
                        destination = drive.DisplayName;
                    }
                    else
                        destination = drive.Path.TrimEnd('\\', ':');
                    LocalBackupDestination = destination;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.UpdateLocalBackupDestination" + ex.Message);
            }
        }

        /// <summary>
        /// Seeds the local destination only when "LocalPortableDrive" is empty. If an express drive
        /// exists, its drive value and its name-and-type and type settings are copied. Otherwise
        /// the system drive is used as a local disk. An existing local choice is never overwritten.
        /// </summary>
        void AddDefaultLocalBackupDestination()
        {
            try
            {
                GlobalOperation objGlob = new GlobalOperation();

                string destinationPath = string.Empty;
                ObjUtil.ReadUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref destinationPath);
                if (!string.IsNullOrEmpty(destinationPath))
                    return;

                // The same variable now receives the express drive value.
                ObjUtil.ReadUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref destinationPath);
                string DeviceType = string.Empty;
                string DeviceInfo = string.Empty;

                if (!string.IsNullOrEmpty(destinationPath))
                {
                    ObjUtil.ReadUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref DeviceInfo);
                    ObjUtil.ReadUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableType", ref DeviceType);
                }
                else
                {
                    destinationPath = System.IO.Path.GetPathRoot(Environment.SystemDirectory)[0].ToString();
                    DriveDetails drvDetails = new DriveDetails(string.Format("{0} [{1}]", "Local Disk", destinationPath), destinationPath + ":", DriveConnectionType.Local);
                    // Name and type are joined with a backspace character, e.g. "Local Disk [C]"
                    // and Local, which is the same format SelectBackupLocationCommandExecute
                    // writes.
                    DeviceInfo = string.Format("{0}\x08{1}", drvDetails.DisplayName, drvDetails.DriveConnectionType);
                    DeviceType = drvDetails.DriveConnectionType.ToString();
                }

                // The drive value goes under the application path while the name-and-type and type
                // settings go under the log path, matching where UpdateLocalBackupDestination
                // reads them.
                ObjUtil.WriteUserProfile(objGlob.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", destinationPath);
                ObjUtil.WriteUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableNameAndType", DeviceInfo);
                ObjUtil.WriteUserProfile(objGlob.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableType", DeviceType);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in " + this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ". Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a new local or express destination. It refuses while a local backup
        /// is running. It opens a folder tree rooted at the current destination's drive or share,
        /// builds a DriveDetails from the chosen node, and checks connectivity, credentials, write
        /// access and free space. It then saves the choice to the profile and sends it to the
        /// service. Every failed check shows a message or writes a trace and returns without
        /// saving.
        /// </summary>
        private async void SelectBackupLocationCommandExecute(object o)
        {
            try
            {
                if (!ViewModelService.GetOperationStatus.IsLocalBackupComplete)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPUNDERWAY"), PopupType.ERROR);
                    return;
                }

                // Stays empty when neither local nor express is selected, so the tree opens
                // without a starting root.
                string initialDirectoryDriveRoot = "";
                if (IsExpressBackupSet)
                {
                    // A UNC destination such as \\srv\share\dir is trimmed to "srv\share\dir" and
                    // split. The root is rebuilt from the first two parts as \\srv\share, and a
                    // drive destination "E" becomes "E:". A UNC value with fewer than two parts
                    // would throw, and the catch below would only trace it.
                    string[] dest = ViewModelService.Instance.ExpressBackupDestination.Trim('\\').Split('\\');
                    if (ViewModelService.Instance.ExpressBackupDestination.StartsWith(@"\"))
                    {//for NW path
                        initialDirectoryDriveRoot = @"\\" + dest[0] + "\\" + dest[1];
                    }
                    else
                    {
                        //Normal
                        initialDirectoryDriveRoot = dest[0] + ":";
                    }
                }
                else if (IsLocalBackupSet)
                {
                    // Same root calculation from the local destination.
                    string[] dest = ViewModelService.Instance.LocalBackupDestination.Trim('\\').Split('\\');
                    if (ViewModelService.Instance.LocalBackupDestination.StartsWith(@"\"))
                    {//for NW path
                        initialDirectoryDriveRoot = @"\\" + dest[0] + "\\" + dest[1];
                    }
                    else
                    {
                        //Normal
                        initialDirectoryDriveRoot = dest[0] + ":";
                    }
                }
                // The tree window is modal over the window that contains the user control passed
                // as the command parameter, and that owner window is disabled before the dialog
                // opens.
                var treeWindow = new TreeViewWindow(LocalizationUtility.GetLocalizedMessage("HDR_BROWSELOCATION"),
                                    "", false, false, false, null, FolderSelectionType.LocalAndRemoteBackupLocationSelection, true, null, FileSelectionType.FilesAndFolders, true, localRootPath: initialDirectoryDriveRoot);
                ((Window)treeWindow).Owner = Window.GetWindow(o as System.Windows.Controls.UserControl);
                ((Window)treeWindow).Owner.IsEnabled = false;

                var dialogResult = treeWindow.ShowDialog();
                if (dialogResult.Value)
                {
                    DriveDetails drive = null;
                    var node = treeWindow.CustomTree.SelectedTreeItem;
                    if (node != null)
                    {
                        // Choosing the network root or a server directly under it is rejected. The
                        // drive stays null and nothing is saved.
                        if (node.IsNetworkRoot || node.Parent.IsNetworkRoot)
                        {
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_BKP_INVALID_LOCATION"), PopupType.ERROR);
                        }
                        else if (node.FullPath.StartsWith(@"\\"))
                        {
                            // Any other UNC selection becomes a network destination named
                            // "Network".
                            drive = new DriveDetails("Network", node.FullPath, DriveConnectionType.NetworkConnection);
                        }
                        else
                        {
                            // Remote drive nodes are network connections; all other nodes are
                            // local. For a network connection CheckMapDrive.CheckForNetworkDrive
                            // must succeed, or the method returns.
                            drive = new DriveDetails(node.Name, node.FullPath, (node.NodeType == DirectoryNodeType.RemoteDrive) ? DriveConnectionType.NetworkConnection : DriveConnectionType.Local);
                            if (drive.DriveConnectionType == DriveConnectionType.NetworkConnection)
                            {
                                bool result = await CheckMapDrive.CheckForNetworkDrive(drive.Path, ObjUtil);
                                if (!result)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    if (drive != null)
                    {
                        //Check for connectivity
                        if (!drive.Path.StartsWith(@"\"))
                        {
                            var driveInfo = new DriveInfo(drive.Path);
                            if (!(driveInfo.DriveType == DriveType.Network ? CheckMapDrive.IsNetworkDriveConnected(driveInfo.Name.TrimEnd('\\')) : driveInfo.IsReady))
                            {
                                if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                                {
                                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SELECT_WIFI_NOT_CONNECTED"), drive.DisplayName), PopupType.ERROR);
                                }
                                else
                                {
                                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SELECT_DRIVE_NOT_CONNECTED"), drive.DisplayName), PopupType.ERROR);
                                }

                                return;
                            }
                        }
                        // A network path that is not a drive location needs stored credentials.
                        // The lookup is first by full path, then by server name, e.g.
                        // \\srv\share\dir falls back to "srv". If no entry with both a user name
                        // and a password is found, the verify window must report success.
                        if (drive.DriveConnectionType == DriveConnectionType.NetworkConnection && !IDComponent.Utility.Util.IsDriveLocation(drive.Path))
                        {
                            var mapInfo = ObjUtil.ReadMapInformation("", drive.Path);
                            if (mapInfo == null)
                            {
                                mapInfo = ObjUtil.ReadMapInformation("", drive.Path.Trim('\\').Split('\\')[0]);
                            }
                            if (mapInfo == null || string.IsNullOrEmpty(mapInfo.UserName) || string.IsNullOrEmpty(mapInfo.Password))
                            {

                                var NetworkPathWindow = new VerifyNetworkPathWindow(false, drive.Path) { Topmost = true };
                                NetworkPathWindow.ShowDialog();
                                if (!NetworkPathWindow.status)
                                {
                                    ObjUtil.Write_UITrace(" Could not connect to the server: " + drive.Path);
                                    return;
                                }
                            }
                        }


                        //Access denied test
                        if (!await ObjUtil.ChkforWriteAccess_Folder(drive.Path + "\\" + UserDetails.strPortablePath + "\\", true))
                        {
                            string driveName = string.Empty;
                            if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                            {
                                driveName = drive.DisplayName;
                            }
                            else
                                driveName = drive.Path.TrimEnd('\\', ':');

                            BriveDorMessageBoxForm.Show(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_PERMISSONDENIED"), driveName), PopupType.ERROR);
                            return;
                        }
                        // Free space is checked against the same portable subfolder for the local
                        // and express sets.
                        if (IsExpressBackupSet || IsLocalBackupSet)
                        {
                            if (!ObjUtil.CheckDiskSpace(CurrentUserData.Username, drive.Path + "\\" + UserDetails.strPortablePath + "\\"))
                            {
                                string driveName = string.Empty;
                                if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                                {
                                    driveName = drive.DisplayName;
                                }
                                else
                                    driveName = drive.Path.TrimEnd('\\', ':');
                                BriveDorMessageBoxForm.Show(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_INSUFFICIENTSPACE"), driveName), PopupType.ERROR);
                                return;
                            }

                        }

                        // Express choices go to the "Portable*" settings and all other choices to
                        // the "LocalPortable*" settings. A non-network drive location is stored by
                        // drive letter only ("E:" is stored as "E"). Other paths are stored as
                        // they are, and network paths lose trailing backslashes and colons.
                        if (IsExpressBackupSet)
                        {
                            if (drive.DriveConnectionType != DriveConnectionType.NetworkConnection)
                            {
                                ObjUtil.WriteUserProfile(
                                    GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                    ELMERAIDRIVE, "PortableDrive",
                                    Util.IsDriveLocation(drive.Path) ? drive.Path[0].ToString() : drive.Path);
                            }
                            else
                            {
                                ObjUtil.WriteUserProfile(
                                                  GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                                  ELMERAIDRIVE, "PortableDrive",
                                                  drive.Path.TrimEnd('\\', ':'));
                            }

                            // Name and type are joined with a backspace character, the format that
                            // DriveDetails.ParseDriveString receives in the update methods.
                            ObjUtil.WriteUserProfile(
                                    GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                    ELMERAIDRIVE, "PortableNameAndType",
                                    string.Format("{0}\x08{1}", drive.DisplayName, drive.DriveConnectionType));

                            ObjUtil.WriteUserProfile(
                                                              GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                                              ELMERAIDRIVE, "PortableType",
                                                              drive.DriveConnectionType.ToString());
                            if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                            {
                                ExpressBackupDestination = drive.DisplayName;
                            }
                            else
                                ExpressBackupDestination = drive.Path.TrimEnd('\\', ':');
                            BackupViewModelService.Instance.SelectedExpressDrive = drive;
                            // Device information for the express choice is created with the
                            // OnlineBackupSet type; the local branch below uses LocalBackupSet.
                            ObjUtil.CreateLocalDBDeviceInfo(CurrentUserData.Username, false, BackupSetType.OnlineBackupSet);

                        }
                        else
                        {
                            if (drive.DriveConnectionType != DriveConnectionType.NetworkConnection)
                            {
                                ObjUtil.WriteUserProfile(
                                    GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                    ELMERAIDRIVE, "LocalPortableDrive",
                                    Util.IsDriveLocation(drive.Path) ? drive.Path[0].ToString() : drive.Path);
                            }
                            else
                            {
                                ObjUtil.WriteUserProfile(
                                    GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                    ELMERAIDRIVE, "LocalPortableDrive",
                                    drive.Path.TrimEnd('\\', ':'));
                            }

                            ObjUtil.WriteUserProfile(
                                GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                ELMERAIDRIVE, "LocalPortableNameAndType",
                                string.Format("{0}\x08{1}", drive.DisplayName, drive.DriveConnectionType));

                            ObjUtil.WriteUserProfile(
                                                              GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                                                              ELMERAIDRIVE, "LocalPortableType",
                                                              drive.DriveConnectionType.ToString());
                            if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                            {
                                LocalBackupDestination = drive.DisplayName;
                            }
                            else
                                LocalBackupDestination = drive.Path.TrimEnd('\\', ':');
                            BackupViewModelService.Instance.SelectedLocalDrive = drive;
                            ObjUtil.CreateLocalDBDeviceInfo(CurrentUserData.Username, false, BackupSetType.LocalBackupSet);

                        }
                        // Both branches leave the drive set, so the service is always told about
                        // the new location. Express choices send only the add-location command,
                        // and every other choice also sends the local destination update.
                        if (drive != null)
                        {
                            // The text sent is the same display text used on screen: the display
                            // name for wireless devices, otherwise the trimmed path.
                            string destinationPath = string.Empty;
                            if (drive.DriveConnectionType == DriveConnectionType.WirelessConnection)
                            {
                                destinationPath = drive.DisplayName;
                            }
                            else
                                destinationPath = drive.Path.TrimEnd('\\', ':');
                            var addLocationForLocalBackup = new IDComponent.TCP.TCPCommand(IDComponent.TCP.Commands.C_S_ADDLOCATIONFORLOCALBKUPSET, destinationPath) { IsProfileSpecific = false };
                            IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(addLocationForLocalBackup);

                            if (!IsExpressBackupSet)
                            {
                                var updateLocalDestination = new IDComponent.TCP.TCPCommand(IDComponent.TCP.Commands.C_S_UPDATELOCALDESTINATIONINFO, destinationPath) { IsProfileSpecific = false };
                                IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(updateLocalDestination);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.SelectBackupLocationCommandExecute" + ex.Message);
            }
        }


        /// <summary>
        /// The mapped-drive option stays visible only when the list has items and the online set is
        /// selected. The list is also kept for later changes of the online selection. A null list
        /// throws and is only traced.
        /// </summary>
        private void Instance_MappedDriveVisibilityStatusReceived(List<string> networkItems)
        {
            try
            {
                IsMappedDriveBackupSet = (networkItems.Any() && IsOnlineBackupSet);
                NetworkItems = networkItems;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.Instance_MappedDriveVisibilityStatusReceived" + ex.Message);
            }
        }

        /// <summary>
        /// The last-backup value is seconds since the Unix epoch in UTC, and zero means no backup
        /// yet, which blanks the text. For example, 3600 becomes one hour past the epoch. It is
        /// converted to local time, formatted, and then changed to the short "g" pattern by
        /// ViewModelService.ConvertAndGetDateTime. IsSuccess is updated only when a time exists.
        /// </summary>
        void UpdateLastBackupTime()
        {
            Decimal nQuota = 0;
            bool nStatus = false;

            try
            {
                ObjUtil.GetLastBackupStatus(CurrentUserData.Username, out nQuota, out nStatus);
                if (nQuota != 0)
                {
                    string m_LastBackupTime = string.Empty;
                    // The decimal is turned into a double string and parsed back into seconds for
                    // AddSeconds.
                    m_LastBackupTime = Convert.ToDouble(nQuota).ToString();
                    var dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    dateTime = dateTime.AddSeconds(Convert.ToDouble(m_LastBackupTime));
                    m_LastBackupTime = dateTime.ToLocalTime().ToFormattedString();
                    string nLastBackupTime = ViewModelService.Instance.ConvertAndGetDateTime(m_LastBackupTime, "g");
                    LastBackupTime = nLastBackupTime;
                    IsSuccess = nStatus;

                }
                else
                {
                    LastBackupTime = "";
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupViewModel.UpdateLastBackupTime" + ex.Message);
            }

        }

        /// <summary>
        /// Send runs the refresh synchronously on the captured UI context, so this handler returns
        /// only after ScheduleTime is updated, whichever thread raised the event.
        /// </summary>
        private void Instance_SchedulerChanged()
        {
            SendOrPostCallback method = new SendOrPostCallback(delegate (object x)
            {
                ScheduleTime = ObjUtil.GetNextScheduleTime(CurrentUserData.Username, ObjUtil);
            });
            uiContext.Send(method, null);
        }

        #endregion

        #endregion

        #region Properties

        public RelayCommand SelectBackupLocationCommand { get; set; }
        public RelayCommand NextScheduleEventCommand { get; set; }

        public RelayCommand LastBackupTimeCommand { get; set; }

        public RelayCommand onHelpBackupCommand { get; set; }

        /// <summary>
        /// Besides storing the flag, the setter makes the mapped-drive flag follow the value when
        /// network items exist. It also copies the value to the shared service and refreshes the
        /// progress grid, and all of this happens only on a real change.
        /// </summary>
        public bool IsOnlineBackupSet
        {
            get { return isOnlineBackupSet; }
            set
            {
                if (isOnlineBackupSet != value)
                {
                    isOnlineBackupSet = value;

                    if (NetworkItems != null && NetworkItems.Any())
                    {
                        IsMappedDriveBackupSet = value;
                    }
                    ViewModelService.Instance.IsOnlineBackupSet = value;
                    ShowProgressMainGrid();
                    RaisePropertyChanged("IsOnlineBackupSet");
                }
            }
        }

        /// <summary>
        /// Copies the flag to the shared service, refreshes the progress grid and, when turned on,
        /// reloads the local destination from the profile. The other selection flags are not
        /// cleared.
        /// </summary>
        public bool IsLocalBackupSet
        {
            get { return isLocalBackupSet; }
            set
            {
                if (isLocalBackupSet != value)
                {
                    isLocalBackupSet = value;
                    ViewModelService.Instance.IsLocalBackupSet = value;
                    RaisePropertyChanged("IsLocalBackupSet");
                    ShowProgressMainGrid();
                    if (value)
                    {
                        UpdateLocalBackupDestination();
                    }
                }
            }
        }

        /// <summary>
        /// Like IsLocalBackupSet, but it refreshes the grid before raising the change and reloads
        /// the express destination when turned on.
        /// </summary>
        public bool IsExpressBackupSet
        {
            get { return isExpressBackupSet; }
            set
            {
                if (isExpressBackupSet != value)
                {
                    isExpressBackupSet = value;
                    ViewModelService.Instance.IsExpressBackupSet = value;
                    ShowProgressMainGrid();
                    RaisePropertyChanged("IsExpressBackupSet");
                    if (value)
                    {
                        UpdateExpressBackupDestination();
                    }
                }
            }
        }

        bool isProgressGridVisible;
        /// <summary>
        /// When the progress grid is shown, the backup visual cue on this view is hidden so the two
        /// do not appear together.
        /// </summary>
        public bool IsProgressGridVisible
        {
            get { return isProgressGridVisible; }
            set
            {
                if (isProgressGridVisible != value)
                {
                    isProgressGridVisible = value;
                    if (isProgressGridVisible == true)
                    {
                        IsBackUpVisualCueVisible = false;
                    }
                    RaisePropertyChanged("IsProgressGridVisible");
                }
            }
        }

        bool isProgressExpandGridVisible;
        public bool IsProgressExpandGridVisible
        {
            get { return isProgressExpandGridVisible; }
            set
            {
                if (isProgressExpandGridVisible != value)
                {
                    isProgressExpandGridVisible = value;
                    RaisePropertyChanged("IsProgressExpandGridVisible");
                }
            }
        }

        /// <summary>
        /// Starts collapsed until Instance_HideLHSGrid asks to show the left-hand grid.
        /// </summary>
        bool isLHSCollapsed = true;
        public bool IsLHSCollapsed
        {
            get { return isLHSCollapsed; }
            set
            {
                if (isLHSCollapsed != value)
                {
                    isLHSCollapsed = value;
                    RaisePropertyChanged("IsLHSCollapsed");
                }
            }
        }

        string localBackupDestination;
        /// <summary>
        /// A changed value is stored in CurrentUserData and in both services, so other screens and
        /// later sessions of this view see the same local destination.
        /// </summary>
        public string LocalBackupDestination
        {
            get { return localBackupDestination; }
            set
            {
                if (localBackupDestination != value)
                {
                    localBackupDestination = value;
                    // To store driveName and Path
                    CurrentUserData.LocalBackupDestinationDrive = value;
                    BackupViewModelService.Instance.LocalBackupDestination = localBackupDestination;
                    ViewModelService.Instance.LocalBackupDestination = localBackupDestination;
                    RaisePropertyChanged("LocalBackupDestination");
                }
            }
        }

        string expressBackupDestination;
        /// <summary>
        /// Copies a changed value to both services; UpdateExpressBackupDestination also sets those
        /// services directly before assigning here.
        /// </summary>
        public string ExpressBackupDestination
        {
            get { return expressBackupDestination; }
            set
            {
                if (expressBackupDestination != value)
                {
                    expressBackupDestination = value;
                    BackupViewModelService.Instance.ExpressBackupDestination = expressBackupDestination;
                    ViewModelService.Instance.ExpressBackupDestination = expressBackupDestination;

                    RaisePropertyChanged("ExpressBackupDestination");

                }
            }
        }

        string scheduleTime;
        /// <summary>
        /// The equality check stops the 3-second timer from raising a change when the text is the
        /// same.
        /// </summary>
        public string ScheduleTime
        {
            get { return scheduleTime; }
            set
            {
                if (scheduleTime == value)
                    return;
                scheduleTime = value;
                RaisePropertyChanged("ScheduleTime");
            }
        }

        string lastBackupTime;
        /// <summary>
        /// Raises a change on every assignment, even when the value is the same.
        /// </summary>
        public string LastBackupTime
        {
            get { return lastBackupTime; }
            set
            {
                lastBackupTime = value;
                RaisePropertyChanged("LastBackupTime");
            }
        }

        bool isSuccess;
        public bool IsSuccess
        {
            get { return isSuccess; }
            set
            {
                isSuccess = value;

                RaisePropertyChanged("IsSuccess");
            }
        }


        private string _PCName;
        public string PCName
        {
            get { return _PCName; }
            set
            {
                _PCName = value;
                RaisePropertyChanged("PCName");
            }
        }


        public bool IsMappedDriveBackupSet
        {
            get { return isMappedDriveBackupSet; }
            set
            {
                if (isMappedDriveBackupSet != value)
                {
                    isMappedDriveBackupSet = value;
                    RaisePropertyChanged("IsMappedDriveBackupSet");
                }
            }
        }


        bool isBackUpVisualCueVisible;
        /// <summary>
        /// No equality check: every assignment raises a change. Turning the cue on also shows the
        /// IsOneDriveVisualCueVisible cue when Util.GetOneDrivePath returns a non-empty path.
        /// Turning it off always hides that cue. Turning it on with no such path leaves that cue as
        /// it was.
        /// </summary>
        public bool IsBackUpVisualCueVisible
        {
            get { return isBackUpVisualCueVisible; }
            set
            {
                isBackUpVisualCueVisible = value;
                if (IsBackUpVisualCueVisible == true)
                {
                    var selectedOneDrivePath = Util.GetOneDrivePath();
                    if (!string.IsNullOrEmpty(selectedOneDrivePath))
                    {
                        IsOneDriveVisualCueVisible = true;
                    }

                }
                else
                {
                    IsOneDriveVisualCueVisible = false;
                }
                RaisePropertyChanged("IsBackUpVisualCueVisible");
            }
        }

        bool isOneDriveVisualCueVisible;
        public bool IsOneDriveVisualCueVisible
        {
            get { return isOneDriveVisualCueVisible; }
            set
            {
                isOneDriveVisualCueVisible = value;
                RaisePropertyChanged("IsOneDriveVisualCueVisible");
            }
        }

        bool isExpressOptionVisible;

        /// <summary>
        /// Set to true in the constructor and changed only by the account-type event.
        /// </summary>
        public bool IsExpressOptionVisible
        {
            get { return isExpressOptionVisible; }
            set
            {
                if (isExpressOptionVisible != value)
                {
                    isExpressOptionVisible = value;
                    RaisePropertyChanged("IsExpressOptionVisible");
                }
            }
        }

        #endregion Properties
    }
}
