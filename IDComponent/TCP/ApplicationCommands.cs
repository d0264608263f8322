namespace IDComponent.TCP
{
    /// <summary>Jobs that an <see cref="ApplicationCommand"/> asks the service to run.</summary>
    public enum ApplicationCommands
    {
        Backup,
        BACKUP_OPERATION,
        START,
        START_BACKUP,
        START_RESTORE,
        StartBackupSet,
        RestoreFromLocation,
        VMBrowse,
        VM_START_RESTORE,
        NotifyRsyncReadProcessForDelete
    }
}
