namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>One dump file row of the SQL restore list: name, size, date and restore status.</summary>
    public class DmpFileDetails
    {
        public string FileName { get; set; }
        public string Size { get; set; }
        public string LastModified { get; set; }
        public string Status { get; set; }
    }
}
