namespace IDComponent.TCP
{
    /// <summary>Which running job a <see cref="PauseCommand"/> pauses or resumes.</summary>
    public enum PauseType
    {
        PauseBackup,
        PauseQuickBackup,
        PauseSchedulerBackup,
        PauseLocalBackup,
        PauseONLINE_INT,
        PauseLOCAL_INT,
        SETPAUSE,
        LOCALBACKUP,
        PC_Sync_Pause,
        PC_Bkp_Rest_Pause
    }
}
