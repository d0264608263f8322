/*
 * Holds shared backup-screen state in one lazily created instance and turns property changes and
 * Raise calls into events that views subscribe to. Each notifying setter stores the value before
 * raising its event, so a handler that reads the property sees the new value. Some setters notify
 * only on a real change, others on every assignment, and the drive selections and destinations are
 * plain storage with no notification.
 */
#region


#endregion

namespace BriveDor.ViewModels.ViewModelServices
{
    public sealed class BackupViewModelService
    {
        #region Delegates

        public delegate void HideLHSGridHandler(bool showLHS);

        public delegate void IsBackupPausedHandler(bool isbackupPaused);

        public delegate void IsDataBackupHandler(bool isDataBackingUp);

        public delegate void RaiseExpandProgressHandler(bool expand);

        public delegate void RaiseStopBackupHandler();

        public delegate void RaiseUpdateSpaceUsedHandler();

        public delegate void ShowProgressGridHandler();

        #endregion

        /// <summary>
        /// Guards creation of the shared instance inside Instance.
        /// </summary>
        private static readonly object padlock = new object();
        private static BackupViewModelService instance;

        #region Constructor

        /// <summary>
        /// Starts true, so the backup reads as paused until told otherwise, and a first assignment
        /// of true raises no IsBackupPaused event.
        /// </summary>
        private bool isBackupPaused = true;
        private bool isDataBackingUp;
        private bool isLHSGridVisible;
        private bool isProgressMainGridVisible;

        private BriveDor.ViewModels.Backup.ProgressVisibility progressTypeVisibility;

        /// <summary>
        /// Public, so callers can build instances separate from the one Instance hands out.
        /// </summary>
        public BackupViewModelService()
        {
        }

        #endregion

        #region Events

        public event ShowProgressGridHandler ShowProgressMainGrid;

        public event IsDataBackupHandler IsDataBackingUpdate;

        public event IsBackupPausedHandler IsBackupPaused;

        public event HideLHSGridHandler HideLHSGrid;

        public event RaiseStopBackupHandler StopBackup;

        public event RaiseUpdateSpaceUsedHandler UpdateSpaceUsed;

        public event RaiseExpandProgressHandler ExpandProgress;

        #endregion

        #region Properties

        /// <summary>Set when the backup must be verified before it runs; a backup started from the grid clears it.</summary>
        public bool IsBkpVerificationRequired { get; set; }

        public static BackupViewModelService Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (instance == null)
                    lock (padlock)
                    {
                        if (instance == null)
                            instance = new BackupViewModelService();
                    }

                return instance;
            }
        }

        public bool IsProgressMainGridVisible
        {
            get => isProgressMainGridVisible;
            set
            {
                // Assigning the current value again does nothing, so BackupProgressValue is not
                // reset and ShowProgressMainGrid is not raised.
                if (isProgressMainGridVisible != value)
                {
                    isProgressMainGridVisible = value;
                    // Showing the grid sets ViewModelService's BackupProgressValue to 0 and hiding
                    // it sets -1, both before subscribers are told.
                    if (isProgressMainGridVisible)
                        ViewModelService.Instance.BackupProgressValue = 0;
                    else
                        ViewModelService.Instance.BackupProgressValue = -1;
                    ShowProgressMainGrid?.Invoke();
                }
            }
        }

        public BriveDor.ViewModels.Backup.ProgressVisibility ProgressTypeVisibility
        {
            get => progressTypeVisibility;
            set
            {
                // Stored without raising any event.
                if (progressTypeVisibility != value) progressTypeVisibility = value;
            }
        }

        public bool IsLHSGridVisible
        {
            get => isLHSGridVisible;
            set
            {
                // Raises HideLHSGrid on every assignment, even when the value is unchanged.
                isLHSGridVisible = value;
                HideLHSGrid?.Invoke(value);
            }
        }

        public bool IsDataBackingUp
        {
            get => isDataBackingUp;
            set
            {
                // Like IsLHSGridVisible, notifies on every assignment rather than only on change.
                isDataBackingUp = value;
                IsDataBackingUpdate?.Invoke(value);
            }
        }

        public bool IsBackupPauseResume
        {
            get => isBackupPaused;
            set
            {
                // Unlike the two setters above, repeated assignments of the same value raise
                // nothing.
                if (isBackupPaused == value) return;
                isBackupPaused = value;

                IsBackupPaused?.Invoke(value);
            }
        }

        public IDComponent.Utility.DriveDetails SelectedLocalDrive { get; set; }
        public IDComponent.Utility.DriveDetails SelectedExpressDrive { get; set; }
        public string LocalBackupDestination { get; set; }
        public string ExpressBackupDestination { get; set; }

        #endregion

        #region Events handlers

        /// <summary>
        /// These Raise methods hold no state; they only let callers fire the events, and do nothing
        /// when no handler is attached.
        /// </summary>
        public void RaiseStopBackup()
        {
            StopBackup?.Invoke();
        }

        public void RaiseUpdateSpaceUsed()
        {
            UpdateSpaceUsed?.Invoke();
        }

        public void RaiseExpandProgress(bool expand)
        {
            ExpandProgress?.Invoke(expand);
        }

        #endregion
    }
}
