namespace BrimeRel
{
    /// <summary>Kind of change a continuous-protection watcher saw; the values are those of System.IO.WatcherChangeTypes.</summary>
    public enum CDPChangeType
    {
        Created = 1,
        Deleted = 2,
        Changed = 4,
        Renamed = 8
    }
}
