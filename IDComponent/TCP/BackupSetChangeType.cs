namespace IDComponent.TCP
{
    /// <summary>What changed in a backup set (<see cref="BackupSetContentChanged"/>).</summary>
    public enum BackupSetChangeType
    {
        STARTUP,
        SOURCE_ADD,
        AutoIncremental
    }
}
