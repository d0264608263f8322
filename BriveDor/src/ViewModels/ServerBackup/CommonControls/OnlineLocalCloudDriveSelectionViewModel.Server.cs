namespace BriveDor.ViewModels.ServerBackup.CommonControls
{
    public partial class OnlineLocalCloudDriveSelectionViewModel
    {
        /// <summary>The SQL Server whose backup the destination is chosen for.</summary>
        public string SqlServerNameBackup { get; set; }
    }
}
