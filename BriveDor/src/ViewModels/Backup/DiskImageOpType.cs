namespace BriveDor.ViewModels.Backup
{
    /// <summary>
    /// Kind of disk image job running beside the file backup; the values other than
    /// NonDiskImageBackup are those the DiskImageOpType profile key holds.
    /// </summary>
    public enum DiskImageOpType
    {
        NonDiskImageBackup,
        Backup,
        BackupHDD,
        Restore,
        RestoreHDD
    }
}
