namespace BriveDor.ViewModels.Backup
{
    /// <summary>Which backup's progress panel is shown: online (and favourites), local or express.</summary>
    public enum ProgressVisibility
    {
        Online,
        Local,
        Express
    }
}
