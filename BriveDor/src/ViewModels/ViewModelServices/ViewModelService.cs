using System.Threading;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>
    /// Application-wide state shared by the shell and the view models (one instance per process):
    /// start-up flags from the command line, sign-in state, and the events through which the
    /// login and logout steps reach the shell. Other areas add their members in
    /// ViewModelService.&lt;Area&gt;.cs.
    /// </summary>
    public sealed partial class ViewModelService : BaseViewModel
    {
        private static readonly ViewModelService instance = new ViewModelService();

        public delegate void LogoutUserHandler(bool isDeleted);
        public delegate void CancelSSOsigninHandler(bool isCancelClicked);
        public delegate void CancelGsigninHandler(bool isCancelClicked);
        public delegate void FirstLoginHandler();
        public delegate void StopBackupHandler(bool value, string prevUser = "");

        /// <summary>Raised when the session is logged off; the flag tells whether this computer was deleted or adopted.</summary>
        public event LogoutUserHandler LogoutUser;
        public event CancelSSOsigninHandler CancelSSOsignin;
        public event CancelGsigninHandler CancelThirdPartysignin;
        /// <summary>Raised on the first login of the account on this computer: the default backup set is to be created.</summary>
        public event FirstLoginHandler DefaultBackupsetCreation;
        /// <summary>Raised after login for accounts that may back up: the default schedule is to be set.</summary>
        public event FirstLoginHandler ScheduleForFirstLogin;

        /// <summary>Asks the running backup to stop (true: stop now; the previous user when the account changed).</summary>
        public event StopBackupHandler StopBackup;
        /// <summary>Asks the running restore to stop.</summary>
        public event System.Action<object> StopRestore;

        /// <summary>Whether the UI's own engine operations have finished (all start finished).</summary>
        public static class GetOperationStatus
        {
            public static bool IsReindexingComplete { get; set; } = true;
            public static bool IsLocalBackupComplete { get; set; } = true;
            public static bool IsAuthlistComplete { get; set; } = true;
            public static bool IsDeleteComplete { get; set; } = true;
            public static bool IsGetFldSizeComplete { get; set; } = true;
            public static bool IsGetPropertiesComplete { get; set; } = true;
            public static bool IsMTOComplete { get; set; } = true;
            public static bool IsRenameComplete { get; set; } = true;
            public static bool IsSearchComplete { get; set; } = true;
            public static bool IsSnapshotsComplete { get; set; } = true;
            public static bool IsVersionHistryComplete { get; set; } = true;
        }

        /// <summary>Raised when IsLastSelectBackupClicked is set (the activity log is to show the last backup).</summary>
        public event System.Action IsLastSelectBackupClickRaised;
        /// <summary>Raised when IsActivityLogUpdateRequested is set (the activity log is to reload).</summary>
        public event System.Action IsActivityLogUpdateRequestRaised;

        private bool isLastSelectBackupClicked;
        private bool isActivityLogUpdateRequested;

        private ViewModelService()
        {
        }

        public static ViewModelService Instance
        {
            get { return instance; }
        }

        /// <summary>UI culture kept in the user's settings (empty when none was chosen).</summary>
        public string CurrentCulture
        {
            get
            {
                string culture = string.Empty;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + "IBCOMMON\\", Utility.ClientConstants.IBWINIDRIVEINI, Utility.ClientConstants.ELMERAIDRIVE, "CurrentCulture", ref culture);
                return culture;
            }
        }

        /// <summary>The UI thread's context, for posting work back from worker threads.</summary>
        public SynchronizationContext MainThread { get; set; }

        public bool bIsInstallation { get; set; }
        public bool IsSettingsLaunchedFromTray { get; set; }
        public bool IsSchedulerLaunchedFromTray { get; set; }
        public string ActivityLogsSelectedBackupsetName { get; set; }
        public bool IsVisualCueVisibilityAllowed { get; set; }
        private bool isBackUpVisualCueVisible;
        /// <summary>Every assignment, also of the same value, tells the backup screen through BackUpVisualCueVisibilityEvent.</summary>
        public bool IsBackUpVisualCueVisible
        {
            get { return isBackUpVisualCueVisible; }
            set { isBackUpVisualCueVisible = value; BackUpVisualCueVisibilityEvent?.Invoke(value, IsVisualCueVisibleFromAdoptPC); }
        }
        private bool isRestoreVisualCueVisible;

        public event System.Action<bool> RestoreVisualCueVisibilityEvent;

        /// <summary>Every assignment, also of the same value, tells the restore grids through RestoreVisualCueVisibilityEvent.</summary>
        public bool IsRestoreVisualCueVisible
        {
            get { return isRestoreVisualCueVisible; }
            set
            {
                isRestoreVisualCueVisible = value;
                RestoreVisualCueVisibilityEvent?.Invoke(value);
            }
        }

        /// <summary>Set when the tray asked for the login screen or the session was disconnected.</summary>
        public bool IsDisconnect { get; set; }
        public bool IsDashBoardDelete { get; set; }
        public bool IsBackupUserChanged { get; set; }
        public bool IsCreateSyncShortcut { get; set; }
        public bool IsBucketCreationCompleted { get; set; }
        /// <summary>Set by the adopt-PC window: this computer took over (or was added as) a backup location.</summary>
        public bool IsAdoptionSuccessful { get; set; }
        public bool IsPrivateKeyAuthenticationFailed { get; set; }
        public bool bShowQuotaExceed { get; set; }
        public bool ShowQuotaUpgradeConfirmation { get; set; }

        public bool IsBackupInProgress { get; set; }
        public bool IsRestoreInProgress { get; set; }
        /// <summary>Set while a scheduled backup (started by the service) runs.</summary>
        public bool SchBackupIsRunning { get; set; }
        /// <summary>Windows profile whose backup / restore is running.</summary>
        public string Bckuprunningforprofile { get; set; } = string.Empty;
        public string Restrunningforprofile { get; set; } = string.Empty;
        public bool IsAllTabsUnSelected { get; set; }
        public bool IsStaySchedulerTabSelected { get; set; }

        private bool loginScreenVisible;

        /// <summary>Set when a step (e.g. a cancelled adopt-PC) sends the user back to the login screen.</summary>
        public bool LoginScreenVisible
        {
            get { return loginScreenVisible; }
            set { SetProperty(ref loginScreenVisible, value); }
        }

        /// <summary>Set when this computer was adopted: the visual cues are shown again.</summary>
        public bool IsVisualCueVisibleFromAdoptPC { get; set; }

        /// <summary>Whether the verification window offers to send a mobile code by e-mail.</summary>
        public bool IsMobileIdCodeEmailVisible { get; set; }

        public bool IsLastSelectBackupClicked
        {
            get { return isLastSelectBackupClicked; }
            set
            {
                isLastSelectBackupClicked = value;
                IsLastSelectBackupClickRaised?.Invoke();
            }
        }

        public bool IsActivityLogUpdateRequested
        {
            get { return isActivityLogUpdateRequested; }
            set
            {
                isActivityLogUpdateRequested = value;
                IsActivityLogUpdateRequestRaised?.Invoke();
            }
        }

        /// <summary>Message shown on the login screen after a forced log-off, and the account it concerns.</summary>
        public string LogoutErrorMessage { get; private set; }
        public string LogoutUserName { get; private set; }

        public void SetLogoutErrorMessage(string message, string userName)
        {
            LogoutErrorMessage = message;
            LogoutUserName = userName;
            LogoutUser?.Invoke(IsDisconnect || IsDashBoardDelete);
        }

        public void RaiseCancelSSOsignin(bool isCancelClicked)
        {
            CancelSSOsignin?.Invoke(isCancelClicked);
        }

        public void RaiseCancelThirdPartysignin(bool isCancelClicked)
        {
            CancelThirdPartysignin?.Invoke(isCancelClicked);
        }

        public void RaiseStopBackup(bool value, string prevUser)
        {
            StopBackup?.Invoke(value, prevUser);
        }

        public void RaiseStopRestore()
        {
            StopRestore?.Invoke(null);
        }

        public void RaiseDefaultBackupsetCreation()
        {
            DefaultBackupsetCreation?.Invoke();
        }

        public void RaiseScheduleForFirstLogin()
        {
            ScheduleForFirstLogin?.Invoke();
        }
    }
}
