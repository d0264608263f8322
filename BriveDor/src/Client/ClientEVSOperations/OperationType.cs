namespace Client.ClientEVSOperations
{
    /// <summary>The kinds of long-running engine operation the UI tracks (CurrentUserData), one of each at a time.</summary>
    public enum OperationType
    {
        Backup,
        Restore
    }
}
