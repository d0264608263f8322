namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMWareViewModel
    {
        /// <summary>Guards the one-time hand-over of the service's backup progress to the VMware backup tab.</summary>
        public static readonly object signleTonLockObj = new object();
    }
}
