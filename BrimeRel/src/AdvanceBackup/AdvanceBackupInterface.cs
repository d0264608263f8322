namespace AdvanceBackup
{
    /// <summary>
    /// The advanced-backup command handed to the service's monitor within this process; the
    /// monitor clears it once the command has been dispatched.
    /// </summary>
    public static class AdvanceBackupInterface
    {
        public static string AdvanceCmdParameters = string.Empty;
    }
}
