namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>
    /// What the settings screen needs from the shared state: the running backup (the exclude list
    /// can't change while it runs) and the events through which the shell and the tray ask it to
    /// reload.
    /// </summary>
    public sealed partial class ViewModelService
    {
        public delegate void LoadSettingsHandler();
        public delegate void StatusChangedHandler(bool value);

        /// <summary>Raised when settings are opened from the tray: the screen reloads the saved values.</summary>
        public event LoadSettingsHandler LoadSettings;
        /// <summary>Raised when the locks set by remote management may have changed.</summary>
        public event LoadSettingsHandler UpdateSettingsLock;
        public event StatusChangedHandler BackupStatusChanged;
        public event StatusChangedHandler RestoreStatusChanged;
        public event StatusChangedHandler IsFromRefreshSettings;

        private string onGoingBackupProcess = string.Empty;

        /// <summary>"online" or "local" while a backup runs, empty otherwise; a change tells the listeners.</summary>
        public string OnGoingBackupProcess
        {
            get { return onGoingBackupProcess; }
            set
            {
                onGoingBackupProcess = value ?? string.Empty;
                BackupStatusChanged?.Invoke(onGoingBackupProcess.Length > 0);
            }
        }
    }
}
