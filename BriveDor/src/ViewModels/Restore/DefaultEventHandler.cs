namespace BriveDor.ViewModels.Restore
{
    /// <summary>Handler of an event that carries no data (the search-result header's go back, delete and share).</summary>
    public delegate void DefaultEventHandler();
}
