namespace BriveDor.ViewModels.Restore
{
    /// <summary>Which restore tree a search was started from (online, local or express).</summary>
    public enum SearchType
    {
        Online,
        Local,
        Express
    }
}
