namespace IDComponent.LDB
{
    /// <summary>
    /// Which local database to open: the backup index itself, or the one being rebuilt.
    /// </summary>
    public enum DBOpType
    {
        Open_DB = 0,
        Open_ReindexDB = 1
    }
}
