namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVControlViewModel
    {
        /// <summary>Guards the one-time hand-over of the service's backup progress to the Hyper-V backup tab.</summary>
        public static readonly object signleTonLockObj = new object();
    }
}
