/*
 * Turns stored backup results, account settings and error codes into the popup's text and flags.
 * ShowBackupNotificationScreen1 is the main path: it maps the pending ErrMsg code to ErrorMessage,
 * asks IsShowUpgrade about the upgrade offer, passes the text through CheckAndSetErrorMessage,
 * lets SetVisibilityForGrids pick a layout, then clears ErrMsg. SetErrorMessage instead reaches
 * GetTimeDiffNotification, which decides whether a missed-backup alert is due and records
 * Popup_Time. The resource names loaded first in the constructor build every profile path.
 * bNoSchBackup, bNoSchJob and is7daysalert carry alert state between calls, and this class's own
 * code only ever sets them to true.
 */
using AppResource = IDComponent.AppResource;
using IDComponent.TCP;
using IDUserControlLib.ViewModels.Utility;
using LorsaRel.ViewModels.TCP;
using LorsaRel.ViewModels.Utility;
using LorsaRel.View_Models;
using LorsaRel.Views;
using LorsaRel.Views.Windows;
using BriveDorThemes;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Runtime.InteropServices;
using IDComponent;
using IDComponent.Localization;
using LorsaRel.ViewModels;
using IDComponent.Utility;
using System.Globalization;

namespace LorsaRel.ViewModels
{
    /// <summary>
    /// View model for the desktop notification popup. It reads account, quota, schedule and error
    /// state from the local profile INIs and turns stored codes into localized text and visibility
    /// flags. Several methods act on a DesktopNotifyViewModel passed in, or on
    /// TrayViewModelService.Instance.desktopViewModel, rather than on this instance.
    /// </summary>
    public class DesktopNotifyViewModel : BaseViewModel
    {
        #region Attributes

      private string sSchedulerDateTime = "";
     private string sSmallDate = "";
     private string sBackupsetname = "";
      private string sDesktopName = "";
       /// <summary>
       /// Starts as an empty string rather than null, so assigning an empty quota through UserQuota
       /// raises no change notification.
       /// </summary>
       private string userQuota = string.Empty;
      /// <summary>
      /// Filled by SetUserName from the drive INI's UserName and overwritten by
      /// SetVisibilityForGrids on whichever view model it targets. Several methods call Trim on it,
      /// so it must hold a value before they run.
      /// </summary>
      private string loggedInUser;
      private bool isFlowDirRightToLeft;
      /// <summary>
      /// Backing fields for the lazily built commands below. Each getter creates its RelayCommand
      /// on first read and returns the same object after that. A setter can swap in a different
      /// command.
      /// </summary>
      private RelayCommand updateQuota;
      private RelayCommand reactivateAccountCommand;
      private RelayCommand closePopUp;
      private RelayCommand upgardeSpace;
      private RelayCommand moreCmnd;
    /// <summary>
    /// The user whose per-user folder is read by methods on this instance, such as UpgradeAccount,
    /// SetErrorMessage and the desktopnotification layout. SetUserName and SetVisibilityForGrids
    /// both assign it.
    /// </summary>
    private string userProfile;
        /// <summary>
        /// Set by the status layout when the account is cancelled or expired, and by
        /// CheckAndSetErrorMessage on the shared desktop view model. ShowBackupNotificationScreen1
        /// clears it only after a login change.
        /// </summary>
        private bool cancelledAccount;
        private string quotaDetails;
        private string moreStorage;
        private string filesConsideredForBackup;
        private string statusTitle;
        private string filesAlreadyPresentInAccount;
        private string filesFailedToBackup;
        private string filesBackedUpNow;
        private string scheduledTime;
        private string errorMessage;
        private string quotaUsed;
        private string totalQuota;
        private bool quotaExceeded;
        private string syncUpdateStatus;
        private string totalFiles;
        private string alreadyPresentFiles;
        private string backedFiles;
        private string filesFailed;
        private bool errFilesVisibility;
        private bool alreadyPresentFilesVisibility;
        private bool filesConsideredForBackupVisibility;
        private bool filesBackedUpNowVisibility;
        private bool statsVisible;
        /// <summary>
        /// Mirrors the stored desktopnotify value in reverse: checked means "0" is stored,
        /// unchecked means "1".
        /// </summary>
        private bool isDontShowNotificationSelected;
        private string strTempUsrName="";
        private bool bShowDesktopNotification = true;
        /// <summary>
        /// Set to true by GetTimeDiffNotification for the day-count alerts. Its value is copied
        /// through the Is7daysalert property at the end of the alert block.
        /// </summary>
        private bool is7daysalert;
        /// <summary>
        /// A plain field, not a bindable property. SetVisibilityForGrids sets it from its
        /// is7daysalert argument, and the errornotification branch reads it to decide whether the
        /// don't-show checkbox appears.
        /// </summary>
        private bool ShowCheckBox;
        /// <summary>
        /// Refreshed on every SetVisibilityForGrids call through ObjUtil.CheckforMobileOnlyAcc. It
        /// is then read again inside the desktopnotification branch.
        /// </summary>
        private bool bIsMobileOnlyAcc;
        private bool isSubAcc;
        private bool dontShowNotificationVisibility;
        /// <summary>
        /// Turned on by the desktopnotification layout once a positive used-space value is stored.
        /// It is turned off only for mobile-only accounts in that same layout.
        /// </summary>
        private bool setQuotaDisplay;
        /// <summary>
        /// Guards UpgradeAccount so only one upgrade request runs at a time.
        /// </summary>
        private object lockUpgradeButton = new object();
        /// <summary>
        /// Reset to "0%" by the status layout. It notifies only when the text actually changes.
        /// </summary>
        private string quotaPercent;
        private bool syncStatusVisibility;
        private bool upgradeNowVisibility;
        /// <summary>
        /// Picks the no-job variant of the "not taken for the past" prefix in
        /// GetTimeDiffNotification.
        /// </summary>
        private bool bNoSchJob;
        private bool linkvis;
        private RelayCommand openSendErrorReport;
        /// <summary>
        /// Forces GetTimeDiffNotification into its alert block and past its interval test, even
        /// when Notify_Err is not "1".
        /// </summary>
        private bool bNoSchBackup;
        /// <summary>
        /// Whole days used in the day-count alert texts. GetTimeDiffNotification computes it from
        /// the last successful backup when one is recorded, and from the failure date otherwise.
        /// </summary>
        private double nDiffDays;
        /// <summary>
        /// Single uppercase letter taken from the user name, with an example in SetUserName.
        /// </summary>
        private string loggedInUser1stLetter;
        /// <summary>
        /// Holds the shared prefix for the day-count alerts. GetTimeDiffNotification rebuilds it on
        /// every alert, just before the Notifymsg switch.
        /// </summary>
        private string TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = string.Empty;
        private string strNextTrfValue = "";

        /// <summary>
        /// Resource names read in the constructor. IBCOMMON is the folder under AppPath that holds
        /// the profile files. IBWINIDRIVEINI is the shared drive INI file name. ELMERAIDRIVE is the
        /// third argument passed to most ReadUserProfile calls, and a few sync reads pass "Sync"
        /// there instead.
        /// </summary>
        public string IBCOMMON { get; private set; }
        public string IBWINIDRIVEINI { get; private set; }
        public string ELMERAIDRIVE { get; private set; }
        /// <summary>
        /// Name of the schedule file that CheckforEmptySchJob looks for inside the IBCOMMON folder.
        /// </summary>
        public string SCHDATAFILE { get; private set; }
        /// <summary>
        /// Static, so every instance shares it. Each constructor sets it again from the resources.
        /// </summary>
        public static string IBWINSERVERINI { get; private set; }        

        /// <summary>
        /// Bound to the popup's user label. It raises a change notification only when the name
        /// really changes.
        /// </summary>
        public string LoggedInUser
          {
             get
             {
                 return loggedInUser;
               }
              set
               {
                   if (loggedInUser != value)
                     {
                       loggedInUser = value;
                      RaisePropertyChanged("LoggedInUser");
                        }
                    }
         }

        /// <summary>
        /// Raises UserQuota only when the text differs from the stored value.
        /// </summary>
        public string UserQuota
        {
            get
            {
                return userQuota;
            }
            set
            {
                if (userQuota != value)
                {

                    userQuota = value;
                    RaisePropertyChanged("UserQuota");
                }
            }
        }

        /// <summary>
        /// Set once by Flow_DirectionChanged at the end of the constructor. Unlike LoggedInUser, it
        /// notifies on every assignment, even an unchanged one.
        /// </summary>
        public bool IsFlowDirRightToLeft
        {
            get { return isFlowDirRightToLeft; }
            set
            {
                isFlowDirRightToLeft = value;
                RaisePropertyChanged("IsFlowDirRightToLeft");
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Parameterless signature used by CloseAppEvent.
        /// </summary>
        public delegate void CloseApp();

        /// <summary>
        /// Raised by ClosePopUpCommand. Subscribers are expected to close the popup window.
        /// </summary>
        public event CloseApp CloseAppEvent;

        #endregion

        #region Delegate commands

        /// <summary>
        /// Lazily wraps UpdateQuotaCommand in a RelayCommand on first read.
        /// </summary>
        public RelayCommand UpdateQuota
        {
         get
            {
                 if (updateQuota == null)
                    {
                      updateQuota = new RelayCommand(new Action<object>(UpdateQuotaCommand));
                     }
                 return updateQuota;
               }
            set
           {
              updateQuota = value;
             }
         }
        /// <summary>
        /// Lazily built command. It opens the reactivation link for the current drive-INI user, as
        /// shown in ReactivateAccountCommandExecute.
        /// </summary>
        public RelayCommand ReactivateAccountCommand
        {
            get
            {
                if (reactivateAccountCommand == null)
                {
                    reactivateAccountCommand = new RelayCommand(new Action<object>(ReactivateAccountCommandExecute));
                }
                return reactivateAccountCommand;
            }
            set
            {
                reactivateAccountCommand = value;
            }
        }

        /// <summary>
        /// Lazily built command that raises CloseAppEvent through ClosePopUpCommand.
        /// </summary>
        public RelayCommand ClosePopUp
        {
            get
            {
                if (closePopUp == null)
                {
                    closePopUp = new RelayCommand(new Action<object>(ClosePopUpCommand));
                }
                return closePopUp;
            }
            set
            {
                closePopUp = value;
            }
        }

        /// <summary>
        /// Lazily built command. Its handler starts UpgradeAccount on a new thread, so the click
        /// returns at once.
        /// </summary>
        public RelayCommand UpgardeSpace
        {
            get
            {
                if (upgardeSpace == null)
                {
                    upgardeSpace = new RelayCommand(new Action<object>(UpgardeSpaceCommand));
                }
                return upgardeSpace;
            }
            set
            {
                upgardeSpace = value;
            }
        }

        /// <summary>
        /// Lazily built command that opens the session file in Notepad through MorecmndExecute.
        /// </summary>
        public RelayCommand MoreCmnd
        {
            get
            {
                if (moreCmnd == null)
                {
                    moreCmnd = new RelayCommand(new Action<object>(MorecmndExecute));
                }
                return moreCmnd;
            }
            set
            {
                moreCmnd = value;
            }
        }

        /// <summary>
        /// Notifies on every assignment. SetVisibilityForGrids assigns it on the target view model
        /// on each call.
        /// </summary>
        public string UserProfile
        {
            get
            {
                return userProfile;
            }
            set
            {
                userProfile = value;
                RaisePropertyChanged(nameof(UserProfile));

            }
        }

        /// <summary>
        /// Raises a notification only on a real change, so repeated true assignments from the
        /// status layout and from CheckAndSetErrorMessage do not trigger extra updates.
        /// </summary>
        public bool CancelledAccount
        {
            get
            {
                return cancelledAccount;
            }
            set
            {
                if (cancelledAccount != value)
                {
                    cancelledAccount = value;
                    RaisePropertyChanged("CancelledAccount");
                }
            }
        }

        /// <summary>
        /// Holds either the "protected up to" line built by InitializeResources or, in the
        /// quota-upgrade layout, the used-and-allowed text.
        /// </summary>
        public string QuotaDetails
        {
            get
            {
                return quotaDetails;
            }
            set
            {
                quotaDetails = value;
                RaisePropertyChanged(nameof(QuotaDetails));

            }
        }

        /// <summary>
        /// Holds either the more-space text from InitializeResources or the "upgrade for further
        /// backup" text from the quota-upgrade layout.
        /// </summary>
        public string MoreStorage
        {
            get
            {
                return moreStorage;
            }
            set
            {
                moreStorage = value;
                RaisePropertyChanged(nameof(MoreStorage));

            }

        }

        /// <summary>
        /// This is the label text for the row. The count itself is in TotalFiles.
        /// ChangeDisplayTextToRestore rewrites it with backup or restore wording.
        /// </summary>
        public string FilesConsideredForBackup
        {
            get
            {
                return filesConsideredForBackup;
            }
            set
            {
                filesConsideredForBackup = value;
                RaisePropertyChanged(nameof(FilesConsideredForBackup));

            }
        }

        /// <summary>
        /// Title at the top of the popup, such as backup, restore, local or express status, chosen
        /// by ChangeDisplayTextToRestore.
        /// </summary>
        public string StatusTitle
        {
            get
            {
                return statusTitle;
            }
            set
            {
                statusTitle = value;
                RaisePropertyChanged(nameof(StatusTitle));

            }
        }

        /// <summary>
        /// Label for the AlreadyPresentFiles count. Local and device sets get the device wording
        /// instead.
        /// </summary>
        public string FilesAlreadyPresentInAccount
        {
            get
            {
                return filesAlreadyPresentInAccount;
            }
            set
            {
                filesAlreadyPresentInAccount = value;
                RaisePropertyChanged(nameof(FilesAlreadyPresentInAccount));

            }

        }

        /// <summary>
        /// Label paired with the FilesFailed count.
        /// </summary>
        public string FilesFailedToBackup
        {
            get
            {
                return filesFailedToBackup;
            }
            set
            {
                filesFailedToBackup = value;
                RaisePropertyChanged(nameof(FilesFailedToBackup));

            }

        }

        /// <summary>
        /// Label paired with the BackedFiles count.
        /// </summary>
        public string FilesBackedUpNow
        {
            get
            {
                return filesBackedUpNow;
            }
            set
            {
                filesBackedUpNow = value;
                RaisePropertyChanged(nameof(FilesBackedUpNow));

            }
        }

        /// <summary>
        /// A shared text slot. Depending on the layout it holds the next-run text with an optional
        /// cutoff line, the cancelled-account or no-jobs message, or, in the error layout, a copy
        /// of ErrorMessage.
        /// </summary>
        public string ScheduledTime
        {
            get
            {
                return scheduledTime;
            }
            set
            {
                scheduledTime = value;
                RaisePropertyChanged(nameof(ScheduledTime));

            }
        }

        /// <summary>
        /// Notifies only on change. ShowBackupNotificationScreen1 and
        /// SetErrorMessageIfOperationFailed clear it before a new message is built, so an old text
        /// cannot leak into the next popup.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    RaisePropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        /// <summary>
        /// Used-space text. It is assigned only through the property, and this class never writes
        /// it directly.
        /// </summary>
        public string QuotaUsed
        {
            get
            {
                return quotaUsed;
            }
            set
            {
                quotaUsed = value;
                RaisePropertyChanged(nameof(QuotaUsed));

            }
        }

        /// <summary>
        /// InitializeResources reads this after QuotaHelper.GetQuotaValue has been given the view
        /// model. While it is empty, no protected-data line is built.
        /// </summary>
        public string TotalQuota
        {
            get
            {
                return totalQuota;
            }
            set
            {
                totalQuota = value;
                RaisePropertyChanged(nameof(TotalQuota));

            }
        }

        public bool QuotaExceeded
        {
            get
            {
                return quotaExceeded;
            }
            set
            {
                quotaExceeded = value;
                RaisePropertyChanged(nameof(QuotaExceeded));

            }

        }

        /// <summary>
        /// Written with the localized sync status by Instance_UpdateSyncUpdateStatusEvent, and on
        /// the shared desktop view model by UpdateSyncStatus.
        /// </summary>
        public string SyncUpdateStatus
        {
            get
            {
                return syncUpdateStatus;
            }
            set
            {
                syncUpdateStatus = value;
                RaisePropertyChanged(nameof(SyncUpdateStatus));
            }
        }

        /// <summary>
        /// The considered-file count as text. The layouts set it to an empty string when the count
        /// is zero and hide its row.
        /// </summary>
        public string TotalFiles
        {
            get
            {
                return totalFiles;
            }
            set
            {
                totalFiles = value;
                RaisePropertyChanged(nameof(TotalFiles));

            }

        }

        /// <summary>
        /// The already-present count as text. The layouts fill it even when the count is zero.
        /// </summary>
        public string AlreadyPresentFiles
        {
            get
            {
                return alreadyPresentFiles;
            }
            set
            {
                alreadyPresentFiles = value;
                RaisePropertyChanged(nameof(AlreadyPresentFiles));

            }

        }

        /// <summary>
        /// The backed-up-now count as text.
        /// </summary>
        public string BackedFiles
        {
            get
            {
                return backedFiles;
            }
            set
            {
                backedFiles = value;
                RaisePropertyChanged(nameof(BackedFiles));
            }

        }

        /// <summary>
        /// The failed count as text. The errornotification layout updates it only when the count is
        /// above zero.
        /// </summary>
        public string FilesFailed
        {
            get
            {
                return filesFailed;
            }
            set
            {
                filesFailed = value;
                RaisePropertyChanged(nameof(FilesFailed));

            }

        }

        /// <summary>
        /// Controls the failed-files row. The desktopnotification layout turns it on only when
        /// errors were counted.
        /// </summary>
        public bool ErrFilesVisibility
        {
            get
            {
                return errFilesVisibility;
            }
            set
            {
                errFilesVisibility = value;
                RaisePropertyChanged(nameof(ErrFilesVisibility));

            }

        }

        /// <summary>
        /// Controls the already-present row. It is hidden for the advance local sets matched by
        /// CheckIsAdvanceLocalBackup and in the quota-upgrade layout.
        /// </summary>
        public bool AlreadyPresentFilesVisibility
        {
            get
            {
                return alreadyPresentFilesVisibility;
            }
            set
            {
                alreadyPresentFilesVisibility = value;
                RaisePropertyChanged(nameof(AlreadyPresentFilesVisibility));

            }

        }

        /// <summary>
        /// Controls the considered-files row. It shows only when the considered count is above
        /// zero.
        /// </summary>
        public bool FilesConsideredForBackupVisibility
        {
            get
            {
                return filesConsideredForBackupVisibility;
            }
            set
            {
                filesConsideredForBackupVisibility = value;
                RaisePropertyChanged(nameof(FilesConsideredForBackupVisibility));

            }

        }

        /// <summary>
        /// Controls the backed-up-now row. It is hidden only in the quota-upgrade layout.
        /// </summary>
        public bool FilesBackedUpNowVisibility
        {
            get
            {
                return filesBackedUpNowVisibility;
            }
            set
            {
                filesBackedUpNowVisibility = value;
                RaisePropertyChanged(nameof(FilesBackedUpNowVisibility));

            }

        }

        /// <summary>
        /// Shows or hides the whole count grid. BackupStatusVisible events set it on this instance,
        /// and the layouts set it on their target view model.
        /// </summary>
        public bool StatsVisible
        {
            get
            {
                return statsVisible;
            }
            set
            {
                statsVisible = value;
                RaisePropertyChanged(nameof(StatsVisible));

            }

        }

        /// <summary>
        /// Bound to the don't-show checkbox. The setter below persists each real change to the
        /// drive INI.
        /// </summary>
        public bool IsDontShowNotificationSelected
        {
            get
            {
                return isDontShowNotificationSelected;
            }
            set
            {
                if (isDontShowNotificationSelected != value)
                {
                    // The file is written before the change notification, and only on an actual
                    // change.
                    isDontShowNotificationSelected = value;
                    UpdateDesktopNotifyInFile();
                    RaisePropertyChanged(nameof(IsDontShowNotificationSelected));

                }


            }
        }

        /// <summary>
        /// Stores "0" when the user opts out of notifications and "1" otherwise.
        /// SetVisibilityForGrids reads this value back.
        /// </summary>
        private void UpdateDesktopNotifyInFile()
        {
            // A failed write is only traced. The in-memory checkbox keeps its new value even when
            // the file was not updated.
            try
            {
                // Writes the desktopnotify key of the shared drive INI, which every user on the
                // drive shares.
                ObjUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", IsDontShowNotificationSelected ? "0" : "1");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in UpdateDesktopNotifyInFile " + ex.Message);
            }
        }

        /// <summary>
        /// The setter stores the value without raising PropertyChanged, so a bound view only sees
        /// the new value when it reads the property again.
        /// </summary>
        public bool Is7daysalert
        {
            get { return is7daysalert; }
            set
            {
                if (is7daysalert != value)
                {
                    is7daysalert = value;

                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The resource names are read first because every profile read below builds paths from
        /// them. The subscriptions to long-lived singletons keep this instance reachable for as
        /// long as they stay attached.
        /// </summary>
        public DesktopNotifyViewModel()
        {
            // Traced before any resource lookup, so the trace shows construction starting even if
            // a later step fails.
            ObjUtil.Write_TrayTrace("DesktopNotificationViewmodel");
            // The schedule data file name is loaded next. Each name comes from the application
            // resources and is not checked for empty here.
            IBCOMMON = AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            SCHDATAFILE = AppResource.ResourceDictionary.Resources.GetResource("schDataFile");
            IBWINIDRIVEINI = AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");

            // Subscribes to backup progress responses from the TCP tray operations before any
            // profile data is read.
            TcpOperations();

            // Must run before GetQuotaValue below, which reads UserProfile.
            SetUserName();

            // Only traces the pending ErrMsg code. The returned string is not kept.
            GetErrorInfo();

            // Quota is loaded before InitializeResources, which builds QuotaDetails only when
            // TotalQuota is already set.
            TrayViewModelService.Instance.QuotaHelper.GetQuotaValue(UserProfile, this);         
            // Sync status updates arrive as localization keys or as plain text. See
            // Instance_UpdateSyncUpdateStatusEvent.
            TrayViewModelService.Instance.UpdateSyncUpdateStatusEvent += Instance_UpdateSyncUpdateStatusEvent;
            // For a sub-account this sets flags on the shared desktop view model, not on this
            // instance.
            IsSubAccount();
            // Lets other parts of the tray show or hide this instance's count grid.
            TrayViewModelService.Instance.BackupStatusVisible += Instance_BackupStatusVisible;
            // TCP messages are filtered in Instance_MessageReceived, and only TCPCommand objects
            // go further.
            TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
            // Subscribed to the upgrade-window event. The handler's body is empty.
            TrayViewModelService.Instance.ShowUpgradeWindowEvent += Instance_ShowUpgradeWindowEvent;

            // The grid-visibility event hands over a DesktopNotification window, whose DataContext
            // the handler casts.
            TrayViewModelService.Instance.SetGridVisibilityEvent += Instance_SetGridVisibilityEvent;
            // The scheduler pushes new next-run text to ScheduledTime through this event.
            TrayViewModelService.Instance.UpdateScheduledTimeEvent += Instance_UpdateScheduledTimeEvent;

            // This initializes the shared desktop view model, not this instance. A null there, as
            // during its own construction, is skipped.
            InitializeResources(TrayViewModelService.Instance.desktopViewModel);
            // The text direction is decided last, from CurrentLanguage in the drive INI.
            this.Flow_DirectionChanged();
        }

        public void Instance_ShowBackupNotificationEvent()
        {
        }

        /// <summary>
        /// The text from the event is shown as given, with no localization or date conversion.
        /// </summary>
        private void Instance_UpdateScheduledTimeEvent(string message)
        {
            ScheduledTime = message;
        }

        /// <summary>
        /// The cast throws when the window's DataContext is not a DesktopNotifyViewModel, and there
        /// is no try block here to catch it.
        /// </summary>
        private void Instance_SetGridVisibilityEvent(DesktopNotification obj)
        {
            string strUserName = string.Empty;
            DesktopNotifyViewModel vm = (DesktopNotifyViewModel)obj.DataContext;
            // This reads the UserName key of the shared drive INI into a local.
            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
         
        }

        /// <summary>
        /// Intializes Resourcses
        /// </summary>
        private void InitializeResources(DesktopNotifyViewModel vm)
        {
            // Any localization failure is traced, and the labels set before the failure keep their
            // new values.
            try
            {
                if (vm != null)
                {
                    // These four labels come from GetLocalizationString.
                    // ChangeDisplayTextToRestore later replaces them with GetLocalizedMessage keys
                    // that match the job type.
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_CONSIDERED_FOR_BKP");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_ALREADY_PRESENT_IN_ACCT");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_FAILED_TO_BKP");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_BKDUP_NOW");
                    // This fixed English title is normally replaced by ChangeDisplayTextToRestore.
                    vm.StatusTitle = "Backup Status";

                    // The protected-data line is written only once a total quota is known.
                    if (!string.IsNullOrEmpty(vm.TotalQuota))
                    {
                        // Example: with TotalQuota "5 GB" the line is the localized prefix
                        // followed directly by "5 GB". No separator is added, so any spacing must
                        // be part of the prefix text.
                        vm.QuotaDetails = LocalizationUtility.GetLocalizationString("MSG_DATA_PROTECTED_UPTO") + vm.TotalQuota.ToString();
                    }

                    // The more-space text is set whether or not a quota is known.
                    vm.MoreStorage = LocalizationUtility.GetLocalizationString("MSG_MORE_SPACE");
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.InitializeResources: " + ex.Message);
            }
        }

        private void Instance_ShowUpgradeWindowEvent()
        {
        }

        #endregion

        #region Commands

        /// <summary>
        /// Re-activate Account Command execution
        /// </summary>
        /// <param name="obj">UI component</param>
        private void ReactivateAccountCommandExecute(object obj)
        {
            try
            {
                string strCurrUserName = string.Empty;
                // The name is read from the drive INI at click time, not taken from the cached
                // LoggedInUser.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strCurrUserName);
                // The user name is appended directly to the link from the resources. An empty name
                // yields the bare link.
                Util.OpenHelpUrl(AppResource.ResourceDictionary.Resources.GetResource("ReActivateLink") + strCurrUserName);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ReactivateAccountCommandExecute: " + ex.Message);
            }
        }

        /// <summary>
        /// For TCP Messages
        /// </summary>
        /// <param name="sender">TCP client</param>
        /// <param name="message">TCP message</param>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {

            // If received message is a command.
            if (message is TCPCommand)
            {
                // Only TCPCommand messages reach RemoteLoadMethod. Any other TCPMessage is
                // ignored.
                RemoteLoadMethod(message as TCPCommand);
            }
        }

        private void RemoteLoadMethod(TCPCommand tCPCommand)
        {
            string strCommand = tCPCommand.Command;

            switch (strCommand)
            {
                default:

                    break;
            }
        }

        /// <summary>
        /// Parameterless form, for the current user. Empty user gives true. Sub-account or ACCTYPE
        /// "ibwin" gives false and hides upgrade on the shared desktop view model. BUSINESS or
        /// PRIVATECLOUD gives false. Personal or Paid under quota gives false. Everything else
        /// gives true. Any exception gives true.
        /// </summary>
        public bool IsShowUpgrade()
        {
            // Each string starts empty, so a missing INI value still compares cleanly after Trim.
            string sIsSubAcc = "";
            string strPlan = "";
            string strUsedSpace1 = "";
            string sTotalSpace1 = "";
            string strUserName = "";
            string DataCenter = String.Empty;
            string AccTypeByProduct = String.Empty;
            double dUsedSpace1 = 0.0;
            double dTotalSpace1 = 0.0;

            try
            {
                // UserName is read from the drive INI on every call, not taken from this
                // instance's LoggedInUser.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);

                if (string.IsNullOrEmpty(strUserName))
                {
                    return true;
                }

                strUserName = strUserName.Trim();

                // Per-user settings live in a folder named after the trimmed user, inside the
                // server INI.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref sIsSubAcc); ;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref AccTypeByProduct);
                // Both checks trim and lower-case, so " TRUE " and "IBWin" both match.
                if (sIsSubAcc.Trim().ToLowerInvariant() == "true" || AccTypeByProduct.Trim().ToLowerInvariant() == "ibwin")
                {
                    // Writing to the shared desktop view model throws if it is null. The catch
                    // then traces the error and returns true.
                    TrayViewModelService.Instance.desktopViewModel.UpgradeNowVisibility = false;
                    return false;
                }
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref strPlan);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref strUsedSpace1);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTotalSpace1);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref DataCenter);
                // Empty values become "0" so Convert.ToInt64 does not throw. Non-numeric text
                // still throws, and the catch returns true.
                if (strUsedSpace1 == "")
                {
                    strUsedSpace1 = "0";
                }

                if (sTotalSpace1 == "")
                {
                    sTotalSpace1 = "0";
                }

                // Both values are parsed as Int64 and widened to double. Example: USPACEBYTES
                // "1073741824" and TQUOTA "2147483648" leave used below total, so a Personal plan
                // returns false.
                dUsedSpace1 = Convert.ToInt64(strUsedSpace1);
                dTotalSpace1 = Convert.ToInt64(sTotalSpace1);

                // Business plans and private-cloud data centers are never offered an upgrade,
                // whatever the usage.
                if (strPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant() || String.Equals(DataCenter, "PRIVATECLOUD", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (strPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    // Under quota means total bytes strictly greater than used. Equal counts as
                    // full.
                    if (dTotalSpace1 > dUsedSpace1)
                    {
                        // Unlike the sub-account branch above, this hides the button on this
                        // instance only.
                        UpgradeNowVisibility = false;
                        return false;
                    }
                }
                // A full Paid account returns true but hides the button on this instance. The
                // caller decides what to show.
                if (strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant() && dTotalSpace1 <= dUsedSpace1)
                {
                    // Example: PLAN "Paid" with TQUOTA equal to USPACEBYTES fails the strict
                    // greater-than test above and arrives here.
                    UpgradeNowVisibility = false;
                    return true;
                }
                // The Unpaid test ignores usage altogether.
                if (strPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    UpgradeNowVisibility = false;
                    return true;
                }
                // Plans not listed above, including an empty PLAN, default to true.
                return true;
            }
            catch (Exception ex)
            {
                // A numeric parse failure or a null shared view model also lands here, giving
                // true.
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsShowUpgrade(): " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Checks whether we should show Upgrade button
        /// </summary>
        /// <param name="strUserName">User to be verified for upgrade</param>
        /// <param name="bUpdateMainScreen">Whether main-screen should be updated</param>
        /// <returns>True if upgrade can be shown, false otherwise</returns>

        public bool IsShowUpgrade(string strUserName, bool bUpdateMainScreen)
        {
            string strPlan = "";
            string sIsSubAcc = "";
            bool isQuotaExceed = false;
            // Starts true, so any plan that matches no branch below keeps the upgrade offer. That
            // includes an empty PLAN and "Personal" with the quota exceeded.
            bool bShowUpgradeButton = true;

            try
            {
                // Only "" returns early. A null name throws at Trim, and the catch returns true.
                if (strUserName == "")
                {
                    return true;
                }

                strUserName = strUserName.Trim();
                // Only SUBACC is read before the plan. A sub-account leaves the method without
                // reading PLAN or QUOTALIMIT.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref sIsSubAcc); ;

                // A sub-account returns before bUpdateMainScreen is applied.
                if (sIsSubAcc.Trim().ToLowerInvariant() == "true".ToLowerInvariant())
                {
                    return false;
                }

                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref strPlan);

                // Quota counts as exceeded only when QUOTALIMIT is exactly "1" after trimming.
                isQuotaExceed = CheckforQuotaExceed(strUserName);


                // Example: PLAN "Personal" with QUOTALIMIT "1" misses the Personal-or-Paid branch
                // and matches none of the later ones, so the result stays true.
                if (strPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant())
                {
                    bShowUpgradeButton = false;
                }
                else if ((strPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant()) && !isQuotaExceed)
                {
                    bShowUpgradeButton = false;
                }
                else if (strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    // This branch is reached only with the quota exceeded, because Paid under
                    // quota was taken above. The result here is always true.
                    if (isQuotaExceed == false)
                    {
                        bShowUpgradeButton = false;
                    }
                    else
                    {
                        bShowUpgradeButton = true;
                    }
                }
                else if (strPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    bShowUpgradeButton = true;
                }

                // The main-screen flag is set whatever the result.
                if (bUpdateMainScreen)
                {
                    // The callers shown in this class always pass false, so this flag is untouched
                    // on their paths.
                    TrayViewModelService.Instance.UpdateUpgardeStorageVisibility = true;
                }
                // Sub-accounts, BUSINESS plans and Personal or Paid accounts under quota return
                // false. Everything else returns true.
                return bShowUpgradeButton;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsShowUpgrade: " + ex.Message);
                return true;
            }

        }

        /// <summary>
        /// The name is used exactly as given, with no trimming. Callers that want the trimmed
        /// folder must pass a trimmed name.
        /// </summary>
        public bool CheckforQuotaExceed(string strUserName)
        {
            string strQuotaLimit = string.Empty;

            try
            {
                // QUOTALIMIT comes from the per-user server INI, not from the shared drive INI.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTALIMIT", ref strQuotaLimit);

                // Any value other than "1", including empty, means not exceeded. An exception also
                // returns false.
                if (strQuotaLimit.Trim() == "1")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckforQuotaExceed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns a stored date string into display text in the current culture's format. The
        /// default "g" gives the short date followed by the short time.
        /// </summary>
        public string ConvertAndGetDateTime(string dateTime, string format = "g")
        {
            string ConvertedDate = string.Empty;
            try
            {
                // Parsing and formatting both use the current culture. "g" is short date plus
                // short time. Failure returns an empty string, which callers must handle.
                ConvertedDate = DateTime.Parse(dateTime, CultureInfo.CurrentCulture).ToString(format, CultureInfo.CurrentCulture);
            }
            catch (Exception e)
            {
                // Written to the UI trace, unlike most errors in this class, which go to the tray
                // trace.
                ObjUtil.Write_UITrace("error in ConvertAndGetDateTime " + e.Message.ToString());
                //returning empty as converted date as this method is being used to display date in UI
            }
            return ConvertedDate;
        }

        /// <summary>
        /// Fills the popup for one of three type values: "errornotification", "desktopnotification"
        /// or "status", case-insensitive after the early exit. Any other value only does the common
        /// setup. is7daysalert hides the don't-show checkbox. bShowUpgrade1 swaps the file counts
        /// for the quota upgrade text.
        /// </summary>
        public void SetVisibilityForGrids(DesktopNotification notificationObj, string type, long nTotCnt, long
            nTotSyncCnt, long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, bool bShowUpgrade,
            bool bShowUpgrade1, bool is7daysalert = false)
        {
            try
            {
                bool bIsLocalBackup = false;
                // The cast throws when DataContext is another type, and the outer catch then ends
                // the whole layout with only a trace.
                DesktopNotifyViewModel viewModel = (DesktopNotifyViewModel)notificationObj.DataContext;
                string strCutOff = string.Empty;
                string strPopUpTime = string.Empty;
                bool bIsLocal = false;
                string strSelectedBackupSet = string.Empty;
                string strUserName = string.Empty;
                string StrDontshow = string.Empty;

                // ShowCheckBox is stored on this instance even when viewModel is a different
                // object.
                ShowCheckBox = !is7daysalert;

                // In desktopnotify, "1" means notifications are on. A checked box is cleared to
                // match, and the property setter writes "1" back.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref StrDontshow);
                if ((StrDontshow == "1") && viewModel.IsDontShowNotificationSelected)
                {
                    viewModel.IsDontShowNotificationSelected = false;
                }

                // The target view model's user is taken from the drive INI here, not from the
                // caller.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE,
                    "UserName", ref strUserName);

                //Method to get quota details 
                TrayViewModelService.Instance.QuotaHelper.GetQuotaValue(strUserName, viewModel);

                // Rebuilds the labels and the protected-data line on the target, using the quota
                // values just loaded into it.
                InitializeResources(viewModel);

                //if acount is mobileonly
                bIsMobileOnlyAcc = ObjUtil.CheckforMobileOnlyAcc(viewModel.LoggedInUser.Trim());

                string IsSubAcc = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref IsSubAcc);

                // This exact comparison runs before type is lower-cased. Only the lower-case
                // "status" skips reading the last scheduled set.
                if (type != "status")
                {
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strSelectedBackupSet);
                }

                // Uses this instance's LoggedInUser, which is read before viewModel.LoggedInUser
                // is overwritten below. When viewModel is this, the previous user is used.
                BackupSetType? backupsetType = ObjUtil.GetBackupsetType(strSelectedBackupSet, LoggedInUser.Trim());

                // Example: a set named "MySet[Local]" lower-cases to "myset[local]" and counts as
                // local even when the type lookup returns something else.
                if ((backupsetType == BackupSetType.LocalUserProfile) || strSelectedBackupSet.ToLowerInvariant().EndsWith("[local]"))
                {
                    bIsLocal = true;
                }

                // LoggedInUser and UserProfile of the target are replaced with the drive INI's
                // current user.
                viewModel.LoggedInUser = strUserName;
                viewModel.UserProfile = strUserName;

                // Sync visibility is decided before the branches below. The desktopnotification
                // branch may then hide it again.
                UpdateSyncStatus(viewModel);

                // Example: user "user01" gives "U". An empty name leaves the previous letter in
                // place.
                if (!string.IsNullOrEmpty(strUserName)) viewModel.LoggedInUser1stLetter = strUserName.Substring(0, 1).ToUpperInvariant();

                // Mobile-only accounts, unless the last set is local, get no counts. The method
                // returns before the switch and before the partner-plan override.
                if (bIsMobileOnlyAcc != false && bIsLocal == false)
                {
                    viewModel.StatsVisible = false;
                    viewModel.DontShowNotificationVisibility = false;
                    viewModel.ErrorMessage = string.Empty;
                    viewModel.ScheduledTime = string.Empty;
                    viewModel.SyncStatusVisibility = false;
                    viewModel.UpgradeNowVisibility = true;
                    return;
                }

                // These defaults are applied before the type-specific branches adjust them.
                viewModel.StatsVisible = true;
                viewModel.DontShowNotificationVisibility = true;
                viewModel.UpgradeNowVisibility = true;

                // Replaces the labels from InitializeResources with backup, restore, local or
                // express wording based on SCH_JOBTYPE and the last set.
                ChangeDisplayTextToRestore(viewModel);

                // Lower-cased only here, after the mobile-only exit.
                type = type.Trim().ToLowerInvariant();
                switch (type)
                {
                    case "errornotification":
                        // The error layout starts with the count grid hidden. Only the three
                        // recognised messages checked below bring it back.
                        viewModel.StatsVisible = false;
                        // ShowCheckBox comes from this call's is7daysalert argument, so a true
                        // argument hides the checkbox here.
                        if (ShowCheckBox)
                        {
                            viewModel.DontShowNotificationVisibility = true;
                        }
                        else
                        {
                            viewModel.DontShowNotificationVisibility = false;
                        }

                        // Error text is shown in the scheduled-time slot for this layout.
                        viewModel.ScheduledTime = viewModel.ErrorMessage;

                        // Mirrors the caller's upgrade decision. The PARTNER check at the end can
                        // still hide it.
                        if (bShowUpgrade)
                        {
                            viewModel.UpgradeNowVisibility = true;
                        }
                        else
                        {
                            viewModel.UpgradeNowVisibility = false;
                        }

                        // Counts are shown only for these three messages. The comparison uses
                        // freshly localized strings, so the stored ErrorMessage must be exactly
                        // that text. A phrase replaced by CheckAndSetErrorMessage no longer
                        // matches.
                        if (viewModel.ErrorMessage == LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA") || viewModel.ErrorMessage == Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), strSelectedBackupSet)
                            || viewModel.ErrorMessage == LocalizationUtility.GetLocalizedMessage("MSG_BKP_FAILURE_REASONS_NOTIFICATION"))
                        {
                            viewModel.StatsVisible = true;

                            // A zero considered count blanks the text and hides the row rather
                            // than showing "0".
                            if (nTotCnt > 0)
                            {
                                viewModel.TotalFiles = Convert.ToString(nTotCnt);
                                viewModel.FilesConsideredForBackupVisibility = true;
                            }
                            else
                            {
                                viewModel.TotalFiles = string.Empty;
                                viewModel.FilesConsideredForBackupVisibility = false;
                            }

                            // The already-present count is shown even when it is zero.
                            viewModel.AlreadyPresentFiles = Convert.ToString(nTotSyncCnt);
                            viewModel.AlreadyPresentFilesVisibility = true;

                            // FilesFailed and ErrFilesVisibility change only when the count is
                            // above zero. Otherwise they keep their previous values.
                            if (nTotErrCnt > 0)
                            {
                                viewModel.FilesFailed = Convert.ToString(nTotErrCnt);
                                viewModel.ErrFilesVisibility = true;
                            }

                            // The backed-up count and its row are always set in this branch.
                            viewModel.BackedFiles = Convert.ToString(nTotBkdCnt);
                            viewModel.FilesBackedUpNowVisibility = true;
                        }
                        break;
                    case "desktopnotification":

                        // Only mobile-only accounts whose last set is local get here, because the
                        // others returned earlier. Forcing bShowUpgrade true makes the check near
                        // the end of this branch show the upgrade button.
                        if (bIsMobileOnlyAcc)
                        {
                            viewModel.SetQuotaDisplay = false;
                            bShowUpgrade = true;
                        }
                        else
                        {
                            string quotaActualUsedSpace = string.Empty;
                            // Uses this instance's UserProfile, which matches the target's only
                            // when the target is this instance or holds the same user.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + UserProfile.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref quotaActualUsedSpace);
                            // Convert.ToInt64 throws on non-integer text, and the outer catch then
                            // abandons the rest of the layout. SetQuotaDisplay is only turned on
                            // here, never off.
                            if (!string.IsNullOrEmpty(quotaActualUsedSpace) && Convert.ToDouble(Convert.ToInt64(quotaActualUsedSpace)) > 0)
                                viewModel.SetQuotaDisplay = true;
                        }

                        // ShowSyncNotify is read from the "Sync" section of the user's server INI.
                        string strSyncUpdateVisibility = string.Empty;
                        // ShowSyncNotify "0" hides the sync line that UpdateSyncStatus may have
                        // turned on.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + UserProfile.Trim() + "\\\\", IBWINSERVERINI, "Sync", "ShowSyncNotify", ref strSyncUpdateVisibility);
                        if (!string.IsNullOrEmpty(strSyncUpdateVisibility))
                        {
                            // Only the exact value "0" hides the line. Any other non-empty value
                            // leaves it as UpdateSyncStatus set it.
                            if (strSyncUpdateVisibility == "0")
                            {
                                if (viewModel.SyncStatusVisibility == true)
                                {
                                    viewModel.SyncStatusVisibility = false;
                                }
                            }
                        }

                        // Cleared first so the cutoff line and the next-run text below replace,
                        // rather than add to, earlier text.
                        viewModel.ScheduledTime = string.Empty;

                        // The grid and checkbox are shown, and the error text is cleared, because
                        // this layout is for a completed run.
                        viewModel.StatsVisible = true;
                        viewModel.DontShowNotificationVisibility = true;
                        viewModel.ErrorMessage = string.Empty;

                        // The same considered-count rule as the error layout: zero blanks the text
                        // and hides the row.
                        if (nTotCnt > 0)
                        {
                            viewModel.TotalFiles = Convert.ToString(nTotCnt);
                            viewModel.FilesConsideredForBackupVisibility = true;
                        }
                        else
                        {
                            viewModel.TotalFiles = string.Empty;
                            viewModel.FilesConsideredForBackupVisibility = false;
                        }

                        // The failed count is written even when it is zero. The visibility rules
                        // below decide whether its row shows.
                        viewModel.AlreadyPresentFiles = Convert.ToString(nTotSyncCnt);
                        viewModel.FilesFailed = Convert.ToString(nTotErrCnt);
                        viewModel.BackedFiles = Convert.ToString(nTotBkdCnt);

                        strCutOff = "";
                        // The abort reason is read from the shared drive INI, not from the user's
                        // folder.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ABORT_REASON_sch", ref strCutOff);


                        // ABORT_REASON_sch "1" puts a cutoff-time line in front of the next-run
                        // text.
                        if (!string.IsNullOrEmpty(strCutOff) && strCutOff == "1")
                        {
                            string strCutOffValue = string.Empty;
                            // Read from the folder of the target's LoggedInUser, which was set
                            // from the drive INI's UserName above.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + viewModel.LoggedInUser + "\\", IBWINSERVERINI, ELMERAIDRIVE, "CUTOFFTIME_ABORT", ref strCutOffValue);
                            try
                            {
                                // With pattern "g" as "M/d/yyyy h:mm tt", parts are date, time and
                                // designator, giving "h:mm  tt" with two spaces. A two-part result
                                // gives the time alone. An empty conversion makes amPm[1] throw,
                                // the raw stored value is kept, and only a trace is written.
                                string[] amPm = ConvertAndGetDateTime(strCutOffValue.ToString()).Split(' ');
                                strCutOffValue = amPm.Length > 2 ? string.Concat(amPm[1], "  ", amPm[2]) : amPm[1];
                            }
                            catch (Exception)
                            {
                                ObjUtil.WriteTrayTrace("Error while converting the time");
                            }
                            // The label, then the time, then a line break. Example: a "g" value
                            // ending in "9:30 PM" gives the label, "9:30  PM" and a new line, so
                            // the next-run text starts on its own line.
                            strPopUpTime = string.Concat(LocalizationUtility.GetLocalizedMessage("MSG_CUTOFFTIME_LOG"), strCutOffValue, Environment.NewLine);
                        }

                        // Without the cutoff case strPopUpTime stays empty and only the next-run
                        // text is shown.
                        viewModel.ScheduledTime = strPopUpTime + strNextTransferTime;

                        // For the advance local sets matched by CheckIsAdvanceLocalBackup, the
                        // already-present row is hidden whether or not errors occurred.
                        bIsLocalBackup = CheckIsAdvanceLocalBackup();

                        // Both branches set FilesBackedUpNowVisibility to true. They differ only
                        // in the failed row, and in whether a local advance set hides the
                        // already-present row.
                        if (nTotErrCnt > 0)
                        {
                            viewModel.StatsVisible = true;
                            viewModel.ErrFilesVisibility = true;
                            if (bIsLocalBackup)
                            {
                                viewModel.AlreadyPresentFilesVisibility = false;
                                viewModel.FilesBackedUpNowVisibility = true;
                            }
                            else
                            {
                                viewModel.AlreadyPresentFilesVisibility = true;
                                viewModel.FilesBackedUpNowVisibility = true;
                            }
                        }
                        else
                        {
                            // No failed files means the failed row is hidden.
                            viewModel.ErrFilesVisibility = false;
                            if (bIsLocalBackup)
                            {
                                viewModel.AlreadyPresentFilesVisibility = false;
                                viewModel.FilesBackedUpNowVisibility = true;
                            }
                            else
                            {
                                viewModel.AlreadyPresentFilesVisibility = true;
                                viewModel.FilesBackedUpNowVisibility = true;
                            }
                        }

                        // This is the final upgrade decision for the desktop layout. For
                        // mobile-only accounts with a local set it was forced to true above.
                        if (bShowUpgrade)
                        {
                            viewModel.UpgradeNowVisibility = true;

                            // The quota-upgrade layout hides all four count rows and uses the
                            // quota texts instead of the file statistics.
                            if (bShowUpgrade1)
                            {
                                viewModel.FilesConsideredForBackupVisibility = false;
                                viewModel.AlreadyPresentFilesVisibility = false;
                                viewModel.ErrFilesVisibility = false;
                                viewModel.FilesBackedUpNowVisibility = false;

                                // Both quota texts are fetched with GetLocalizedMessage. They
                                // replace the texts InitializeResources set earlier in this call.
                                viewModel.QuotaDetails = LocalizationUtility.GetLocalizedMessage("MSG_USED_ALLOWED_SPACE");
                                viewModel.MoreStorage = LocalizationUtility.GetLocalizedMessage("MSG_FUTHER_BACKUP_UPGRADE");
                            }
                        }
                        else
                        {
                            viewModel.UpgradeNowVisibility = false;
                        }

                        break;

                    case "status":

                        // The status layout keeps only the schedule line. Counts and the
                        // don't-show checkbox are hidden, and the quota percent resets to 0%.
                        viewModel.StatsVisible = false;
                        viewModel.DontShowNotificationVisibility = false;
                        viewModel.ScheduledTime = strNextTransferTime;
                        viewModel.ErrorMessage = string.Empty;
                        viewModel.QuotaPercent = "0%";

                        string strRetVal = string.Empty;
                        // Cleared first, so only a confirmed "C" or "E" below marks the account as
                        // cancelled.
                        viewModel.CancelledAccount = false;
                        // "C" (cancelled) or "E" (expired) replace the next-run text and remove
                        // the upgrade offer.
                        if (ObjUtil.CheckForCancelAccount(strUserName, "", ref strRetVal))
                        {
                            // When the check returns true with any other code, the next-run text
                            // and the upgrade flag stay as set above. Here that means
                            // UpgradeNowVisibility stays true from the defaults.
                            if (!string.IsNullOrEmpty(strRetVal) && (strRetVal == "C" || strRetVal == "E"))
                            {
                                bShowUpgrade = false;
                                viewModel.ScheduledTime = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_CANC");
                                viewModel.CancelledAccount = true;
                                viewModel.UpgradeNowVisibility = false;

                            }
                        }
                        else
                        {
                            // This is a substring test on English text from the scheduler,
                            // replaced here by the localized no-jobs message.
                            if (strNextTransferTime.Contains("No scheduled backup job") || strNextTransferTime.Contains("no scheduled jobs"))
                            {
                                // A next-run text without either phrase is left exactly as the
                                // caller passed it.
                                viewModel.ScheduledTime = LocalizationUtility.GetLocalizedMessage("MSG_NOT_SCH_ANY_JOBS");
                            }

                            // Applies the caller's upgrade decision only when the account was not
                            // found cancelled.
                            if (bShowUpgrade)
                            {
                                viewModel.UpgradeNowVisibility = true;
                            }
                            else
                            {
                                viewModel.UpgradeNowVisibility = false;
                            }
                        }
                        break;
                }
                // Runs last, so a PARTNER plan hides upgrade whatever the branches above decided.
                // It is skipped by the mobile-only early return.
                UpdateVisibilityForRalvabexAccount(viewModel);

            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetVisibiltyForGrids: " + e.Message);
            }

        }

        /// <summary>
        /// Reads PLAN for the drive INI's current user, not for the target view model's user.
        /// </summary>
        private void UpdateVisibilityForRalvabexAccount(DesktopNotifyViewModel viewModel)
        {
            try
            {

                string AccTypeByProduct = string.Empty;
                string strCurrUserName = string.Empty;

                // Both reads happen on every call. An empty UserName makes the PLAN path point at
                // the IBCOMMON folder itself.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strCurrUserName);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strCurrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref AccTypeByProduct);
                // PARTNER plans never show the upgrade offer.
                if (AccTypeByProduct.Trim().ToLowerInvariant() == "PARTNER".ToLowerInvariant())
                {
                    // Only this hide is applied. A non-PARTNER plan leaves UpgradeNowVisibility as
                    // the layout left it.
                    viewModel.UpgradeNowVisibility = false;
                }

            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpdateVisibilityForRalvabexAccount: " + e.Message);
            }
        }

        private bool CheckIsAdvanceLocalBackup()
        {
            // True only for a disk image, system image, SQL Server or VMware set whose matching
            // setting is exactly "0". The image sets need the exact name, while SQL and VMware
            // match by substring.
            bool bIsLocalBackup = false;
            try
            {
                string strTempLastSchBkpset = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strTempLastSchBkpset);
                // The name is compared exactly after trimming, and the comparison is
                // case-sensitive.
                if (strTempLastSchBkpset.Trim() == "IDDiskImageBkset[Local]")
                {
                    strTempLastSchBkpset = "";
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageLocalEnc", ref strTempLastSchBkpset);
                    if (strTempLastSchBkpset.Trim() == "0")
                    {
                        bIsLocalBackup = true;
                    }
                }
                else if (strTempLastSchBkpset.Trim() == "IDSystemImageBkset[Local]")
                {
                    strTempLastSchBkpset = "";
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageHDDLocalEnc", ref strTempLastSchBkpset);
                    if (strTempLastSchBkpset.Trim() == "0")
                    {
                        bIsLocalBackup = true;
                    }
                }
                else if (strTempLastSchBkpset.Trim().Contains("IDSQLServerBkset"))
                {
                    strTempLastSchBkpset = "";
                    // Each advance set type reads its own setting key from the shared drive INI.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLServerLocalEnc", ref strTempLastSchBkpset);
                    if (strTempLastSchBkpset.Trim() == "0")
                    {
                        bIsLocalBackup = true;
                    }
                }
                else if (strTempLastSchBkpset.Trim().Contains("IDVMwareBkset"))
                {
                    strTempLastSchBkpset = "";
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMwareLocalEnc", ref strTempLastSchBkpset);
                    if (strTempLastSchBkpset.Trim() == "0")
                    {
                        bIsLocalBackup = true;
                    }

                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckIsAdvanceLocalBackup: " + e.Message);
            }

            return bIsLocalBackup;
        }

        /// <summary>
        /// Takes the target as a parameter, so any view model can be relabelled, not just this
        /// instance.
        /// </summary>
        public void ChangeDisplayTextToRestore(DesktopNotifyViewModel vm)
        {
            try
            {
                string strJobType = string.Empty;
                // Reads through a new Util built from AppPath and ExePath instead of ObjUtil.
                Util objUtil = new Util(AppPath, ExePath);
                // SCH_JOBTYPE is read from the shared drive INI, so one value applies to every
                // user on the drive.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SCH_JOBTYPE", ref strJobType);
              
                // SCH_JOBTYPE "2" switches every label to restore wording. Any other value,
                // including empty, keeps backup wording.
                if (strJobType.Equals("2"))
                {
                    // Restore wording for every label and the title. The already-present label
                    // uses its location variant.
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_CONS_RESTORE");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_FAIL_RESTORE");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizedMessage("MSG_FILES_NOW_RESTORE");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_LOC");
                    vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_RESTORE_STATUS");
                }
                else
                {
                    // Backup wording for every label. The title may still change below for local
                    // or express sets.
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_CONS_BACKUP");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_FAIL_BACKUP");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizedMessage("MSG_FILES_NOW_BACKUP");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_ACC");
                    vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_STATUS");

                    string LATEST_SEL_BKPSET = string.Empty;
                    // The last scheduled set decides between local, express and plain backup
                    // titles.
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref LATEST_SEL_BKPSET);

                    if (!string.IsNullOrEmpty(LATEST_SEL_BKPSET))
                    {
                        string user = string.Empty;
                        // Without a CURRBACC user no set-type lookup is made, so the plain backup
                        // labels stay.
                        objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CURRBACC", ref user);
                        if (!string.IsNullOrEmpty(user))
                        {
                            // Non-Express local-type sets, or any name ending in "[local]", get
                            // device wording. Express sets of local type get the express title. An
                            // empty CURRBACC keeps the plain backup labels.
                            if ((!LATEST_SEL_BKPSET.Contains("Express") && objUtil.GetBackupsetType(LATEST_SEL_BKPSET, user)== BackupSetType.LocalUserProfile) || LATEST_SEL_BKPSET.ToLowerInvariant().EndsWith("[local]"))
                            {
                                vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_DEVC");
                                vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_LOCAL_BKP_STATUS");
                            }
                            else if (objUtil.GetBackupsetType(LATEST_SEL_BKPSET,user)== BackupSetType.LocalUserProfile && LATEST_SEL_BKPSET.Contains("Express"))
                            {
                                // Reached only by local-type names that contain "Express" but do
                                // not end in "[local]". Example: "Set Express[Local]" ends in
                                // "[local]" and takes the branch above instead.
                                vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_DEVC");
                                vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_EXPRESS_BKP_STATUS");
                            }
                        }
     
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ChangeDisplayTextToRestore: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether quota exceeded message should be shown in desktop notification
        /// </summary>
        /// <param name="strUsrName">User name whose error has to be displayed</param>
        /// <param name="bQuotaExceeded">Whether quota is exceeded</param>
        /// <returns>True if quota exceeded message should be shown</returns>
        public bool GetQuotaExceedMessageStatus(string strUsrName, bool bQuotaExceeded)
        {
            // Returns true for BUSINESS, for Personal or Paid not exceeded, for Paid exceeded, and
            // for Unpaid. Personal exceeded and any other plan give false. Any exception gives
            // false.
            string strPlan = "";
            bool bShowExceedStatus = false;

            try
            {
                // A null name throws at Trim, and the catch then returns false.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUsrName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref strPlan);

                if (strPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant())
                {
                    bShowExceedStatus = true;
                }
                else if ((strPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant()) && !bQuotaExceeded)
                {
                    bShowExceedStatus = true;
                }
                else if (strPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    // Only Paid with the quota exceeded reaches here, because Paid under quota
                    // matched the branch above.
                    if (bQuotaExceeded)
                    {
                        bShowExceedStatus = true;
                    }
                }

                // Tested outside the chain above. The plans cannot overlap, so this gives the same
                // result as an else branch.
                if (strPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    bShowExceedStatus = true;
                }
                return bShowExceedStatus;
            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.GetQuotaExceedMessageStatus: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Applies to this instance's grid. SetVisibilityForGrids may later set StatsVisible again
        /// on its own target.
        /// </summary>
        private void Instance_BackupStatusVisible(bool value)
        {
            StatsVisible = value;
        }

        /// <summary>
        /// Reads the current drive INI user's SUBACC flag from that user's server INI folder.
        /// </summary>
        private void IsSubAccount()
        {
            try
            {
                string isSubAccount = string.Empty;
                string strCurrUserName = string.Empty;

                // The key name here is "Username", while the other reads in this class use
                // "UserName".
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "Username", ref strCurrUserName);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strCurrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref isSubAccount);

                // Only a "true" value sets the flags. A non-sub account never clears flags set
                // earlier.
                if (isSubAccount.Trim().ToLowerInvariant() == "true")
                {
                    // The flags go to the shared desktop view model, not to this instance.
                    TrayViewModelService.Instance.desktopViewModel.IsSubAcc = true;
                    TrayViewModelService.Instance.desktopViewModel.DontShowNotificationVisibility = true;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsSubAccount: " + ex.Message);
            }
        }

        /// <summary>
        /// Set to true on the shared desktop view model by IsSubAccount.
        /// </summary>
        public bool IsSubAcc
        {
            get { return isSubAcc; }
            set
            {
                isSubAcc = value;
                RaisePropertyChanged(nameof(IsSubAcc));
            }
        }

        /// <summary>
        /// Controls whether the don't-show checkbox appears. Each layout sets it on its target.
        /// </summary>
        public bool DontShowNotificationVisibility
        {
            get { return dontShowNotificationVisibility; }
            set
            {
                dontShowNotificationVisibility = value;
                RaisePropertyChanged(nameof(DontShowNotificationVisibility));
            }
        }
        /// <summary>
        /// Turns the quota display on or off for the desktop layout.
        /// </summary>
        public bool SetQuotaDisplay
        {
            get { return setQuotaDisplay; }
            set
            {
                setQuotaDisplay = value;
                RaisePropertyChanged(nameof(SetQuotaDisplay));
            }
        }

        private void Instance_UpdateSyncUpdateStatusEvent(string message)
        {
            try
            {
                // Status keys are localized when possible. Unknown keys, or plain text, are shown
                // unchanged.
                string updatedMessage = LocalizationUtility.GetLocalizationString(message);
                // Example: a known key shows its translation, while a plain sentence with no entry
                // is shown as it arrived.
                string finalMessage = string.IsNullOrEmpty(updatedMessage) ? message : updatedMessage;
                SyncUpdateStatus = finalMessage;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.Instance_UpdateSyncUpdateStatusEvent: " + ex.Message);
            }
        }
        /// <summary>
        /// Raises a notification only when the percentage text actually changes.
        /// </summary>
        public string QuotaPercent
        {
            get { return quotaPercent; }
            set
            {
                if (quotaPercent != value)
                {
                    quotaPercent = value;
                    RaisePropertyChanged(nameof(QuotaPercent));
                }
            }
        }
        /// <summary>
        /// Visibility of the sync status line. UpdateSyncStatus sets it first, and the desktop
        /// layout may then hide it.
        /// </summary>
        public bool SyncStatusVisibility
        {
            get
            {
                return syncStatusVisibility;
            }
            set
            {
                syncStatusVisibility = value;
                RaisePropertyChanged(nameof(SyncStatusVisibility));
            }
        }

        /// <summary>
        /// Raises a notification only on a real change. Many branches assign it several times in
        /// one pass.
        /// </summary>
        public bool UpgradeNowVisibility
        {
            get
            {
                return upgradeNowVisibility;
            }
            set
            {
                if (upgradeNowVisibility != value)
                {
                    upgradeNowVisibility = value;
                    RaisePropertyChanged("UpgradeNowVisibility");
                }
            }
        }

        /// <summary>
        /// Returns the current call stack as text, including source file details where they are
        /// available.
        /// </summary>
        private static string GetCallStack()
        {
            var st = new StackTrace(true);
            return st.ToString();

        }
        /// <summary>
        /// Visibility is set on vm, but the status text always goes to the shared desktop view
        /// model.
        /// </summary>
        public void UpdateSyncStatus(DesktopNotifyViewModel vm)
        {
            try
            {
                string strSyncEnabled = string.Empty;
                string strCurrUserName = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strCurrUserName);
                // SyncEnabled is read from the "Sync" section of the current user's server INI.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strCurrUserName + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref strSyncEnabled);

                // The sync line is eligible while a move is in progress or when SyncEnabled is set
                // to anything but "0". It becomes visible only when there is status text to show.
                if (TrayViewModelService.Instance.moveInProgress || (!string.IsNullOrEmpty(strSyncEnabled) && !string.Equals(strSyncEnabled, "0")))
                {
                    if (!string.IsNullOrEmpty(TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify))
                    {
                        // Example: SyncEnabled "1" with a pending status shows the line.
                        // SyncEnabled "0" with no move in progress hides it.
                        vm.SyncStatusVisibility = true;
                        string updatedMessage = LocalizationUtility.GetLocalizationString(TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify);
                        // A key with no localization is shown as-is.
                        string finalMessage = string.IsNullOrEmpty(updatedMessage) ? TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify : updatedMessage;
                        // If the shared desktop view model is null this throws, and the catch
                        // writes a trace without the exception text.
                        TrayViewModelService.Instance.desktopViewModel.SyncUpdateStatus = finalMessage;
                    }
                }
                else if (TrayViewModelService.Instance.desktopViewModel != null)
                {
                    // Hidden only when the shared desktop view model exists.
                    vm.SyncStatusVisibility = false;
                }
            }
            catch (Exception)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpdateSyncStatus ");
            }
        }
        /// <summary>
        /// Opens the session file named in the drive INI so the user can read the details.
        /// </summary>
        private void MorecmndExecute(object obj)
        {
            string strSessionFile = "";

            try
            {
                // SessionFile is read from the shared drive INI on each click.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SessionFile", ref strSessionFile);
                // Only a non-blank session file path is opened, and it opens in Notepad.
                if (strSessionFile.Trim() != "")
                {
                    // A failure to start Notepad is caught below and only traced.
                    System.Diagnostics.Process.Start("notepad.exe", strSessionFile.Trim());
                }
            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.MorecmndExecute: " + e.Message);
            }
        }

        /// <summary>
        /// new Thread makes a foreground thread, so the process stays alive until UpgradeAccount
        /// returns, which takes at least its one-second hold.
        /// </summary>
        private void UpgardeSpaceCommand(object obj)
        {
            //delegating to a separate thread so as not to block or wait for file i/o
            new Thread(UpgradeAccount).Start();
        }

        /// <summary>
        /// Enables User to upgrade
        /// </summary>
        private void UpgradeAccount()
        {
            //this is done to prevent several upgrade window opening again and again
            if (Monitor.TryEnter(lockUpgradeButton))
            {
                // Monitor.TryEnter drops clicks while an upgrade request is in progress. The lock
                // is held for one more second after the request, so repeated clicks within that
                // second are ignored.
                string username = string.Empty;

                try
                {
                    // The test uses this instance's UserProfile, but the name is taken from the
                    // shared desktop view model.
                    if (!string.IsNullOrEmpty(UserProfile))
                    {
                        // Throws if the shared desktop view model is null. The catch below still
                        // lets the Sleep and Monitor.Exit run.
                        username = TrayViewModelService.Instance.desktopViewModel.UserProfile;
                    }
                    else
                    {
                        // With no cached profile, the name is read fresh from the drive INI.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref username);
                    }

                    // Exceptions here are caught, so the Sleep and Monitor.Exit below always run
                    // on this same thread, which is required to release the lock.
                    TrayViewModelService.Instance.RaiseCallBriveDorWebLinks("upgrade", username);
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpgradeAccount: " + ex.Message);
                }
                // The one-second pause keeps the lock held, so a quick second click is dropped by
                // TryEnter.
                Thread.Sleep(1000);
                // Exits on the same thread that entered, as Monitor requires.
                Monitor.Exit(lockUpgradeButton);
            }
        }

        private async void UpdateQuotaCommand(object obj)
        {
        }

        private void ClosePopUpCommand(object obj)
        {
            // CloseAppEvent is invoked directly, so it must have a subscriber before the command
            // runs.
            CloseAppEvent();
        }

        /// <summary>
        /// Checks for Error and sets it to error message variable in lower part
        /// of part of desktop notification popup
        /// </summary>
        /// <param name="strErrString">Error string</param>
        public void SetErrorMessage(DesktopNotifyViewModel viewModel, string strErrString)
        {
            try
            {
                ObjUtil.Write_TrayTrace("SetErrorMessage()");
                bool bIsLocal = false;
                string strSelectedBackupSet = string.Empty;
                string strOptionType = string.Empty;
                // The current job name file supplies the operation type. Empty means "Backup".
                ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref strOptionType);
                // The last scheduled set decides, together with the user's type lookup, whether
                // the failure concerns a local set.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strSelectedBackupSet);
                if (string.IsNullOrEmpty(strOptionType))
                {
                    strOptionType = "Backup";
                }
                // Uses this instance's UserProfile, which may differ from viewModel's user.
                if (ObjUtil.GetBackupsetType(strSelectedBackupSet, UserProfile.Trim())== BackupSetType.LocalUserProfile || strSelectedBackupSet.ToLowerInvariant().EndsWith("[local]"))
                {
                    bIsLocal = true;
                }
                // After the alert text is set, counts are hidden and the sub-account state is
                // refreshed on the shared desktop view model.
                SetErrorMessageIfOperationFailed(viewModel, strErrString, bIsLocal, strOptionType);
                // The count grid is hidden on the given view model once the alert text is decided.
                viewModel.StatsVisible = false;
                // Refreshes the sub-account flags on the shared desktop view model, not on
                // viewModel.
                IsSubAccount();               
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetErrorMessage: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the message and rebuilds it through GetTimeDiffNotification.
        /// </summary>
        private void SetErrorMessageIfOperationFailed(DesktopNotifyViewModel viewModel, string strErrString, bool bIsLocalBackup, string OpType)
        {
            try
            {
                ObjUtil.Write_TrayTrace("SetErrorMessageIfOperationFailed()");
                string strTempCutOffValue = string.Empty;
                string strPopUpTime = string.Empty;
                string strNextTransferTime = string.Empty;
                string strCutOffTime = string.Empty;

                // Cleared first because GetTimeDiffNotification assigns ErrorMessage only when it
                // builds a message.
                if(!string.IsNullOrEmpty(viewModel.ErrorMessage))
                {
                    // Cleared only when something is there, so an already empty message triggers
                    // no change notification.
                    viewModel.ErrorMessage = string.Empty;
                }
                // strErrString is passed on as the user name. Empty makes GetTimeDiffNotification
                // use the current user.
                GetTimeDiffNotification(strErrString, viewModel);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetErrorMessageIfOperationFailed: " + ex.Message);
            }
        }

        /// <summary>
        /// When true, ShowBackupNotificationScreen1 drops a CancelledAccount flag carried over from
        /// the previous account.
        /// </summary>
        public bool IsLoginChanged { get; set; }

        /// <summary>
        /// Sets ErrorMessage for a missing backup drive based on the set name. Exact names are
        /// tested before substring tests, so reordering changes which key is read. Most branches
        /// try the per-user setting first and fall back to the drive-wide one when it is empty. The
        /// letter is formatted as "{0}:\", so "E" gives "E:\" and an empty value gives ":\".
        /// </summary>
        private void CheckDriveConnectionStatusForSchBackup(DesktopNotifyViewModel viewModel, string SelectedBackupSet, string strUserName)
        {
            try
            {
                // Used only by the final fallback branch. Sets named LocalBackupSet_… read the
                // local portable drive key.
                string curridInfo = "PortableDrive";
                // A case-sensitive prefix test that only affects the key used in the final
                // fallback branch.
                if (SelectedBackupSet.StartsWith("LocalBackupSet_"))
                {
                    curridInfo = "LocalPortableDrive";
                }
                // Machine set names are compared ignoring case and surrounding spaces, against the
                // constant plus a "[Local]" suffix.
                if (string.Equals(SelectedBackupSet.Trim(), (Constants.SYSTEM_BKPSET + "[Local]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;

                    // The machine local path comes from the user's own server INI first.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBLOCALBACKUPPATH", ref strUserDriveName);
                    // The message is built at once, and rebuilt below only if the per-user value
                    // was empty.
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        // The fallback reads the drive-wide LocalPortableDrive key.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), (Constants.SYSTEM_BKPSET + "[Express]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // The express machine path comes from the user's server INI first, with
                    // PortableDrive as the fallback.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBEXPRESSBACKUPPATH", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        // The drive-wide express fallback uses PortableDrive, not the local key.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), ("IDDiskImageBkset" + "[Local]").Trim(), StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(SelectedBackupSet.Trim(), ("IDSystemImageBkset" + "[Local]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // Disk and system image local sets read the drive-wide DISKIMGLOCALBACKUPPATH
                    // instead of a per-user key.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGLOCALBACKUPPATH", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), ("IDDiskImageBkset" + "[Express]").Trim(), StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(SelectedBackupSet.Trim(), ("IDSystemImageBkset" + "[Express]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // The express image path is also drive-wide, with PortableDrive as the
                    // fallback.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGEXPRESSBACKUPPATH", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }

                else if ((SelectedBackupSet.IndexOf("IDORACLEBkset", StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Express]", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // Oracle and SharePoint read from the Util.GetLocalPath() root instead of
                    // AppPath.
                    ObjUtil.ReadUserProfile(
                                    Util.GetLocalPath(),
                                    string.Format(@"\{0}\{1}", IBCOMMON, IBWINIDRIVEINI),
                                    ELMERAIDRIVE,
                                    "ORACLE_EXPRESSDRIVE",
                                    ref strUserDriveName);
                    // Example: ORACLE_EXPRESSDRIVE "G" makes the message's drive part "G:\".
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        // An empty Oracle value falls back to PortableDrive under AppPath.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDORACLEBkset", StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Local]", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // Local Oracle sets read ORACLE_LOCALDRIVE, with LocalPortableDrive as the
                    // fallback.
                    ObjUtil.ReadUserProfile(
                                     Util.GetLocalPath(),
                                     string.Format(@"\{0}\{1}", IBCOMMON, IBWINIDRIVEINI),
                                     ELMERAIDRIVE,
                                     "ORACLE_LOCALDRIVE",
                                     ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        // The drive-wide LocalPortableDrive value replaces the empty Oracle entry.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), (Constants.SHP_BKPSET + "[Local]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // SharePoint local sets read SHAREPOINT_LOCALDRIVE under the Util.GetLocalPath
                    // root.
                    ObjUtil.ReadUserProfile(
                                        Util.GetLocalPath(),
                                        string.Format(@"\{0}\{1}", IBCOMMON, IBWINIDRIVEINI),
                                        ELMERAIDRIVE,
                                        "SHAREPOINT_LOCALDRIVE",
                                        ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), (Constants.SHP_BKPSET + "[Express]").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // SharePoint express sets read SHAREPOINT_EXPRESSDRIVE, with PortableDrive as
                    // the fallback.
                    ObjUtil.ReadUserProfile(
                                        Util.GetLocalPath(),
                                        string.Format(@"\{0}\{1}", IBCOMMON, IBWINIDRIVEINI),
                                        ELMERAIDRIVE,
                                        "SHAREPOINT_EXPRESSDRIVE",
                                        ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf((Constants.EXCH_BKPSET ?? "").Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // The Exchange match is a case-insensitive substring test. If EXCH_BKPSET were
                    // null or empty, IndexOf of "" would return 0 and every set reaching this
                    // branch would match.
                    string strUserDriveName = string.Empty;
                    // Exchange sets choose express or local by the name's suffix,
                    // case-insensitively, with no fallback key.
                    if (SelectedBackupSet.Trim().EndsWith("[express]", StringComparison.OrdinalIgnoreCase))
                    {
                        // The express drive is read from the shared drive INI only. An empty value
                        // gives ":\".
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "APIEXCHANGE_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                    else
                    {
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "APIEXCHANGE_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf((Constants.EXCH_BRICK_BKPSET ?? "").Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // The brick Exchange sets follow the same suffix rule with their own keys.
                    string strUserDriveName = string.Empty;
                    if (SelectedBackupSet.Trim().EndsWith("[express]", StringComparison.OrdinalIgnoreCase))
                    {
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EXCHBRICK_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                    else
                    {
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EXCHBRICK_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), "IDHyperVBkset[Local]".Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // Hyper-V tries the user's server INI first and then the drive INI, using the
                    // same key in both.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "HYPERV_LOCALDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        // The fallback reads HYPERV_LOCALDRIVE from the shared drive INI.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "HYPERV_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if (string.Equals(SelectedBackupSet.Trim(), "IDHyperVBkset[Express]".Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    string strUserDriveName = string.Empty;
                    // The express Hyper-V drive is read the same way, per-user first.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "HYPERV_EXPRESSDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "HYPERV_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDVMwareBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Express]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // Example: "IDVMwareBkset[Express]" contains both parts and reads
                    // VMWARE_EXPRESSDRIVE. A VMware name with neither suffix falls through to the
                    // final branch.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "VMWARE_EXPRESSDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMWARE_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDVMwareBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Local]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // Local VMware sets read VMWARE_LOCALDRIVE, per-user first and then
                    // drive-wide.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "VMWARE_LOCALDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMWARE_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDSQLServerBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Express]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // SQL express sets read SQL_EXPRESSDRIVE, per-user first and then drive-wide.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SQL_EXPRESSDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQL_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDSQLServerBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Local]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // SQL local sets read SQL_LOCALDRIVE the same way.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SQL_LOCALDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQL_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDSystemStateBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Express]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // The system-state match ignores case, so both "IDSystemStateBkset" and
                    // "IDSystemstateBkset" names qualify.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SYSTEMSTATE_EXPRESSDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYSTEMSTATE_EXPRESSDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else if ((SelectedBackupSet.Trim().IndexOf("IDSystemStateBkset".Trim(), StringComparison.OrdinalIgnoreCase) >= 0) && SelectedBackupSet.Trim().IndexOf("[Local]".Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string strUserDriveName = string.Empty;
                    // Local system-state sets read SYSTEMSTATE_LOCALDRIVE, per-user first and then
                    // drive-wide.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SYSTEMSTATE_LOCALDRIVE", ref strUserDriveName);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    if (string.IsNullOrEmpty(strUserDriveName))
                    {
                        strUserDriveName = string.Empty;
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYSTEMSTATE_LOCALDRIVE", ref strUserDriveName);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));
                    }
                }
                else
                {
                    string strUserDriveName = string.Empty;
                    // The key is PortableDrive, or LocalPortableDrive for names starting with
                    // "LocalBackupSet_".
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, curridInfo, ref strUserDriveName);
                    // The fallback labels the set local if "local" appears anywhere in its name,
                    // case-insensitive, and express otherwise.
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), SelectedBackupSet.IndexOf("local", StringComparison.OrdinalIgnoreCase) >= 0 ?
                                              LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL") : LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                }
            }
            catch (Exception ex)
            {
                // The trace omits the set name, and ErrorMessage keeps whatever was assigned
                // before the failure.
                ObjUtil.Write_TrayTrace(" CheckDriveConnectionStatusForSchBackup "+ " " + ex.Message);
            }
        }
        /// <summary>
        /// Sets Error message based on seven day alert
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public string CheckAndSetErrorMessage(string errorMessage)
        {
            // Returns an empty string unless the text contains the exact, case-sensitive
            // error-report phrase. In that case the phrase becomes a single space and the report
            // link is shown. Text containing both "account" and "cancelled" marks the shared
            // desktop view model as cancelled.
            try
            {
                ObjUtil.Write_TrayTrace("CheckAndSetErrorMessage()");
                // The exact phrase searched for. The test is case-sensitive, so "Send the error
                // report" does not match.
                string send_error_report = "send the error report";
                string errorMessagefound = string.Empty;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // Contains here is ordinal and case-sensitive.
                    if (errorMessage.Contains(send_error_report))
                    {
                        ReplaceTextWithHyperLink(errorMessage, send_error_report, ref errorMessagefound);
                    }    
                    
                    // Example: "Your account has been cancelled" contains both words and marks the
                    // account cancelled. "Account Cancelled" matches neither word because of the
                    // capitals.
                    if (errorMessage.Contains("account") && errorMessage.Contains("cancelled"))
                    {
                        // If the shared desktop view model is null this throws. The catch then
                        // returns "", which also discards a replacement already made above.
                        TrayViewModelService.Instance.desktopViewModel.CancelledAccount = true;
                    }
                   
                }
                // Callers replace ErrorMessage only when this is non-empty, so the message without
                // the phrase is kept as it was.
                return errorMessagefound;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in CheckAndSetErrorMessage " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Controls the error-report hyperlink. It raises a notification on every set, even when
        /// the value is unchanged.
        /// </summary>
        public bool LinkVisibility
        {
            get
            {
                return linkvis;
            }
            set
            {
                if (linkvis != value)
                {
                    linkvis = value;
                }
                RaisePropertyChanged(nameof(LinkVisibility));
            }
        }

        private void ReplaceTextWithHyperLink(string errorMessage, string hyperlinkText, ref string finalErrorMessage)
        {
            try
            {
                ObjUtil.Write_TrayTrace("ReplaceTextWithHyperLink()");
               
                // Only ever set to true in this class, so once shown the link stays visible for
                // this instance.
                LinkVisibility = true;
                // The phrase is replaced by a single space. The link stands in for it in the view.
                finalErrorMessage = errorMessage.Replace(hyperlinkText, " ");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in ReplaceTextWithHyperLink " + ex.Message);
            }
        }

        /// <summary>
        /// Lazily built command that opens or focuses the error-report window.
        /// </summary>
        public RelayCommand OpenSendErrorReport
        {
            get
            {
                if (openSendErrorReport == null)
                {
                    openSendErrorReport = new RelayCommand(new Action<object>(OpenSendErrorReportCommand));
                }
                return openSendErrorReport;
            }
            set
            {
                openSendErrorReport = value;
            }
        }

        /// <summary>
        /// Opens a single error-report window, reusing one that is already open.
        /// </summary>
        private void OpenSendErrorReportCommand(object obj)
        {
            // The window is created on the UI thread because this command may be invoked from
            // elsewhere.
            Application.Current.Dispatcher.Invoke(() => {
                // The existing window is found by its exact title. Zero means none is open, and
                // only then is a new one created.
                int hWnd = FindWindow(null, "SendErrorReport");
                // FindWindow with a null class matches any top-level window with that exact title,
                // in any process.
                if (hWnd == 0)
                {
                    // Shown modeless and centred on the screen, so the command returns as soon as
                    // the window appears.
                    SendErrorReport sendErrorReport = new SendErrorReport
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    sendErrorReport.Show();
                }
                else
                {
                    // Windows may refuse to bring the window forward, and the result of this call
                    // is not checked.
                    SetForegroundWindow(hWnd);
                }
            });
        }


        /// <summary>
        /// The window handle is returned as an int, and zero means no window was found.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Marshalled as a Win32 BOOL, with the last error recorded for the caller.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetForegroundWindow(int hWnd);


        /// <summary>
        /// Calculates 'NEXTSCHEDULED TIME'/sch status
        /// depending on scheduler data
        /// </summary>
        /// <param name="strErrUserName">User for whom 'NEXT SCHEDULED TIME' has to be calculated</param>
        private void GetTimeDiffNotification(string strErrUserName, DesktopNotifyViewModel viewModel)
        {
            // Decides whether the missed-backup alert is due and builds its text. Timestamps are
            // yyyyMMddHHmmss strings. An 8-character yyyyMMdd value is padded with "000000" so it
            // parses as midnight. Any parse failure lands in the catch and leaves ErrorMessage as
            // the caller set it.
            try
            {
                // These receive SetNotificationVariableCounts' out values, because an out call
                // needs variables of its own.
                long nTotCnt = 0;
                long nTotSyncCnt = 0;
                long nTotErrCnt = 0;
                long nTotBkdCnt = 0;
                string strNextTransferTime = string.Empty;

                // Also filled by SetNotificationVariableCounts.
                bool bShownotification = true;

                // The alert interval in days, converted to hours further down.
                int iNoOfDays = 0;

                string strLastBackupTime = string.Empty;

                string strCurrentDateTime = string.Empty;

                DateTime lastDateTime;
                DateTime currentDateTime;
                DateTime DateValueAlert;

                TimeSpan diff;
                TimeSpan diff15days;
                TimeSpan diff7days;


                string StrDontshow = string.Empty;
                string strPreviousDate = string.Empty;
                string strErrorFailed = string.Empty;
                string strLastBackupSetName = string.Empty;
                string strCurrUserName = string.Empty;
                string strLMErr = string.Empty;
                string bkpSetType = string.Empty;

                // Traces the name as passed, before the empty-name fallback replaces it.
                ObjUtil.Write_TrayTrace("strErrUserName1 = " + strErrUserName);
                // The current user is always read. It is used for the fallback and for every write
                // and message lookup after the alert is due.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strCurrUserName);

                // An empty name falls back to the current user from the drive INI, so every
                // per-user read below targets that user's folder.
                if(string.IsNullOrEmpty(strErrUserName))
                {
                    strErrUserName = strCurrUserName;

                }

                ObjUtil.Write_TrayTrace("strErrUserName2 = " + strErrUserName);

                // The interval is clamped to 1..30 days, and an exception gives 7. See
                // ReadNoofDaysforNotification.
                iNoOfDays = ReadNoofDaysforNotification(strErrUserName);
                // Decides whether the forced alert needs two days or seven.
                bool bIsSchEmpty = CheckforEmptySchJob(strErrUserName);

                // Notify_Err equal to "1" is one of the two triggers for the alert block further
                // down.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Notify_Err", ref StrDontshow);
                ObjUtil.Write_TrayTrace("Notify_Err = " + StrDontshow);

                /****** Error Retrival just after backup *******/
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Popup_Time", ref strPreviousDate);

                /******* Retrieve Last Successful Backup date ********/
                if (string.IsNullOrEmpty(strLastBackupTime))
                {
                    // LastSuccBkp_Noti is the fallback start point when no Popup_Time has been
                    // recorded yet.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "LastSuccBkp_Noti", ref strLastBackupTime);
                }

                /******** Formatting Date format for last Successful backup and last transferred date *******/
                if (strLastBackupTime.Length == 8)
                {
                    // Example: "yyyyMMdd" becomes "yyyyMMdd000000", which is the same date at
                    // 00:00:00.
                    strLastBackupTime = strLastBackupTime + "000000";
                }

                // Popup_Time takes precedence. Without it, the last successful backup time is used
                // as the reference point.
                if (string.IsNullOrEmpty(strPreviousDate))
                {
                    // Example: with no Popup_Time but a last success of "yyyyMMddHHmmss", that
                    // success time becomes the reference point.
                    strPreviousDate = strLastBackupTime;
                }
                else if (strPreviousDate.Length == 8)
                {
                    // Only exact eight-character values are padded. Any other short value throws
                    // at Substring below.
                    strPreviousDate = strPreviousDate + "000000";
                }

                /********** Calculation for last successful backup date ************/
                if (!string.IsNullOrEmpty(strPreviousDate))
                {
                    // Fixed positions: 0-3 year, 4-5 month, 6-7 day, 8-9 hour, 10-11 minute, 12-13
                    // second. A value shorter than 14 characters makes Substring throw, and the
                    // outer catch then skips the alert entirely.
                    currentDateTime = new DateTime(int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(0, 4))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(4, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(6, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(8, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(10, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(12, 2))));
                    // Elapsed time since the reference point, compared in whole days below.
                    diff7days = DateTime.Now.Subtract(currentDateTime);
                    // bIsSchEmpty comes from CheckforEmptySchJob, which also returns true when the
                    // schedule file is missing.
                    if (bIsSchEmpty)// if there is no scheduled job, then the notifcation should shows 2 days list + Drity maintainance happens after 24hrs. NOT DONE for EVS
                    {
                        // The (int) cast truncates, so 1.9 days counts as 1. The threshold is
                        // reached only after two full days.
                        if ((int)diff7days.TotalDays >= 2)
                        {
                            // bNoSchBackup is only ever set to true in this class. Once reached,
                            // it stays set for the rest of this instance's life.
                            bNoSchBackup = true;
                        }
                    }
                    else if ((int)diff7days.TotalDays >= 7)
                    {
                        // With a schedule present, the forced alert needs seven full days since
                        // the reference time instead of two.
                        bNoSchBackup = true;
                    }
                }
                // Traced even when no reference date exists, so the trace confirms the block ran.
                ObjUtil.Write_TrayTrace("sTmpPopDate block ended");

                /************ Before maintainance happens i.e completed 24hrs ******/
                if (!string.IsNullOrEmpty(StrDontshow) && Util.StripNull(StrDontshow, false).Trim() == "1" || bNoSchBackup)
                {
                    // This block is entered when Notify_Err is "1" or bNoSchBackup is set. Because
                    // && binds tighter than ||, bNoSchBackup alone is enough.
                    string sIniString = string.Empty;
                    // SchAlert is read from the per-user server INI on each due check.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SchAlert", ref sIniString);
                    // SchAlert "0" switches alerts off. Both stored flags and the on-screen
                    // message are cleared, and nothing else runs.
                    if (sIniString == "0")
                    {
                        // Notifymsg is cleared along with Notify_Err. Both are written for the
                        // error user, who may differ from the current user.
                        ObjUtil.WriteUserServerProfile("Notify_Err", "0", strErrUserName);
                        ObjUtil.WriteUserServerProfile("Notifymsg", "", strErrUserName);
                        viewModel.ErrorMessage = string.Empty;
                        return;
                    }
                    // The DateFailed value is held in strLastBackupSetName. Popup_Time is read
                    // again because the earlier copy may have been replaced by the last-success
                    // fallback.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DateFailed", ref strLastBackupSetName);
                    // This second read uses the raw Popup_Time, before any fallback replaces it.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Popup_Time", ref strPreviousDate);


                    /********* if strLastBackupSetname is empty put strLastBackupTime  replaces ***********/
                    if (string.IsNullOrEmpty(strLastBackupSetName) && bNoSchBackup)
                    {
                        // With no recorded failure date, the forced no-schedule alert measures
                        // from the last successful backup instead.
                        strLastBackupSetName = strLastBackupTime;
                    }
                    // With no Popup_Time, the failure time also becomes the popup reference, so
                    // diff measures from the failure itself.
                    if (string.IsNullOrEmpty(strPreviousDate))
                    {
                        strPreviousDate = strLastBackupSetName;
                    }

                    /********* Formatting date format to biggerDate ************/
                    if (strLastBackupSetName.Length == 8)
                    {
                        // A date-only failure value is padded to midnight before the length check
                        // below.
                        strLastBackupSetName = strLastBackupSetName + "000000";
                    }
                    if (strPreviousDate.Length == 8)
                    {
                        strPreviousDate = strPreviousDate + "000000";
                    }

                    // Only a full 14-character failure time proceeds. strPreviousDate is parsed
                    // with the same fixed offsets, so it must also be 14 characters long.
                    if (!string.IsNullOrEmpty(strLastBackupSetName) && strLastBackupSetName.Length == 14)
                    {
                        // Parsed by fixed offsets, like the reference date above.
                        lastDateTime = new DateTime(int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(0, 4))), int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(4, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(6, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(8, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(10, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupSetName.Substring(12, 2))));
                        // If strPreviousDate has fewer than 14 characters, Substring throws here
                        // and the outer catch skips the whole alert.
                        DateValueAlert = new DateTime(int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(0, 4))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(4, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(6, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(8, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(10, 2))), int.Parse(Util.ConvertToType("Int32", strPreviousDate.Substring(12, 2))));
                        // diff is the time since the popup last appeared. diff15days starts as the
                        // gap between the failure and that popup.
                        diff = DateTime.Now.Subtract(DateValueAlert);
                        // The gap from the failure to the last popup. It is replaced below when a
                        // last successful backup is known.
                        diff15days = DateValueAlert.Subtract(lastDateTime);

                        // Converts the day interval to hours. Example: NoofDays 3 gives 72, so the
                        // alert fires once 72 whole hours have passed since the last popup.
                        int iDays = Int32.Parse(Util.ConvertToType("Int32", iNoOfDays.ToString())) * 24;
                        // Example: NoofDays 2 gives 48 hours. A popup 47.6 hours ago truncates to
                        // 47, so no alert fires unless bNoSchBackup is set.
                        if ((int)diff.TotalHours >= iDays || bNoSchBackup)
                        {

                            // strLastBackupTime was already padded above, so this second check
                            // leaves a 14-character value unchanged.
                            if (!string.IsNullOrEmpty(strLastBackupTime))
                            {
                                if (strLastBackupTime.Length == 8)
                                {
                                    strLastBackupTime = strLastBackupTime + "000000";
                                }
                                // When a last successful backup is known, the day count is taken
                                // from it instead of from the failure date.
                                currentDateTime = new DateTime(int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(0, 4))), int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(4, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(6, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(8, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(10, 2))), int.Parse(Util.ConvertToType("Int32", strLastBackupTime.Substring(12, 2))));
                                // Example: a last success 9.7 days ago makes diff15days 9.7 days,
                                // which becomes 9 below.
                                diff15days = DateTime.Now.Subtract(currentDateTime);
                            }
                            // Truncate drops the fraction, and the Round to 0 digits leaves that
                            // value unchanged. Example: 9.7 days gives 9.
                            nDiffDays = Math.Round(Math.Truncate(diff15days.TotalDays), 0);

                            // A count of zero days shows nothing and does not write Popup_Time, so
                            // the next check measures from the same point.
                            if (nDiffDays <= 0)
                            {
                                return;
                            }

                            // The local clock time is taken once and reused for every field of the
                            // stamp.
                            DateTime dt = DateTime.Now;
                            // Uses the same yyyyMMddHHmmss layout that the parsing above expects,
                            // so the next call measures from this moment.
                            strCurrentDateTime = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                            // Written under strCurrUserName, while the reads above used
                            // strErrUserName. The two differ only when a caller passes an explicit
                            // name.
                            ObjUtil.WriteUserServerProfile("Popup_Time", strCurrentDateTime, strCurrUserName);

                            string strRetVal = string.Empty;
                            // "C" and "E" replace any failure text with the cancelled or expired
                            // message. The return value is not consulted here.
                            ObjUtil.CheckForCancelAccount(strCurrUserName, "", ref strRetVal);

                            // Cancelled takes priority over any stored Notifymsg code.
                            if (strRetVal == "C")
                            {
                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_CANC");
                            }
                            else if (strRetVal == "E")
                            {
                                // Expired accounts show their own message in place of any failure
                                // code.
                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_EXP");
                            }
                            else
                            {
                                // Called for strNextTransferTime, and for the scheduler refresh it
                                // performs on the desktop view model. The counts it returns are
                                // not used here.
                                SetNotificationVariableCounts(false, out nTotCnt, out nTotSyncCnt, out nTotErrCnt, out nTotBkdCnt, out strNextTransferTime, out bShownotification);

                                // This is a substring test on lower-cased text, so it depends on
                                // the scheduler text containing these exact English words.
                                if (strNextTransferTime.ToLowerInvariant().Contains("no scheduled jobs"))
                                {
                                    // bNoSchJob is only ever set to true in this class, so the
                                    // no-job wording persists once chosen.
                                    bNoSchJob = true;
                                }

                                // Notifymsg is read from the current user's folder, even when
                                // strErrUserName names someone else.
                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strCurrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Notifymsg", ref strErrorFailed);
                                ObjUtil.Write_TrayTrace("sNotifymsg = " + strErrorFailed);

                                // Every "not taken for the past N days" message below starts with
                                // this prefix, and the prefix depends on whether any job is
                                // scheduled.
                                TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = string.Empty;
                                // The prefix is chosen before the switch and shared by every
                                // day-count case below.
                                if (!bNoSchJob)
                                {
                                    TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST");
                                }
                                else
                                {
                                    TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_NO_SCH_JOB");
                                }
                                // A non-empty code goes through the switch. An empty one takes the
                                // generic assistance text below.
                                if (strErrorFailed != "")
                                {
                                    // Notifymsg holds a failure code, matched case-insensitively.
                                    // IDMACHINEBKSETERR and unknown codes leave strLMErr empty, so
                                    // ErrorMessage keeps whatever it already held.
                                    switch (strErrorFailed)
                                    {
                                        // The cases are tried in order and the first match wins.
                                        // All of them compare without regard to case.
                                        case string _ when strErrorFailed.Equals("MISSEDBACKUP", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // is7daysalert true later hides the don't-show
                                                // checkbox, because SetVisibilityForGrids sets
                                                // ShowCheckBox to !is7daysalert.
                                                is7daysalert = true;
                                                // Example: prefix, "9", a space, then the
                                                // missed-days suffix.
                                                strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " +
                                            LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS");
                                            }
                                            break;
                                        case string _ when strErrorFailed.Equals("NOSCHEDULEJOB", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // A fixed localized message with no day count.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_YOU_HAV_NOT_SCHD_ANY_JOBS");
                                            }
                                            break;
                                        // Matches the prefix anywhere in the code,
                                        // case-insensitively. Earlier cases are exact matches, so
                                        // they never capture these values.
                                        case string _ when strErrorFailed.IndexOf("NOBACUPSETDATA_", StringComparison.OrdinalIgnoreCase) > -1:
                                            {
                                                is7daysalert = true;
                                                // Takes the text after the prefix and assumes the
                                                // prefix starts the value. Example:
                                                // "NOBACUPSETDATA_IDMachineBkset[Local]" gives
                                                // "IDMachineBkset[Local]".
                                                bkpSetType = strErrorFailed.Substring("NOBACUPSETDATA_".Length);
                                                // The same day-count pattern as MISSEDBACKUP, with
                                                // the "no items" suffix.
                                                strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " "
                                                        + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS_NO_ITEMS");
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGINFAILED_CANCEL", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // No day count for a cancelled-account login
                                                // failure, and is7daysalert is not set.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_CANC");
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGINFAILED_MAINTENANCE", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // A maintenance login failure shows a fixed message,
                                                // without a day count.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_MNTC");
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGINFAILED_BLOCKED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // A blocked account counts as a day-count alert, so
                                                // the don't-show checkbox will be hidden.
                                                is7daysalert = true;
                                                strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " "
                                                        + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_ACC_BLOCKED");
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGINFAILED_PWD_RESET", StringComparison.OrdinalIgnoreCase):
                                            {
                                                is7daysalert = true;
                                                // MSG_DAYS is used as a format string with the day
                                                // count as its argument, followed by ". " and the
                                                // password-reset texts.
                                                strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST +
                                                        string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DAYS"), nDiffDays.ToString()) +
                                                        ". " +
                                                        LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") +
                                                        LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET")
                                                        + Environment.NewLine + Environment.NewLine +
                                                        LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE");

                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGINFAILED_EXPIRE", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // An expired-account login failure shows a fixed
                                                // message.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_EXP");
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOCALPERMISSIONDENIED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strUserDriveName = string.Empty;
                                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                                                // Builds drive letter + @":\" + the portable path
                                                // resource + "\'.". Example: drive "E" gives
                                                // "E:\<path>\'." after the localized prefix.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_PERM") + strUserDriveName + @":\" + AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath") + @"\'.";
                                                break;
                                            }
                                        // The drive message depends on bkpSetType and is built
                                        // with MSG_DRIVE_NOT_CONNECTED.
                                        case string _ when strErrorFailed.Equals("DRIVENOTCONNECTED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strUserDriveName = string.Empty;
                                                if ((bkpSetType == "IDMachineBkset[Local]"))
                                                {
                                                    // The machine local path is read from the current
                                                    // user's server INI.
                                                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strCurrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBLOCALBACKUPPATH", ref strUserDriveName);
                                                    strLMErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName));

                                                }
                                                else if (bkpSetType == "IDDiskImageBkset[Local]" || bkpSetType == "IDSystemImageBkset[Local]")
                                                {
                                                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGLOCALBACKUPPATH", ref strUserDriveName);
                                                    DriveInfo driveInfo = new DriveInfo(strUserDriveName);
                                                    strLMErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL"), string.Format(@"{0}:\", strUserDriveName)); ;
                                                }
                                                else
                                                {
                                                    // Example: PortableDrive "F" with a type name
                                                    // lacking "local" gives the express wording with
                                                    // "F:\".
                                                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUserDriveName);
                                                    strLMErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), bkpSetType.IndexOf("local", StringComparison.OrdinalIgnoreCase) >= 0 ? LocalizationUtility.GetLocalizationString("BACKUPTYPE_LOCAL") : LocalizationUtility.GetLocalizationString("BACKUPTYPE_EXPRESS"), string.Format(@"{0}:\", strUserDriveName));
                                                }
                                                break;
                                            }
                                        // The device name comes from the PortableNameAndType entry
                                        // in the drive INI.
                                        case string _ when strErrorFailed.Equals("DEVICENOTCONNECTED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strPortableNameAndTypeFromIni = string.Empty;
                                                string rdeviceNameKey = string.Empty;
                                                string[] arrPortableNameAndType = null;
                                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref strPortableNameAndTypeFromIni);
                                                // The stored value is split on (char)8 with empty
                                                // parts dropped. The device name is the first part,
                                                // and it is used only when at least two parts exist.
                                                arrPortableNameAndType = strPortableNameAndTypeFromIni.Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries);
                                                rdeviceNameKey = string.Empty;
                                                if (arrPortableNameAndType.Length > 1)
                                                {
                                                    rdeviceNameKey = arrPortableNameAndType[0];
                                                }
                                                // With fewer than two parts the device name is
                                                // empty, and the format still runs with an empty
                                                // argument.
                                                strLMErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DEVICE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), rdeviceNameKey);

                                            }
                                            break;
                                        case string _ when strErrorFailed.Equals("MOBILEONLY", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // A period is appended here, while the same code in
                                                // ShowBackupNotificationScreen1 adds none.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") +
                                                        LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY") + ".";
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("SERVICENOTRUNNING", StringComparison.OrdinalIgnoreCase):
                                            {
                                                is7daysalert = true;
                                                // The day-count prefix, two newlines, then a
                                                // description and the stopped-service text with the
                                                // product name.
                                                strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DAYS"), nDiffDays.ToString()) + "\n\n" +
                                                            LocalizationUtility.GetLocalizedMessage("MSG_DESCRIPTION") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) + ".";

                                                break;
                                            }

                                        case string _ when strErrorFailed.Equals("LOGINFAILED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strOptionTypeNormal = string.Empty;
                                                // The current job name file supplies the operation
                                                // word, lower-cased into the message's {0}.
                                                ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref strOptionTypeNormal);
                                                strLMErr = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR"), strOptionTypeNormal.ToLowerInvariant())
                                                            + LocalizationUtility.GetLocalizedMessage("MSG_SCH_LOGIN_FAILED_GENERIC_MSG");

                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("EVS_ERR_DEVICEID_NOT_FOUND", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strOptionTypeNormal = string.Empty;
                                                ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref strOptionTypeNormal);
                                                // A fixed English tail is appended to the localized
                                                // prefix.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR")
                                                              + "failed to get the device information";
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("EVS_ERR_DEVICEID_DELETED", StringComparison.OrdinalIgnoreCase):
                                            {
                                                string strOptionTypeNormal = string.Empty;
                                                ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref strOptionTypeNormal);
                                                // Dedup and non-dedup users get different texts from
                                                // the AppResource key constants.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR")
                                                     + (UtilDedup.Instance.IsDedupServerUser(strCurrUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("SHUTDOWN_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // A fixed English tail after the localized prefix.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "machine has shut down unexpectedly.";
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("LOGOFF_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase):
                                            {
                                                // The same pattern as the shutdown case, for a
                                                // log-off.
                                                strLMErr = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "machine has logged off unexpectedly.";
                                                break;
                                            }
                                        case string _ when strErrorFailed.Equals("IDMACHINEBKSETERR", StringComparison.OrdinalIgnoreCase):
                                            {
                                                break;
                                            }
                                        default:
                                            {
                                                // Unknown codes leave strLMErr empty, so
                                                // ErrorMessage stays as the caller left it.
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    // No code was recorded, so the generic "not taken for N days"
                                    // assistance text is used.
                                    is7daysalert = true;
                                    strLMErr = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " +
                                        LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS_FOR_ASSIST");
                                }
                            }

                        }
                    }

                    // Copies the field through the property. Because the field is only ever set to
                    // true here, the flag stays true after any alert that set it.
                    Is7daysalert = is7daysalert;
                    // ErrorMessage changes only when a message was built. Otherwise the caller's
                    // cleared value stands.
                    if (!string.IsNullOrEmpty(strLMErr))
                    {
                        // Replaces the message only when one was built here.
                        viewModel.ErrorMessage = strLMErr;
                    }

                    // A non-empty result comes back only when the text contained the error-report
                    // phrase. The phrase is replaced and the link is shown.
                    string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        viewModel.ErrorMessage = errorMessage;
                    }
                }
            }
            catch (Exception e)
            {
                // Substring and date-construction failures also land here, so a malformed stored
                // time suppresses the alert silently.
                ObjUtil.Write_TrayTrace("Error in GetTimeDiffNotification : " + e.Message);
            }
        }

        /// <summary>
        /// Reads 'Number of Days' from config file and returns it as 'Integer'
        /// </summary>
        /// <param name="strUserName">User for whom we should check the alert for 'x' days</param>
        /// <returns>'Integer' value of 'Number of days'</returns>
        private int ReadNoofDaysforNotification(string strUserName)
        {
            // Returns the alert interval in whole days, limited to 1..30. Empty or below 1 gives
            // 2, and above 30 gives 30. Examples: "45" gives 30, "0" gives 2, "5" gives 5. Any
            // exception gives 7.
            string sdays = "0";
            try
            {
                // NoofDays is read from the per-user server INI.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\",
                    IBWINSERVERINI, ELMERAIDRIVE, "NoofDays", ref sdays);

                // An empty value is treated as the two-day default.
                if (sdays.Trim() == "")
                {
                    sdays = "2";
                }
                // ConvertToType normalizes the text before Int32.Parse.
                if (Int32.Parse(Util.ConvertToType("Int32", sdays)) > 30)
                {
                    sdays = "30";
                }
                else if (Int32.Parse(Util.ConvertToType("Int32", sdays)) < 1)
                {
                    sdays = "2";
                }

                // The clamped value is parsed a final time and returned.
                return Int32.Parse(Util.ConvertToType("Int32", sdays));
            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ReadNoofDaysforNotification: " + e.Message);
                // Seven days is used whenever reading or parsing fails.
                return 7;
            }
        }

        /// <summary>
        /// Checks for empty schedule
        /// </summary>
        /// <param name="sUserName">User configured for backup</param>
        /// <returns>True if no schedule job exists, false otherwise</returns>
        private bool CheckforEmptySchJob(string sUserName)
        {
            // True when the schedule file is missing or empty, or when its deciding line has no
            // job for sUserName. Each non-empty line overwrites the result, so the last non-empty
            // line decides. An exception returns false, which means the schedule is treated as
            // present.
            bool isschEmpty = false;
            string schTempFile = string.Empty;

            try
            {
                // The path joins AppPath, IBCOMMON and the schedule file name, with no separator
                // after AppPath.
                if (File.Exists(AppPath + IBCOMMON + "\\" + SCHDATAFILE))
                {
                    // The whole schedule file is read into one string.
                    ObjUtil.Read_File(AppPath + IBCOMMON + "\\", SCHDATAFILE, ref schTempFile);
                    if (!string.IsNullOrEmpty(schTempFile))
                    {
                        // Split on '\n' only, so a '\r' from Windows line endings stays on each
                        // line, and a trailing newline yields an empty last element that the check
                        // below skips.
                        string[] schFileArray = schTempFile.Split('\n');
                        if (schFileArray.Length != 0)
                        {
                            for (int ischt = 0; ischt < schFileArray.Length; ischt++)
                            {
                                if (schFileArray[ischt] != "")
                                {
                                    GlobalType.Scheduledval schedValue;
                                    schedValue = new GlobalType.Scheduledval();
                                    // Each line is parsed into a Scheduledval before its fields
                                    // are tested.
                                    ObjUtil.LoadToSchedulerStruct(schFileArray[ischt], ref schedValue);

                                    // A line counts as a job only if it has a set name, the same
                                    // user name (exact, case-sensitive) and a non-empty
                                    // ScheduledForDay.
                                    if (!string.IsNullOrEmpty(schedValue.BackupsetName) && !string.IsNullOrEmpty(schedValue.username) && schedValue.username == sUserName && !string.IsNullOrEmpty(schedValue.ScheduledForDay))
                                    {
                                        isschEmpty = false;
                                    }
                                    else
                                    {
                                        isschEmpty = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An existing but empty file also counts as having no schedule.
                        isschEmpty = true;
                    }

                }
                else
                {
                    // A missing schedule file is also recorded in the scheduler settings as
                    // ScheduleEmpty=1, and GetbEmptySch is set.
                    TrayViewModelService.Instance.SchedulerHelper.AddToIniParams("ScheduleEmpty", "1");
                    TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch = true;
                    isschEmpty = true;
                }
                // Example: a line for user A followed by a line for user B, checked for A: the B
                // line comes last and sets true, so A is treated as having no job.
                return isschEmpty;
            }
            catch (Exception e)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckforEmptySchJob: " + e.Message);
                // A read failure is traced and reported as a schedule being present.
                return false;
            }
        }

        /// <summary>
        /// To retrieve Error Information stored in ini
        /// </summary>
        /// <returns>Error String</returns>
        private string GetErrorInfo()
        {
            // Returns the raw ErrMsg code from the drive INI. No localization happens here.
            string strErrString = "";
            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);
            ObjUtil.Write_TrayTrace(" GetErrorInfo() - strErrString - value is :  " + strErrString);
            return strErrString;
        }

        /// <summary>
        /// Calculates and gets value for few fields in desktop
        /// notification window
        /// </summary>
        ///<param name="bUseCurrentLoginUser">To check current login user needs to be used</param>
        ///<param name="nTotCnt">Total count</param>
        ///<param name="nTotSyncCnt">Total sync</param>
        ///<param name="nTotErrCnt">Total error</param>
        ///<param name="nTotBkdCnt">Total backup</param>
        ///<param name="strNextTransferTime">Next transfer date/time</param>
        ///<param name="bShownotification">If notification should be shown or not</param>
        public void SetNotificationVariableCounts(bool bUseCurrentLoginUser, out long nTotCnt, out long nTotSyncCnt, out long nTotErrCnt, out long nTotBkdCnt, out string strNextTransferTime, out bool bShownotification)
        {
            string strUsername = string.Empty;
            string strPassword = string.Empty;
            string sTemp = string.Empty;

            try
            {
                // Each count defaults to 0 when its setting is empty. A non-numeric value throws,
                // and the catch zeroes everything.
                nTotCnt = 0;
                nTotSyncCnt = 0;
                nTotErrCnt = 0;
                nTotBkdCnt = 0;
                strNextTransferTime = "";
                bShownotification = true;
                sTemp = "";

                // CONSIDERCNT, SYNCCNT, ERRORCNT and BACKEDUPCNT all come from the shared drive
                // INI.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CONSIDERCNT", ref sTemp);
                if (sTemp != "")
                {
                    // ConvertToType normalizes the text, and Int64.Parse then makes the count.
                    nTotCnt = Int64.Parse(Util.ConvertToType("Int64", sTemp));
                }
                else
                {
                    nTotCnt = 0;
                }

                sTemp = "";
                // Files that were already present.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYNCCNT", ref sTemp);
                if (sTemp != "")
                {
                    nTotSyncCnt = Int64.Parse(Util.ConvertToType("Int64", sTemp));
                }
                else
                {
                    nTotSyncCnt = 0;
                }

                sTemp = "";

                // The error count uses two separate ifs, but the result matches the other counts'
                // if/else.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ERRORCNT", ref sTemp);
                if (sTemp == "")
                {
                    nTotErrCnt = 0;
                }
                if (sTemp != "")
                {
                    nTotErrCnt = Int64.Parse(Util.ConvertToType("Int64", sTemp));
                }

                sTemp = "";

                // Files backed up in this run.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BACKEDUPCNT", ref sTemp);
                if (sTemp != "")
                {
                    nTotBkdCnt = Int64.Parse(Util.ConvertToType("Int64", sTemp));
                }
                else
                {
                    nTotBkdCnt = 0;
                }

                // Nothing considered and no stored error means there is nothing to report, so
                // bShownotification is false.
                if (nTotCnt == 0)
                {
                    string strErrString = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);
                    if (string.IsNullOrEmpty(strErrString))
                    {
                        bShownotification = false;
                    }
                }

                // CURRBACC is used unless the caller asks for the logged-in user. Empty or "0"
                // falls back to UserName below.
                if (!bUseCurrentLoginUser)
                {
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CURRBACC", ref strUsername);
                }

                if (string.IsNullOrEmpty(strUsername) || strUsername.Trim() == "0")
                {
                    // The drive INI's UserName is the fallback whenever no usable CURRBACC is
                    // found.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUsername);
                }


                ObjUtil.Read_File(AppPath + IBCOMMON + "\\" + strUsername.Trim() + "\\", strUsername.Trim() + ".txt", ref strPassword);
                strPassword = Util.DecryptPwd(strPassword);

                //Get next transfer time based on schedule status
                TrayViewModelService.Instance.SchedulerHelper.GetImmediateSchedulerData(strUsername);
                string strAlertMsgSch = string.Empty;
                // The next-run text comes from the scheduler and is also applied to the shared
                // desktop view model.
                TrayViewModelService.Instance.SchedulerHelper.SetSchedulerTime(strUsername, TrayViewModelService.Instance.desktopViewModel, out strAlertMsgSch);
                // The scheduler's alert text becomes the next-transfer string returned to the
                // caller.
                strNextTransferTime = strAlertMsgSch;

            }
            catch (Exception e)
            {
                // Out parameters must be assigned on every path, so the catch resets them all and
                // suppresses the notification.
                nTotCnt = 0;
                nTotSyncCnt = 0;
                nTotErrCnt = 0;
                nTotBkdCnt = 0;
                strNextTransferTime = "";
                // A failure also switches the notification off, so the caller shows nothing.
                bShownotification = false;
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetNotificationVariableCounts: " + e.Message);
            }
        }

        /// <summary>
        /// Sets Right To Left property for Fonts and UI Components
        /// </summary>
        private void Flow_DirectionChanged()
        {
            try
            {
                string currentSelectedCulture = string.Empty;
                // CurrentLanguage comes from the shared drive INI, so every user on the drive gets
                // the same direction.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                    ELMERAIDRIVE, "CurrentLanguage", ref currentSelectedCulture);
                // Only these two exact culture names switch to right-to-left. Other Arabic or
                // Hebrew culture names stay left-to-right.
                IsFlowDirRightToLeft = (currentSelectedCulture == "ar-SA" || currentSelectedCulture == "he-IL");

            }
            catch (Exception exception)
            {
                // The previous direction stays in place if reading fails.
                ObjUtil.Write_UITrace("Error in FileFolderSelectionViewModel.Flow_DirectionChanged: " + exception.Message);
            }
        }

        /// <summary>
        /// Function to set userName and userProfile
        /// </summary>
        private void SetUserName()
        {
            try
            {
                string strCurrUserName = string.Empty;
                // Read from the drive INI's UserName key.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strCurrUserName);
                // Both properties get the same name. LoggedInUser notifies only on change, while
                // UserProfile notifies every time.
                LoggedInUser = strCurrUserName;
                UserProfile = strCurrUserName;
                // The initial is uppercased with the invariant culture so it does not vary with
                // the UI language.
                if (!string.IsNullOrEmpty(UserProfile)) LoggedInUser1stLetter = UserProfile.Substring(0, 1).ToUpperInvariant();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetUserName: " + ex.Message);
            }
        }
        /// <summary>
        /// The single initial shown in the popup's avatar. It notifies on every set.
        /// </summary>
        public string LoggedInUser1stLetter
        {
            get { return loggedInUser1stLetter; }
            set
            {
                loggedInUser1stLetter = value;
                RaisePropertyChanged("LoggedInUser1stLetter");
            }
        }

        /// <summary>
        /// TCP/IP related intialization functions
        /// </summary>
        private void TcpOperations()
        {
            #region Tray operations
            //All tray operations which get invoked from TCP
            TCPTrayClientOperations.Instance.BackupProgressResponseReceived += BackupProgressResponseReceived;
            #endregion
        }

        /// <summary>
        /// Displays Notification popup
        /// </summary>
        /// <param name="frmNotify">Notification object</param>
        /// <param name="strUserName">Notification User</param>
        /// <param name="nTotCnt">Files considered for backup</param>
        /// <param name="nTotSyncCnt">Files already exists</param>
        /// <param name="nTotErrCnt">Files failed to backup</param>
        /// <param name="nTotBkdCnt">Files backed up now</param>
        /// <param name="strNextTransferTime">Next backup time</param>
        /// <param name="OpType">Operation type</param>
        /// <param name="bQuotaExceededMessage">Whether to show message as quota exceeded or backup info</param>
        public void ShowBackupNotificationScreen1(ref DesktopNotification frmNotify, string strUserName, long nTotCnt, long nTotSyncCnt,
            long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, string OpType, bool bQuotaExceededMessage)
        {
            // The caller's bQuotaExceededMessage is replaced by IsShowUpgrade, or forced false, in
            // every branch that passes it on.
            try
            {
                // frmNotify.DataContext must be a DesktopNotifyViewModel. Anything else throws
                // here, and the catch ends the call with only a trace.
                DesktopNotifyViewModel viewModel = (DesktopNotifyViewModel)frmNotify.DataContext;
                // The counts are written as plain numbers first. SetVisibilityForGrids may later
                // blank TotalFiles for a zero count.
                viewModel.TotalFiles = nTotCnt.ToString();
                viewModel.BackedFiles = nTotBkdCnt.ToString();
                viewModel.AlreadyPresentFiles = nTotSyncCnt.ToString();
                viewModel.FilesFailed = nTotErrCnt.ToString();

                // Traced after the counts are written, before any branching.
                ObjUtil.Write_TrayTrace("ShowBackupNotificationScreen1 called");   

                // Cleared so that an error code which builds no message does not show the previous
                // popup's text.
                if (!string.IsNullOrEmpty(viewModel.ErrorMessage))
                {
                    // Cleared only when something is there, so no change notification fires for an
                    // already empty message.
                    viewModel.ErrorMessage = string.Empty;
                }

                // The cancelled flag is dropped only after a login change, so it persists across
                // popups for the same account.
                if (IsLoginChanged && viewModel.CancelledAccount)
                { 
                    // Only drops the flag. Setting it again is left to the status layout or to
                    // CheckAndSetErrorMessage.
                    viewModel.CancelledAccount = false;
                }

                // This return comes before ErrMsg is cleared, so a pending code survives until a
                // call with a real user name.
                if (string.IsNullOrEmpty(strUserName) || strUserName == "0")
                {
                    // Both an empty name and "0" count as no user.
                    return;
                }

                string LATEST_SEL_BKPSET = string.Empty;
                bool IsLocalBkpSet = false;
                // The same drive INI key that SetVisibilityForGrids and ChangeDisplayTextToRestore
                // read.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref LATEST_SEL_BKPSET);
                // Local means a LocalUserProfile type or a name ending in "[local]". Local sets
                // skip the quota message and use the local operation wording.
                if (ObjUtil.GetBackupsetType(LATEST_SEL_BKPSET, strUserName.Trim())== BackupSetType.LocalUserProfile || LATEST_SEL_BKPSET.ToLowerInvariant().EndsWith("[local]"))
                { 
                    // Example: "Photos[Local]" counts as local by its suffix alone.
                    IsLocalBkpSet = true;
                }

                // With all four counts zero, nothing ran, so ErrMsg codes are matched against the
                // first table. Non-zero counts use the shorter table below.
                if ((nTotCnt == 0) && (nTotSyncCnt == 0) && (nTotErrCnt == 0) && (nTotBkdCnt == 0))
                {
                    string strErrString = "";
                    // The pending code is read from the shared drive INI.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);

                    ObjUtil.Write_TrayTrace("ShowBackupNotificationScreen1 Received strErrString :" + strErrString);

                    // An empty code skips this table and goes to the quota check further down.
                    if (strErrString != "")
                    {
                        // ADVERROR takes its text from a per-set error file. Read failures are
                        // swallowed, and the VSS check below still runs.
                        if (string.Equals(strErrString, "ADVERROR", StringComparison.OrdinalIgnoreCase))
                        {
                            string LastSchBkpset = string.Empty;
                            // The same key as LATEST_SEL_BKPSET, read again into its own variable.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref LastSchBkpset);
                            if (!string.IsNullOrEmpty(LastSchBkpset))
                            {
                                try
                                {
                                    // This is a case-sensitive prefix match on the stored set
                                    // name.
                                    if (LastSchBkpset.Trim().StartsWith("IDSystemstateBkset"))
                                    {
                                        // The path has no separator after AppPath, like most reads
                                        // in this class.
                                        string strCurrPath = AppPath + IBCOMMON + "\\sysstatebkperr.txt";
                                        if (File.Exists(strCurrPath))
                                        {
                                            // The whole file becomes the message, line breaks
                                            // included.
                                            viewModel.ErrorMessage = File.ReadAllText(strCurrPath);
                                        }
                                    }
                                    else if (LastSchBkpset.Trim().StartsWith("IDORACLEBkset"))
                                    {
                                        // Oracle sets read their own per-set error file.
                                        string strCurrPath = AppPath + IBCOMMON + "\\oraclebkperr.txt";
                                        if (File.Exists(strCurrPath))
                                        {
                                            viewModel.ErrorMessage = File.ReadAllText(strCurrPath);
                                        }
                                    }
                                }
                                catch
                                { }

                                string useVssValue = string.Empty;
                                // The same drive INI as elsewhere, reached by splitting the path
                                // and the file name at a different point.
                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON, @"\" + IBWINIDRIVEINI, ELMERAIDRIVE, "USEVSS", ref useVssValue);
                                // USEVSS "0" with a machine or system state set replaces any file
                                // text with a fixed message. LastSchBkpset is then overwritten
                                // with a single space.
                                if (!string.IsNullOrEmpty(useVssValue) && useVssValue == "0")
                                {
                                    // Exact, case-sensitive names. Here "IDSystemstateBkset" is
                                    // spelled with a lower-case s.
                                    if ((LastSchBkpset == "IDMachineBkset" || LastSchBkpset == "IDSystemstateBkset"
                                        || LastSchBkpset == "IDMachineBkset[Express]" || LastSchBkpset == "IDMachineBkset[Local]" || LastSchBkpset == "IDSystemstateBkset[Local]"
                                        || LastSchBkpset == "IDSystemstateBkset[Express]")) // VSS is disabled
                                    {
                                        // Example: "IDMachineBkset[Local]" starts with
                                        // IDMachineBkset and gives "Entire machine backup". Any
                                        // system-state name gives "System state backup".
                                        string OptionType = !string.IsNullOrEmpty(LastSchBkpset) && LastSchBkpset.StartsWith("IDMachineBkset", StringComparison.OrdinalIgnoreCase) ? "Entire machine backup" : "System state backup";
                                        // A fixed English sentence that replaces any per-set error
                                        // file text.
                                        viewModel.ErrorMessage = "Unable to perform " + OptionType + " because 'Snapshots for backup' is disabled. ";
                                        // The single space written back means the stored set name
                                        // is no longer empty.
                                        ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", " ");
                                    }
                                }
                            }
                            else
                            {
                                // No last scheduled set means nothing was selected, so the
                                // no-files message is shown.
                                viewModel.ErrorMessage = "Failed to continue the backup operation. Reason: There are no files to backup.";
                            }
                            // Every branch asks IsShowUpgrade with false, so the main-screen flag
                            // is never set from this method.
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }

                            // A non-empty result means the error-report phrase was found and
                            // replaced.
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            // The last argument is is7daysalert. false keeps the don't-show
                            // checkbox, and true hides it.
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                    nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }

                        else if (string.Equals(strErrString, "NOBACUPSETDATA", StringComparison.OrdinalIgnoreCase))
                        {
                            // Util.GetMsg inserts the last scheduled set name into the no-files
                            // message.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_BKP_ERR_NO_FILES"), LATEST_SEL_BKPSET);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            // false keeps the don't-show checkbox for the no-backup-data case.
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "NORESTORESETDATA", StringComparison.OrdinalIgnoreCase))
                        {
                            // The restore no-files message takes no set name.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_RST_ERR_NO_FILES");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "PVTKEYMISMATCH", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(strErrString, "PVTKEYMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                        {
                            // Dedup and non-dedup users get different private-key texts.
                            if (string.Equals(strErrString, "PVTKEYMISMATCH", StringComparison.OrdinalIgnoreCase))
                            {
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR")
                                        + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            }
                            else if (string.Equals(strErrString, "PVTKEYMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                            {
                                // The restore variant uses a single localized message.
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "NO_INTERNET", StringComparison.OrdinalIgnoreCase))
                        {
                            // This branch does not run CheckAndSetErrorMessage, so the text stays
                            // equal to the key that SetVisibilityForGrids compares against to show
                            // counts.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_BKP_FAILURE_REASONS_NOTIFICATION");
                            // NO_INTERNET keeps its fixed localized text for the counts comparison
                            // described above.
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "OPRCANCEL", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(strErrString, "OPRCANCEL_RST", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(strErrString, "OPRCANCEL", StringComparison.OrdinalIgnoreCase))
                            {
                                // The backup cancel message names the last scheduled set.
                                viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LATEST_SEL_BKPSET);
                            }
                            else if (string.Equals(strErrString, "OPRCANCEL_RST", StringComparison.OrdinalIgnoreCase))
                            {
                                // The restore cancel message takes no set name.
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                        nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "UNAMEPSWMISMATCH", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(strErrString, "UNAMEPSWMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(strErrString, "UNAMEPSWMISMATCH", StringComparison.OrdinalIgnoreCase))
                            {
                                // Local sets name MSG_LOG_OPTYPE_16 as the operation, and other
                                // sets MSG_LOG_OPTYPE_1.
                                if (IsLocalBkpSet)
                                {
                                    viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"),
                                    LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16"));
                                }
                                else
                                {
                                    viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"),
                                    LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                                }
                            }
                            else if (string.Equals(strErrString, "UNAMEPSWMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                            {
                                // The restore mismatch message is a plain localized string.
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                             nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_CANCEL", StringComparison.OrdinalIgnoreCase))
                        {
                            // The lower-cased OpType fills {0}. A null OpType throws here and the
                            // outer catch ends the popup.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant());
                            // Cancelled and expired accounts never get the upgrade offer, whatever
                            // the plan.
                            bQuotaExceededMessage = false;
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_MAINTENANCE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Maintenance failures still consult IsShowUpgrade, unlike the
                            // cancelled and expired cases.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_BLOCKED", StringComparison.OrdinalIgnoreCase))
                        {
                            // A blocked account also still consults IsShowUpgrade.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_PWD_RESET", StringComparison.OrdinalIgnoreCase))
                        {
                            // string.Format runs over the joined texts, so {0} may appear in any
                            // of the three parts.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") +
                                                                    LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET")
                                                                    + Environment.NewLine + Environment.NewLine +
                                                                    LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_EXPIRE", StringComparison.OrdinalIgnoreCase))
                        {
                            // As with LOGINFAILED_CANCEL, the upgrade offer is forced off for
                            // expired accounts.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant());
                            bQuotaExceededMessage = false;
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The generic login failure adds an email reason on its own line.
                            string sMsg = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR"), OpType.ToLowerInvariant())
                                                + Environment.NewLine + LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON")
                                                + LocalizationUtility.GetLocalizedMessage("MSG_SCH_LOGIN_FAILED_GENERIC_MSG");
                            viewModel.ErrorMessage = sMsg;
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "SCH_DISABLED", StringComparison.OrdinalIgnoreCase))
                        {
                            // GetMsg receives the operation word in an array.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_DISABLE_SCH_JOB"), new string[] { OpType.ToLowerInvariant() });
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOCALPERMISSIONDENIED", StringComparison.OrdinalIgnoreCase))
                        {
                            string strUsrName = string.Empty;
                            // The local variable holds the PortableDrive letter, despite its name.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strUsrName);
                            // The same text as the LOCALPERMISSIONDENIED alert in
                            // GetTimeDiffNotification.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_PERM") + strUsrName + @":\" + AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath") + @"\'.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                                nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "DRIVENOTCONNECTED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The drive message is chosen from the last scheduled set name. See
                            // CheckDriveConnectionStatusForSchBackup.
                            CheckDriveConnectionStatusForSchBackup(viewModel, LATEST_SEL_BKPSET, strUserName);

                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            // true hides the don't-show checkbox, unlike the earlier codes in this
                            // table.
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "DEVICENOTCONNECTED", StringComparison.OrdinalIgnoreCase))
                        {
                            string strPortableNameAndTypeFromIni = string.Empty;
                            string rdeviceNameKey = string.Empty;
                            string[] arrPortableNameAndType = null;
                            // The same split rule as the DEVICENOTCONNECTED alert in
                            // GetTimeDiffNotification.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref strPortableNameAndTypeFromIni);
                            arrPortableNameAndType = strPortableNameAndTypeFromIni.Split(new char[] { (char)8 }, StringSplitOptions.RemoveEmptyEntries);
                            rdeviceNameKey = string.Empty;
                            if (arrPortableNameAndType.Length > 1)
                            {
                                rdeviceNameKey = arrPortableNameAndType[0];
                            }
                            // The device name fills the message's second placeholder.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DEVICE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), rdeviceNameKey);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "MOBILEONLY", StringComparison.OrdinalIgnoreCase))
                        {
                            // No period is appended here, unlike in GetTimeDiffNotification.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") +
                                                        LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            // true hides the don't-show checkbox for this code and for every later
                            // named code in this table.
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "MISSEDBACKUP", StringComparison.OrdinalIgnoreCase))
                        {
                        }
                        else if (string.Equals(strErrString, "SERVICENOTRUNNING", StringComparison.OrdinalIgnoreCase))
                        {
                            // The stopped-service text is followed by follow-up steps and the
                            // restart steps with the service display name.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) +
                                                                                                                "\n\n" + LocalizationUtility.GetLocalizationString("MSG_FAIL_FOLLOW_STEPS") + "\n\n" +
                                                                                                                string.Format(AppResource.MKeys.MSG_SERVICE_RESTART_STEPS, AppResource.ResourceDictionary.Resources.GetResource("ServiceDisplayName"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_ERR_DEVICEID_INVALID", StringComparison.OrdinalIgnoreCase))
                        {
                            // A fixed English tail after the localized prefix.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR")
                                                          + "failed to get the device information";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }

                        else if (string.Equals(strErrString, "EVS_ERR_DEVICEID_DELETED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same dedup split as PVTKEYMISMATCH, with the unable-to-continue
                            // wording in front.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR")
                                                    + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);

                        }
                        else if (string.Equals(strErrString, "DRIVE_NOT_CONNECTED", StringComparison.OrdinalIgnoreCase))
                        {
                            // A fixed English "Note: " in front of the key constant's text.
                            viewModel.ErrorMessage = "Note: " + AppResource.MKeys.MSG_MAPPEDDRIVE_DISCONNECTED;
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                  nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_LOGIN_ERR_UNAUTH_USER", StringComparison.OrdinalIgnoreCase))
                        {
                            // The unable-to-continue prefix plus the unauthorized-account text.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + AppResource.MKeys.MSG_SCHBKPRST_ERR_UNAUTHORIZED_ACC;
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_ERR_DEVICEID_NOT_FOUND", StringComparison.OrdinalIgnoreCase))
                        {
                            // NOT_FOUND reuses the deleted or private-key texts.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH")
                                                          + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "POWERINSUFFICIENT", StringComparison.OrdinalIgnoreCase))
                        {
                            // A fixed English reason after the localized prefix.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "Backup failed due to insufficient power.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "SHUTDOWN_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase))
                        {
                            // A shutdown interruption, with a fixed English tail.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "LOGOFF_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase))
                        {
                            // A log-off interruption, with a fixed English tail.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "IDMACHINEBKSETERR", StringComparison.OrdinalIgnoreCase))
                        {
                            // No message is built, so ErrorMessage is still empty from the
                            // clearing at the top and the error layout shows no text.
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }

                            // With an empty message this returns empty and changes nothing.
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "DECODEFAILED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The decode failure text comes from the UTIL_DECODE_FAILED key.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + LocalizationResourceManager.GetLocalizedMessage("UTIL_DECODE_FAILED");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else
                        {
                            // Unknown codes still decide the upgrade offer before the quota check.
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            // For an unrecognised code, a reached quota limit on a non-local set
                            // shows the quota message. Otherwise the normal summary layout is
                            // used.
                            if (CheckforQuotaExceed(strUserName) && !IsLocalBkpSet)
                            {
                                // The quota text matches one of the three messages that
                                // SetVisibilityForGrids accepts for showing counts.
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA");
                                string errorMessage1 = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                                if (!string.IsNullOrEmpty(errorMessage1))
                                {
                                    viewModel.ErrorMessage = errorMessage1;
                                }
                                // true hides the don't-show checkbox for the quota message.
                                SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                          nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                            }
                            else
                            {
                                // ErrorMessage is empty here, so this call returns empty and has
                                // no effect.
                                string errorMessage1 = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                                if (!string.IsNullOrEmpty(errorMessage1))
                                {
                                    viewModel.ErrorMessage = errorMessage1;
                                }
                                // All counts are zero on this path, so the desktop layout blanks
                                // the considered count and hides its row.
                                SetVisibilityForGrids(frmNotify, "desktopnotification", nTotCnt, nTotSyncCnt,
                                                  nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                            }
                        }
                        // Cleared so the same code is not shown on the next popup.
                        ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
                    }
                    else
                    {
                        // No code is pending, so the popup is either the quota message or the
                        // normal summary.
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }

                        // Local sets never get the quota message, even when QUOTALIMIT is "1".
                        if (CheckforQuotaExceed(strUserName) && !IsLocalBkpSet)
                        {
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA");
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else
                        {
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }


                            // The normal summary layout, with the don't-show checkbox kept.
                            SetVisibilityForGrids(frmNotify, "desktopnotification", nTotCnt, nTotSyncCnt,
                                              nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                    }

                }
                else
                {
                    // Counts are non-zero, so a job ran. Only the codes below are recognised here.
                    string strErrString = "";
                    // The same ErrMsg key as the first table, read fresh for this branch.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);
                    if (strErrString != "")
                    {
                        // UNEXPECTEDERR is recognised only here, when counts show that a job ran.
                        if (string.Equals(strErrString, "UNEXPECTEDERR", StringComparison.OrdinalIgnoreCase))
                        {
                            // The backup operation name is inserted into the unexpected-error
                            // text.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_LOG_BKP_UNEXP_ERR"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "PVTKEYMISMATCH", StringComparison.OrdinalIgnoreCase) || string.Equals(strErrString, "PVTKEYMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(strErrString, "PVTKEYMISMATCH", StringComparison.OrdinalIgnoreCase))
                            {
                                // The same dedup split as in the first table.
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            }
                            else if (string.Equals(strErrString, "PVTKEYMISMATCH_RST", StringComparison.OrdinalIgnoreCase))
                            {
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "NO_INTERNET", StringComparison.OrdinalIgnoreCase))
                        {
                            // Not passed through CheckAndSetErrorMessage, as in the first table.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_BKP_FAILURE_REASONS_NOTIFICATION");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            // false keeps the checkbox after a connection failure.
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (strErrString == "OPRCANCEL" || strErrString == "OPRCANCEL_RST")
                        {
                            // These OPRCANCEL tests, and the UNAMEPSWMISMATCH ones below, are
                            // exact and case-sensitive, unlike the OrdinalIgnoreCase tests around
                            // them.
                            if (strErrString == "OPRCANCEL")
                            {
                                // The set name is inserted as in the first table.
                                viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), LATEST_SEL_BKPSET);
                            }
                            else if (strErrString == "OPRCANCEL_RST")
                            {
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "OPRCANCEL_VERIFYBACKUPSETNOW", StringComparison.OrdinalIgnoreCase))
                        {
                            // A cancel caused by a verify request, with the backup operation name.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_BACKUPSETVERIFYNOWCLICKED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "OPRCANCEL_EXCLUDELISTCHANGED", StringComparison.OrdinalIgnoreCase))
                        {
                            // A cancel because the exclude list changed.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_EXCLUDELISTCHANGED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "OPRCANCEL_FORCERESTART", StringComparison.OrdinalIgnoreCase))
                        {
                            // A cancel caused by a forced restart.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_FORCERESTART"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }

                        else if (string.Equals(strErrString, "OPRCANCEL_DEVICEID_NOT_FOUND", StringComparison.OrdinalIgnoreCase))
                        {
                            // A cancel because the device id was not found.
                            viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_DEVICEID_NOT_FOUND"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }

                        else if (strErrString == "UNAMEPSWMISMATCH" || strErrString == "UNAMEPSWMISMATCH_RST")
                        {
                            if (strErrString == "UNAMEPSWMISMATCH")
                            {

                                if (IsLocalBkpSet)
                                {
                                    // The local and cloud wording are chosen the same way as in
                                    // the first table.
                                    viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"),
                                                        LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_16"));
                                }
                                else
                                {
                                    viewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"),
                                                        LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                                }
                            }
                            else if (strErrString == "UNAMEPSWMISMATCH_RST")
                            {
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH");
                            }
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                  nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);

                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_CANCEL", StringComparison.OrdinalIgnoreCase))
                        {
                            // The upgrade offer is forced off for a cancelled account.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant());
                            bQuotaExceededMessage = false;
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_MAINTENANCE", StringComparison.OrdinalIgnoreCase))
                        {
                            // A maintenance failure still consults IsShowUpgrade.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_EXPIRE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The upgrade offer is forced off for an expired account.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant());
                            bQuotaExceededMessage = false;
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_BLOCKED", StringComparison.OrdinalIgnoreCase))
                        {
                            // A blocked account consults IsShowUpgrade.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED_PWD_RESET", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same composed password-reset text as in the first table.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") +
                                                                    LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET")
                                                                    + Environment.NewLine + Environment.NewLine +
                                                                    LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "LOGINFAILED", StringComparison.OrdinalIgnoreCase))
                        {
                            // Unlike the first table, a login failure here combines MSG_UNABLE_CON
                            // with the failure-reasons text.
                            viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_BKP_FAILURE_REASONS_NOTIFICATION"), OpType.ToLowerInvariant());
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "SERVICENOTRUNNING", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same stopped-service text as in the first table.
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) +
                                                                                                                "\n\n" + LocalizationUtility.GetLocalizationString("MSG_FAIL_FOLLOW_STEPS") + "\n\n" +
                                                                                                                string.Format(AppResource.MKeys.MSG_SERVICE_RESTART_STEPS, AppResource.ResourceDictionary.Resources.GetResource("ServiceDisplayName"));
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                        else if (string.Equals(strErrString, "DRIVE_NOT_CONNECTED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The mapped-drive note, with the checkbox hidden below.
                            viewModel.ErrorMessage = "Note: " + AppResource.MKeys.MSG_MAPPEDDRIVE_DISCONNECTED;
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                  nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_LOGIN_ERR_UNAUTH_USER", StringComparison.OrdinalIgnoreCase))
                        {
                            // The unauthorized-user text, as in the first table.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + AppResource.MKeys.MSG_SCHBKPRST_ERR_UNAUTHORIZED_ACC;
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_ERR_DEVICEID_NOT_FOUND", StringComparison.OrdinalIgnoreCase))
                        {
                            // The same texts as NOT_FOUND in the first table.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH")
                                                          + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "SHUTDOWN_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase))
                        {
                            // A shutdown interruption during a run that produced counts.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "LOGOFF_INTERRUPTED_BKP", StringComparison.OrdinalIgnoreCase))
                        {
                            // A log-off interruption during a run that produced counts.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.";
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "EVS_ERR_DEVICEID_DELETED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The device-deleted text with the dedup split.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH")
                                        + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "DECODEFAILED", StringComparison.OrdinalIgnoreCase))
                        {
                            // The decode failure text, as in the first table.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + LocalizationResourceManager.GetLocalizedMessage("UTIL_DECODE_FAILED");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else if (string.Equals(strErrString, "DESTDRIVEFULL", StringComparison.OrdinalIgnoreCase))
                        {
                            // DESTDRIVEFULL is recognised only in this table.
                            viewModel.ErrorMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + LocalizationResourceManager.GetLocalizedMessage("DEST_DRIVE_FULL");
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                            nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else
                        {
                            // The fallback for unknown codes after a run.
                            if (!IsShowUpgrade(strUserName, false))
                            {
                                bQuotaExceededMessage = false;
                            }
                            else
                            {
                                bQuotaExceededMessage = true;
                            }

                            // An unknown code with the quota reached on a non-local set shows the
                            // quota message.
                            if (CheckforQuotaExceed(strUserName) && !IsLocalBkpSet)
                            {
                                viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA");
                                string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    viewModel.ErrorMessage = errorMessage;
                                }
                                SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                          nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                            }
                            else
                            {
                                string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    viewModel.ErrorMessage = errorMessage;
                                }
                                // Otherwise the normal summary layout is used, with the real
                                // counts.
                                SetVisibilityForGrids(frmNotify, "desktopnotification", nTotCnt, nTotSyncCnt,
                                                  nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                            }
                        }
                        // Clears the code so the next popup starts without it.
                        ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
                    }
                    else
                    {
                        // No pending code after a run.
                        if (!IsShowUpgrade(strUserName, false))
                        {
                            bQuotaExceededMessage = false;
                        }
                        else
                        {
                            bQuotaExceededMessage = true;
                        }
                        // The same quota rule as in the zero-count branch.
                        if (CheckforQuotaExceed(strUserName) && !IsLocalBkpSet)
                        {
                            viewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA");
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt,
                                      nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true);
                        }
                        else
                        {
                            string errorMessage = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                viewModel.ErrorMessage = errorMessage;
                            }
                            // The summary layout with the don't-show checkbox kept.
                            SetVisibilityForGrids(frmNotify, "desktopnotification", nTotCnt, nTotSyncCnt,
                                              nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false);
                        }
                    }
                }
                // Every path that gets past the early return clears ErrMsg once more.
                ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
            }
            catch (Exception e)
            {
                // The trace uses ToString, so it includes the stack trace, unlike most traces in
                // this class.
                ObjUtil.Write_TrayTrace("Error in DestopNotifyViewModel.ShowBackupNotificationScreen1(), Reason: " + e.ToString());
            }
        }

        /// <summary>
        /// Progress response recived from service via TCP/IP
        /// This event registered with TCP/IP operations keeps listening from service
        /// </summary>
        /// <param name="sender">Object sending event</param>
        /// <param name="e">Progress response</param>
        private void BackupProgressResponseReceived(object sender, ProgressResponse e)
        {

        }
    }
    #endregion
}
