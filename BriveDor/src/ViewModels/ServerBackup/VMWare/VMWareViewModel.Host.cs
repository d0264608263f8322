namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using IDComponent.TCP;

    public partial class VMWareViewModel
    {
        /// <summary>A VM of the host as the backup tree of a vCenter groups it.</summary>
        public struct VMWareVirtualMachineDetails
        {
            public string strDataCentre;
            public string strVMName;
            public string strVMXPath;
            public bool isVmOn;
            public string strMoref;
            public string strVMSize;
            public string strIP;
        }

        /// <summary>The VMs the restore window lists (the restore tab's choice).</summary>
        public System.Collections.ObjectModel.ObservableCollection<VMDisplayModel> SelectedVMs
        {
            get { return VMwareRestoreVM.SelectedVMs; }
        }

        /// <summary>The service's end of a VMware backup run closes the backup tab's progress panel.</summary>
        public void Instance_MessageReceived(object sender, TCPMessage message)
        {
            BackupRestoreResult result = message as BackupRestoreResult;
            if (result != null && result.BackupSetName == VMwareBackupVM.BackupSetName)
            {
                ObjUtil.Write_UITrace("VMware backup of " + result.BackupSetName + " ended: " + (result.Result ? result.Errors : "success"));
                VMwareBackupVM.IsProgressTabVisible = false;
            }
        }
    }
}
