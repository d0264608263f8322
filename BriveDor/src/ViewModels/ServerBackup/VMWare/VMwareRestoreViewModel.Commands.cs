namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using BriveDor.ViewModels.ServerBackup.CommonControls;
    using BriveDor.Views.Windows.Server_Backup.VMware;
    using IDUserControlLib.ViewModels.Commands;
    using TreeControls.Tree;
    using VmwareBackup;

    /// <summary>The VMware restore tab's commands: source choice, folder, snapshots, Next (restore window) and Restore.</summary>
    public partial class VMwareRestoreViewModel
    {
        public VMwareRestoreViewModel()
        {
            uiContext = SynchronizationContext.Current;
            // The tree is a WPF control: made on the thread that owns the view.
            uiContext?.Send(x => _treeList1 = new TreeList(), null);
            VmwareRestoreProgressInstance = new ServerBackupProgressViewModel();
            CloudRestoreCommand = new RelayCommand(o =>
            {
                IsRestoreFromCloud = true;
                Instance_TabSelectedStatusReceived(true);
                RefreshCommandExecuteDevice(true);
            });
            LocalRestoreCommand = new RelayCommand(o => IsRestoreFromCloud = false);
            BackupSetFileBrowserCommand = new RelayCommand(BackupSetFileBrowserCommandExecute);
            SnapShotsCommand = new RelayCommand(SnapShotsCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            SnapshotViewCommand = new RelayCommand(o => IsSnapshotViewVisible = true);
            VMWareRestoreNowCommand = new RelayCommand(VMWareRestoreNowCommandExecute);
            VMWareResetLoginDetailsCommand = new RelayCommand(VMWareResetLoginDetailsCommandExecute);
            IsRestoreTreeAnyItemIsCheckedEvent += VMwareStreamingRestore_IsRestoreTreeAnyItemIsCheckedEvent;
            SnapShotViewOpened += Instance_SnapShotViewOpened;
            SnapShotViewClosed += Instance_SnapShotViewClosed;
        }

        public RelayCommand CloudRestoreCommand { get; set; }
        public RelayCommand LocalRestoreCommand { get; set; }
        public RelayCommand BackupSetFileBrowserCommand { get; set; }
        public RelayCommand SnapShotsCommand { get; set; }
        public RelayCommand NextCommand { get; set; }
        /// <summary>Opens the snapshot view (the date is picked, then the tree lists the data of then).</summary>
        public RelayCommand SnapshotViewCommand { get; set; }
        public RelayCommand VMWareRestoreNowCommand { get; set; }
        public RelayCommand VMWareResetLoginDetailsCommand { get; set; }

        /// <summary>
        /// Lists the ticked VMs for the restore window (each restored over itself or, with its new
        /// name, as a new VM), reads the host's VM names (a new VM may not take one) and its ESXi
        /// hosts (vCenter), then opens the window.
        /// </summary>
        private void NextCommandExecute(object o)
        {
            List<string> machines;
            if (IsRestoreFromCloud)
            {
                machines = ExtractVmNamesFromCheckedNodes();
            }
            else if (IsRestoreFromBKPFolder)
            {
                // "server\...\vm" folders: the restore matches the last two parts as "server/vm".
                machines = VMWareTreeRestoreData.SelectMany(n => VMWareVirtualMachinesModel.GetCheckedVmPaths(new ObservableCollection<VMWareVirtualMachinesModel> { n }, ""))
                    .Select(p => string.Join("/", p.Split('\\').Skip(Math.Max(0, p.Split('\\').Length - 2)))).ToList();
            }
            else
            {
                machines = GetVmNameDetails(VMWareTreeRestoreData.SelectMany(n => VMWareVirtualMachinesModel.GetCheckedNodes(n.Children)
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)).Where(l => l.StartsWith("vmdk=")).ToList(), string.Empty, "vmnames")
                    .Select(p => p.Substring(p.LastIndexOf('\\') + 1)).ToList();
            }
            if (machines.Count == 0)
            {
                OnRestoreTreeCheckedChanged(true);
                return;
            }
            SelectedVMs = new ObservableCollection<VMDisplayModel>(machines.Distinct().Select(m => new VMDisplayModel
            {
                MachineName = m,
                NewVMName = m.Substring(m.LastIndexOf('/') + 1),
                IsNewVM = !OverWriteExistingVM
            }));
            RaisePropertyChanged(nameof(SelectedVMs));
            _hostVmNameList = new Vmware().CLONE_MOREF_all(VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort, null, null)
                .Keys.Cast<string>().Select(n => n.ToLower()).ToList();
            IsHostSelectionVisible = VMwarehostType == IDComponent.Utility.Util.VMwareHostType.Cluster;
            if (IsHostSelectionVisible)
            {
                LoadVcenterHostsForRestore();
            }
            new VMwareRestoreWindow { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
        }
    }
}
