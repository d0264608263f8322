namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using IDComponent.TCP;

    public partial class VMWareViewModel
    {
        /// <summary>The service's end of a VMware backup run closes the backup tab's progress panel.</summary>
        public void Instance_MessageReceived(object sender, TCPMessage message)
        {
            BackupRestoreResult result = message as BackupRestoreResult;
            if (result != null && result.BackupSetName == VMwareBackupVM.BackupSetName)
            {
                ObjUtil.Write_UITrace("VMware backup of " + result.BackupSetName + " ended: " + (result.Result ? "success" : result.Errors));
                VMwareBackupVM.IsProgressTabVisible = false;
            }
        }
    }
}
