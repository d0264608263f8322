namespace Sync
{
    /// <summary>
    /// Fixed values stored in the sync configuration files, written as their member names.
    /// </summary>
    public enum ConfigurationValue
    {
        NoFileorKey,
        Manual,
        Auto,
        AutoDetect,
        NoProxy,
        Default,
        DefaultEncryptionType,
        DefaultEncryptionKeyObfuscated
    }
}
