namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel
    {
        /// <summary>Set while this VMware restore listens to the service's restore progress.</summary>
        public bool isVMWareRestoreProgressSubScribed;
    }
}
