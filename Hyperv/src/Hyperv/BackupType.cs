namespace Hyperv
{
    /// <summary>
    /// Kind of a Hyper-V backup run: a full copy of every disk or the changes since the last run.
    /// </summary>
    public enum BackupType
    {
        FULL,
        INCREMENTAL
    }
}
