using System;
using System.Collections.Generic;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.TCP;
using IDComponent.AdvanceBackup.HyperV;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>
    /// The Hyper-V backup tab: the VMs of this host in a tick list, where the backup goes, and
    /// the request that asks the service to back up the ticked VMs.
    /// </summary>
    public partial class HyperVBackupViewModel : ServerBackupDestinationViewModel
    {
        public const string HyperVSetName = "IDHyperVBkset";

        private string vmSearchText = string.Empty;
        private readonly HashSet<string> checkedVMs = new HashSet<string>();

        private Action addChildrenToTreeView;
        private bool isVMListLoaded;

        /// <summary>Raised when the VM list is ready for the tree; a view subscribing after that is called at once.</summary>
        public event Action AddChildrenToTreeView
        {
            add { addChildrenToTreeView += value; if (isVMListLoaded) value(); }
            remove { addChildrenToTreeView -= value; }
        }

        public HyperVBackupViewModel()
        {
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => !IsProgressTabVisible);
            HyperVSearchCommand = new RelayCommand(o => addChildrenToTreeView?.Invoke(), o => true);
            RefreshVMListCommand = new RelayCommand(o => LoadVMList(HyperVControlViewModel.Instance), o => true);
        }

        public RelayCommand BackupNowCommand { get; set; }

        /// <summary>Lists the VMs of the host (through control, which may still be under construction), then hands them to the tree.</summary>
        public async void LoadVMList(HyperVControlViewModel control)
        {
            await control.GetHyperVVMList();
            isVMListLoaded = true;
            addChildrenToTreeView?.Invoke();
        }

        /// <summary>Shows again the VMs whose name holds VMSearchText (all when it is empty).</summary>
        public RelayCommand HyperVSearchCommand { get; set; }

        /// <summary>Lists the VMs of the host again.</summary>
        public RelayCommand RefreshVMListCommand { get; set; }

        public string VMSearchText
        {
            get { return vmSearchText; }
            set { vmSearchText = value ?? string.Empty; RaisePropertyChanged("VMSearchText"); }
        }

        /// <summary>The view hooks the online choice under this name.</summary>
        public void ConfigureOnlineCloudDriveBackupControls(object sender, EventArgs e) => ConfigureOnlineBackupControls(sender, e);

        /// <summary>Choosing online backup leaves the side columns as they are.</summary>
        protected override bool ShowsLeftGridForOnlineBackup => false;

        /// <summary>The selection view whose choice was made is kept, so that a rebuilt view shows it again.</summary>
        protected override OnlineLocalCloudDriveSelectionViewModel SelectionOf(object sender) => OnlineLocalCloudDriveSelectionVM = sender as OnlineLocalCloudDriveSelectionViewModel;

        /// <summary>The ticked VMs as the service's Hyper-V set reads them: name '\b' id.</summary>
        public List<string> GetCheckedVMEntries()
        {
            return HyperVControlViewModel.Instance.HyperVVMListDetails.Where(vm => checkedVMs.Contains(vm.VMID)).Select(vm => vm.Name + "\b" + vm.VMID).ToList();
        }

        /// <summary>
        /// Asks the service to back up the ticked VMs to the chosen destination. Nothing ticked, or
        /// a local or express backup without a drive, is refused.
        /// </summary>
        public bool BackupNow()
        {
            List<string> vms = GetCheckedVMEntries();
            if (vms.Count == 0 || !HasDestination())
            {
                ObjUtil.Write_UITrace("HyperVBackupViewModel.BackupNow: no VM ticked or no destination drive chosen");
                return false;
            }
            string setName = HyperVSetName + BackupSetSuffix;
            // the tab hears its job's end, also of a local job that sends no progress before it
            TCPClientOperations.Instance.BackupCompletedMessageReceived -= BackupCompletedMessageReceived;
            TCPClientOperations.Instance.BackupCompletedMessageReceived += BackupCompletedMessageReceived;
            IsProgressTabVisible = StartBackup(setName, BackupSetType.HyperV, vms);
            // The side columns give way to the progress panel while the backup runs.
            RaiseChangeLeftGridSize(IsProgressTabVisible);
            return IsProgressTabVisible;
        }

        /// <summary>Ticks or unticks a VM (by id) for the backup.</summary>
        public void SetVMChecked(string vmId, bool isChecked)
        {
            if (isChecked)
                checkedVMs.Add(vmId);
            else
                checkedVMs.Remove(vmId);
        }

        /// <summary>The VMs of the host whose name holds VMSearchText, by name.</summary>
        public List<VMBackupInfo> GetDisplayedVMs()
        {
            return HyperVControlViewModel.Instance.HyperVVMListDetails
                .Where(vm => vm.Name.IndexOf(VMSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(vm => vm.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
