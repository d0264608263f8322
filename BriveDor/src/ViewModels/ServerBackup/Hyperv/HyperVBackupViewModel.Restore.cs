namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVBackupViewModel
    {
        /// <summary>Set while this Hyper-V backup listens to the service's backup progress.</summary>
        public bool IsHypervBackupProgressSubScribed { get; set; }
    }
}
