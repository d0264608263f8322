namespace IDComponent.TCP
{
    /// <summary>
    /// Kind of progress in a <see cref="ProgressResponse"/>. Its number leads the message
    /// contents ("number::payload") and receivers parse it back with Enum.Parse.
    /// </summary>
    public enum ProgressType
    {
        Backup = 1,
        LocalBackup = 2,
        Files = 3,
        Progress_1 = 4,
        Sync = 5,
        BACKUP_SUMMARY = 8,
        LOCAL_BACKUP_SUMMARY = 9,
        PrecopyDiskImage = 10,
        PrecopySQL = 11,
        IDDiskImageBkset = 12,
        ORACLE_BACKUP = 13,
        Local_Progress = 14,
        EV_Progress = 15,
        CALC1 = 16,
        TEMP_RESTOREFROMLOCAL = 17,
        TEMP_RESTOREFROMEXPRESS = 18,
        ExpressBackup = 19
    }
}
