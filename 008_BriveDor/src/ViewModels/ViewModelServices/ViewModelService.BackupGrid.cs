namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>ViewModelService members the backup grid and its progress use.</summary>
    public sealed partial class ViewModelService
    {
        /// <summary>Backup progress shown on the main grid: 0 when the progress grid shows, -1 while it is hidden.</summary>
        public int BackupProgressValue { get; set; } = -1;
    }
}
