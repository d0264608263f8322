namespace IDComponent.Deduplication.DBReplication
{
    /// <summary>
    /// What DbReplicationManager does with the local copy of the server's index.
    /// </summary>
    public enum ServerDbOperations
    {
        /// <summary>Rebuild the local index of every account from the server.</summary>
        DBReset,
        /// <summary>Rebuild only the accounts that have no local index yet.</summary>
        CheckSync
    }
}
