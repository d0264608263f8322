using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>The backup the GUI has under way: its set type, user and whether the online backup runs.</summary>
    public class CurrentBackupInformation
    {
        public static CurrentBackupInformation Instance { get; } = new CurrentBackupInformation();

        public BackupSetType BackupsetType { get; set; }
        public string UserName { get; set; }
        public bool IsOnlineBackupIsRunning { get; set; }

        /// <summary>A backup runs: the GUI's own online backup, or one the service runs for the user.</summary>
        public bool IsBackupGoingOn()
        {
            return IsOnlineBackupIsRunning || (!string.IsNullOrEmpty(UserName) && Util.IsBackupRunning(UserName));
        }
    }
}
