namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using BriveDor.ViewModels.ServerBackup.CommonControls;
    using IDComponent.Utility;
    using Vim25Api;
    using VmwareBackup;

    /// <summary>
    /// The VMware backup tab below its view: signs in to the host, lists its VMs (those of the
    /// saved set ticked) and asks the service to back up the ticked ones. Whether a run is full or
    /// incremental is the engine's choice (Vmware.Vm_backup: incremental once every disk has a
    /// change id from an earlier run), so the same request serves both.
    /// </summary>
    public partial class VMwareBackupViewModel : ServerBackupDestinationViewModel
    {
        private string hostIP = string.Empty, hostUser = string.Empty, hostPassword = string.Empty, hostPort = "443";

        /// <summary>Raised when the list of VMs is ready for the tree.</summary>
        public event Action AddChildrenToTreeView;

        public VMwareBackupViewModel() => OnlineLocalCloudDriveSelectionVM = new OnlineLocalCloudDriveSelectionViewModel(null);

        public bool VMWareLocalBackupOnly
        {
            get { return IsLocalBackupOnly; }
            set { IsLocalBackupOnly = value; }
        }

        public bool VMWareExpressBackupOnly
        {
            get { return IsBrivedorExpressCloudBackup; }
            set { IsBrivedorExpressCloudBackup = value; }
        }

        /// <summary>The signed-in host's version, e.g. "7.0.3".</summary>
        public string HostVersion { get; private set; } = string.Empty;

        /// <summary>Standalone (ESXi) or Cluster (vCenter).</summary>
        public Util.VMwareHostType HostType { get; private set; } = Util.VMwareHostType.Standalone;

        /// <summary>The host's VMs, by name, with the VM's moref.</summary>
        public SortedDictionary<string, string> HostVirtualMachines { get; } = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Names of the VMs ticked for backup.</summary>
        public List<string> CheckedVMs { get; } = new List<string>();

        /// <summary>Only VMs whose name holds this text are shown; empty shows all.</summary>
        public string VMWareSearchText { get; set; } = string.Empty;

        /// <summary>The set a backup of this host goes to, as the saved set is looked up.</summary>
        public string BackupSetName
        {
            get { return Constants.VMWARE_BKPSET + "(" + hostIP + ")" + BackupSetSuffix; }
        }

        /// <summary>
        /// Signs in to the host (ESXi or vCenter); on success lists its VMs. A refused sign-in
        /// (e.g. a wrong password) returns false with the host's message in error.
        /// </summary>
        public bool ConnectToHost(string ip, string user, string password, string port, out string error)
        {
            error = string.Empty;
            Vmware vmware = new Vmware();
            VimService service = null;
            ServiceContent content = null;
            VMWARETYPE vmType = VMWARETYPE.NONE;
            if (!vmware.GetVmwareServiceInsance(ip, user, password, port, ref service, ref content, ref error, ref vmType) || content == null)
            {
                ObjUtil.Write_UITrace("VMwareBackupViewModel.ConnectToHost: " + ip + ": " + error);
                return false;
            }
            HostVersion = content.about?.version ?? string.Empty;
            HostType = vmType == VMWARETYPE.VCENTER ? Util.VMwareHostType.Cluster : Util.VMwareHostType.Standalone;
            vmware.CloseVmwareSession(service, content);
            hostIP = ip;
            hostUser = user;
            hostPassword = password;
            hostPort = port;
            LoadHostVirtualMachines();
            return true;
        }

        /// <summary>Lists the host's VMs and ticks those the saved set of the chosen destination holds.</summary>
        public void LoadHostVirtualMachines()
        {
            HostVirtualMachines.Clear();
            CheckedVMs.Clear();
            if (string.IsNullOrEmpty(hostIP))
            {
                return;
            }
            foreach (DictionaryEntry vm in new Vmware().CLONE_MOREF_all(hostIP, hostUser, hostPassword, hostPort, null, null))
            {
                HostVirtualMachines[(string)vm.Key] = (string)vm.Value;
            }
            try
            {
                CheckedVMs.AddRange(ObjUtil.GetVMwareBackupsetContent(SignedInUserName, BackupSetName)
                    .Where(v => v.VMIP == hostIP && HostVirtualMachines.ContainsKey(v.VMName)).Select(v => v.VMName));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("VMwareBackupViewModel.LoadHostVirtualMachines: saved set unread: " + ex.Message);
            }
            AddChildrenToTreeView?.Invoke();
        }

        /// <summary>The listed VMs that the search text matches.</summary>
        public List<string> GetShownVirtualMachines()
        {
            return HostVirtualMachines.Keys.Where(n => string.IsNullOrEmpty(VMWareSearchText) || n.IndexOf(VMWareSearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>Online backup chosen: the VMs of that set are ticked.</summary>
        public void ConfigureOnlinebackupControls(object sender, EventArgs e)
        {
            ConfigureOnlineBackupControls(sender, e);
            LoadHostVirtualMachines();
        }

        /// <summary>Local backup chosen: the VMs of that set are ticked.</summary>
        public void ConfigureLocalCloudbackupControls(object sender, EventArgs e)
        {
            ConfigureLocalCloudDriveControls(sender, e);
            LoadHostVirtualMachines();
        }

        /// <summary>
        /// Asks the service to back up the ticked VMs of the signed-in host; the set holds one line
        /// per VM, "ip|name|size|vmx path|backup path", as GetVMwareBackupsetContent reads it back, then
        /// the host's sign-in that the service's VMware job needs: "|user|password (EncryptPwd)|port".
        /// A local backup without a drive, or nothing ticked, is refused.
        /// </summary>
        public bool BackupNow()
        {
            if (CheckedVMs.Count == 0 || !HasDestination())
            {
                ObjUtil.Write_UITrace("VMwareBackupViewModel.BackupNow: no VM ticked or no destination drive chosen");
                return false;
            }
            List<string> items = CheckedVMs.Select(vm => string.Join("|", hostIP, vm, string.Empty, string.Empty, BackupDestination, hostUser, Util.EncryptPwd(hostPassword), hostPort)).ToList();
            IsProgressTabVisible = StartBackup(BackupSetName, BackupSetType.VMware, items);
            return IsProgressTabVisible;
        }
    }
}
