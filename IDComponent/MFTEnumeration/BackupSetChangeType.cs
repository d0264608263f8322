namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// Why a backup set's content is to be enumerated again.
    /// </summary>
    public enum BackupSetChangeType
    {
        /// <summary>Items were added to the set.</summary>
        SOURCE_ADD,
        /// <summary>The application started with the set already selected.</summary>
        STARTUP,
        /// <summary>The set is refreshed for an incremental backup on its own.</summary>
        AutoIncremental
    }
}
