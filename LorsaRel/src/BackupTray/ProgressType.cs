namespace BackupTray
{
    /// <summary>
    /// Which panels the tray's progress and status pop-ups show: backup alone, sync alone, or both.
    /// </summary>
    public enum ProgressType
    {
        Backup,
        Sync,
        BriveDor,
        BriveDorSync
    }
}
