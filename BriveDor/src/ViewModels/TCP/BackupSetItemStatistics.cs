namespace BriveDor.ViewModels.TCP
{
    /// <summary>Files counted and bytes found under one backup set item.</summary>
    public class BackupSetItemStatistics
    {
        public string Path { get; set; }
        public string Size { get; set; }
        public long Count { get; set; }
    }
}
