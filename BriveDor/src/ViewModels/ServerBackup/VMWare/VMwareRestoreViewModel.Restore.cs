namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel
    {
        /// <summary>Set while this VMware restore listens to the service's restore progress.</summary>
        public bool isVMWareRestoreProgressSubScribed;

        /// <summary>The progress panel of this VMware restore, filled from the service's restore progress.</summary>
        public CommonControls.ServerBackupProgressViewModel VmwareRestoreProgressInstance { get; set; }
    }
}
