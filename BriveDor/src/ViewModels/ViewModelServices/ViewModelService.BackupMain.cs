using System;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>ViewModelService members the backup main screen (BackupViewModel) uses.</summary>
    public sealed partial class ViewModelService
    {
        public delegate void OnlineOrLocalStatusHandler(bool val);
        public delegate void BackupTabOnFocusHandler();
        public delegate void BackupsetChangedHandler();
        public delegate void LastBackupTimeChangedHandler();

        /// <summary>Raised when a schedule was saved: the next scheduled run is read again.</summary>
        public event Action SchedulerChanged;
        public event OnlineOrLocalStatusHandler OnlineOrLocalStatusReceived;
        /// <summary>Raised when the backup tab is selected: the backup screen refreshes its state and starts polling the schedule.</summary>
        public event BackupTabOnFocusHandler BackupTabOnFocus;
        /// <summary>Raised when a backup set's content was saved.</summary>
        public event BackupsetChangedHandler BackupsetChanged;
        public event LastBackupTimeChangedHandler LastBackupTimeChanged;
        /// <summary>Raised by each assignment of IsBackUpVisualCueVisible, with the value and IsVisualCueVisibleFromAdoptPC.</summary>
        public event Action<bool, bool> BackUpVisualCueVisibilityEvent;
        /// <summary>Raised when a log-off has been carried out.</summary>
        public event Action PostLogoutevent;
        /// <summary>Raised with whether the account is of the kind that has no express backup.</summary>
        public event Action<bool> UpdateVisibilityForMicrocentreAccountEvent;
        /// <summary>Asks the sync engine to stop (the device was deleted from the account).</summary>
        public event Action StopSync;

        public bool IsLocalBackupSet { get; set; }
        public bool IsExpressBackupSet { get; set; }
        public string LocalBackupDestination { get; set; }
        public string ExpressBackupDestination { get; set; }
        /// <summary>Whether the backup screen shows a running backup's progress.</summary>
        public bool IsBackupProgressVisible { get; set; }

        public void RaiseSchedulerChanged() { SchedulerChanged?.Invoke(); }
        public void RaiseBackupTabOnFocus() { BackupTabOnFocus?.Invoke(); }
        public void RaiseBackupsetChanged() { BackupsetChanged?.Invoke(); }
        public void RaisePostLogout() { PostLogoutevent?.Invoke(); }
        public void RaiseStopSync() { StopSync?.Invoke(); }

        public void RaiseRefreshSchedule(bool value)
        {
            SchedulerChanged?.Invoke();
        }
    }
}
