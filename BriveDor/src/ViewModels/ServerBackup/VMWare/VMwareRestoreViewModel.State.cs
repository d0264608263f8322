namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Input;
    using BriveDor.ViewModels.Restore;
    using BriveDor.ViewModels.Utility;
    using IDComponent.Utility;
    using IDUserControlLib.ViewModels.Commands;
    using TreeControls.Tree;
    using VmwareBackup;

    /// <summary>
    /// The VMware restore tab's state: the host it restores to (the VMware screen's sign-in), the
    /// restore source and options, and the run's results.
    /// </summary>
    public partial class VMwareRestoreViewModel
    {
        private Util objUtil { get { return ObjUtil; } }
        private SynchronizationContext uiContext = SynchronizationContext.Current;
        private readonly object _objectRefresh = new object();
        private TreeList _treeList1 = new TreeList();
        private TreeList _treeList { get { return _treeList1; } }
        private BackgroundWorker bgwVMwareRestore;
        private bool bVDDKDownloadRespReceived, bVDDKDownLoadSuccess;
        private bool _isAnyItemChecked, _isCommonHeaderVisible, isSnapshotViewVisible;
        private string _vMWareBackupSetFolder = string.Empty;
        private ObservableCollection<VMWareVirtualMachinesModel> _VMWareTreeRestoreData = new ObservableCollection<VMWareVirtualMachinesModel>();
        private VmSnapShotViewModel rrestoreSnapShotHeaderVM = new VmSnapShotViewModel();
        private ComboBoxItemDeviceID selectedMachine;
        private bool isVMWareRestoreButtonEnabled = true, isRestoreProgressTabVisible, isRestoreProgressTextVisible, nextButtonEnabled;
        private bool isRestoreFromCloud = true, isRestoreFromLocal, isRestoreFromBKPFolder = true, isVSphereRestoreSelected = true, isVirtualDiskRestoreSelected;
        private bool overWriteExistingVM, isHostSelectionVisible, isAnyVMChecked;
        private string selectedEsxiHostForRestore = string.Empty, selectedDataStoreForRestore = string.Empty, vmwareRestoreLabelText = string.Empty;
        private ObservableCollection<string> esxiHostRestoreItems = new ObservableCollection<string>();

        /// <summary>Lower-cased names of the VMs on the host; a new VM may not take one.</summary>
        private List<string> _hostVmNameList = new List<string>();

        private string sVMWareSessionlog = string.Empty;
        private DateTime VMWarestartTime;
        private bool VMWareAnyOneRestoreFail;
        private List<string> VMWareRestoreLogList = new List<string>();
        private List<string> VmwarerestoreVMSuccess = new List<string>();
        private List<string> VMwarerestoreVMFailure = new List<string>();
        private string VMWareTempPath = string.Empty;

        /// <summary>The host's VMs grouped by data center, then by host (backup tree of a vCenter).</summary>
        private Dictionary<string, List<VmwareStreamingClient.VirtualMachineInfo>> VMwDictDataCenter = new Dictionary<string, List<VmwareStreamingClient.VirtualMachineInfo>>();
        private Dictionary<string, List<VmwareStreamingClient.VirtualMachineInfo>> VMwDictVCenter = new Dictionary<string, List<VmwareStreamingClient.VirtualMachineInfo>>();
        private Dictionary<string, List<VMWareViewModel.VMWareVirtualMachineDetails>> VMwDictEsx = new Dictionary<string, List<VMWareViewModel.VMWareVirtualMachineDetails>>();
        public ObservableCollection<VMWareVirtualMachinesModel> VMWareTreeBackupData { get; } = new ObservableCollection<VMWareVirtualMachinesModel>();

        /// <summary>Separator of the names in viminfo.ini values.</summary>
        public string SeparatorHash = ((char)6).ToString();

        public event AddChildrenToTreeViewHandler AddChildrenToTreeView;
        public event GridViewResetHandler GridViewReset;
        public event GridViewColumnWidthHandler GridViewColumnWidth;
        public event IsRestoreTreeLoadComplete IsRestoreTreeLoadCompleted;
        public event IsRestoreTreeAnyItemIsChecked IsRestoreTreeAnyItemIsCheckedEvent;
        public event SnapShotViewHandler SnapShotViewOpened;
        public event SnapShotViewHandler SnapShotViewClosed;

        /// <summary>Tells the service poller to hold while the restore asks the service for the disk kit.</summary>
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;

        /// <summary>Pushes a password to the restore window's PasswordBox, which cannot be bound.</summary>
        public event Action<string> UpdateVMWarePassword;

        /// <summary>Asks the restore window to close.</summary>
        public event Action CloseVMwarePopup;

        public ICommand CloseVMwarePopupCommand
        {
            get { return new RelayCommand(o => CloseVMwarePopup?.Invoke()); }
        }

        // The host the restore goes to is the one the VMware screen signed in to.
        public string VMWareIPAdress
        {
            get { return VMWareViewModel.Instance.VMWareIPAdress; }
            set { VMWareViewModel.Instance.VMWareIPAdress = value; }
        }

        public string VMWareUserName
        {
            get { return VMWareViewModel.Instance.VMWareUserName; }
            set { VMWareViewModel.Instance.VMWareUserName = value; }
        }

        public string VMWarePassword
        {
            get { return VMWareViewModel.Instance.VMWarePassword; }
            set { VMWareViewModel.Instance.VMWarePassword = value; }
        }

        public string VMWarePort
        {
            get { return VMWareViewModel.Instance.VMWarePort; }
            set { VMWareViewModel.Instance.VMWarePort = value; }
        }

        /// <summary>The host's version (6.5 and later take the newer disk tool).</summary>
        public string VMVersion
        {
            get { return VMWareViewModel.Instance.VMwareBackupVM.HostVersion; }
        }

        public Util.VMwareHostType VMwarehostType
        {
            get { return VMWareViewModel.Instance.VMwareBackupVM.HostType; }
        }

        public bool VMWareExpressBackupOnly
        {
            get { return VMWareViewModel.Instance.VMwareBackupVM.VMWareExpressBackupOnly; }
        }

        public bool VMWareLocalBackupOnly
        {
            get { return VMWareViewModel.Instance.VMwareBackupVM.VMWareLocalBackupOnly; }
        }

        public ComboBoxItem SelectedVMWareIP { get; set; }

        /// <summary>Name of the folder the VMware backups are kept in (named in the "select folder" message).</summary>
        public string IBIDVMWAREDATA
        {
            get { return Constants.VMWARE_BKP_FOLDER; }
        }

        public StreamingRestoreSettings RestoreSettings { get; set; } = new StreamingRestoreSettings();

        public ObservableCollection<VMDisplayModel> SelectedVMs { get; set; } = new ObservableCollection<VMDisplayModel>();

        public ObservableCollection<ComboBoxItemDeviceID> StreamingRestoreMachineList { get; set; } = new ObservableCollection<ComboBoxItemDeviceID>();

        public bool MachineChangeDueToRefresh { get; set; }

        public AuthListType RestoreType { get; set; } = AuthListType.OnlineTreeview;

        public RestoreCommonHeaderGrid RestoreCommonHeaderVM { get; set; }

        public string VMWareRestoreLabelText
        {
            get { return vmwareRestoreLabelText; }
            set { SetProperty(ref vmwareRestoreLabelText, value); }
        }

        public bool IsVMWareRestoreButtonEnabled
        {
            get { return isVMWareRestoreButtonEnabled; }
            set { SetProperty(ref isVMWareRestoreButtonEnabled, value); }
        }

        public bool IsVMWareRestoreInProgress { get; set; }

        public bool IsRestoreProgressTabVisible
        {
            get { return isRestoreProgressTabVisible; }
            set { SetProperty(ref isRestoreProgressTabVisible, value); }
        }

        public bool IsRestoreProgressTextVisible
        {
            get { return isRestoreProgressTextVisible; }
            set { SetProperty(ref isRestoreProgressTextVisible, value); }
        }

        public bool NextButtonEnabled
        {
            get { return nextButtonEnabled; }
            set { SetProperty(ref nextButtonEnabled, value); }
        }

        /// <summary>Restore from the account (true) or from a local backup folder.</summary>
        public bool IsRestoreFromCloud
        {
            get { return isRestoreFromCloud; }
            set { SetProperty(ref isRestoreFromCloud, value); IsRestoreFromLocal = !value; }
        }

        public bool IsRestoreFromLocal
        {
            get { return isRestoreFromLocal; }
            set { SetProperty(ref isRestoreFromLocal, value); }
        }

        /// <summary>The local folder holds streamed backups (backup.ini per VM) rather than the two-step copies.</summary>
        public bool IsRestoreFromBKPFolder
        {
            get { return isRestoreFromBKPFolder; }
            set { SetProperty(ref isRestoreFromBKPFolder, value); }
        }

        /// <summary>Restore the VMs to the host (true) or only their disk files.</summary>
        public bool IsVSphereRestoreSelected
        {
            get { return isVSphereRestoreSelected; }
            set { SetProperty(ref isVSphereRestoreSelected, value); IsVirtualDiskRestoreSelected = !value; }
        }

        public bool IsVirtualDiskRestoreSelected
        {
            get { return isVirtualDiskRestoreSelected; }
            set { SetProperty(ref isVirtualDiskRestoreSelected, value); }
        }

        /// <summary>Restore over the VM itself (true) or as a new VM named in SelectedVMs.</summary>
        public bool OverWriteExistingVM
        {
            get { return overWriteExistingVM; }
            set
            {
                SetProperty(ref overWriteExistingVM, value);
                RestoreSettings.overWriteExistingVM = value;
                RestoreSettings.powerOffAndContinue = value;
                foreach (VMDisplayModel vm in SelectedVMs)
                {
                    vm.IsNewVM = !value;
                }
            }
        }

        public bool IsHostSelectionVisible
        {
            get { return isHostSelectionVisible; }
            set { SetProperty(ref isHostSelectionVisible, value); }
        }

        public bool IsAnyVMChecked
        {
            get { return isAnyVMChecked; }
            set { SetProperty(ref isAnyVMChecked, value); }
        }

        public ObservableCollection<string> EsxiHostRestoreItems
        {
            get { return esxiHostRestoreItems; }
            set { SetProperty(ref esxiHostRestoreItems, value); }
        }

        public string SelectedEsxiHostForRestore
        {
            get { return selectedEsxiHostForRestore; }
            set { SetProperty(ref selectedEsxiHostForRestore, value); }
        }

        public string SelectedDataStoreForRestore
        {
            get { return selectedDataStoreForRestore; }
            set { SetProperty(ref selectedDataStoreForRestore, value); }
        }

        /// <summary>Writes "3" (stop) or "0" (run) to the user's restore stop file that the engine reads.</summary>
        public void StopRestoreTransfer(bool stop)
        {
            try
            {
                ObjUtil.WriteintoUTF8file(CurrentUserData.AppPath, "restore_term_" + CurrentUserData.Username + ".txt", stop ? "3" : "0", true);
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.StopRestoreTransfer: " + e.Message);
            }
        }

        /// <summary>Shows the restore screen's "working" message.</summary>
        public void ShowProcesssing(string message)
        {
            ViewModelServices.RestoreViewModelService.Instance.RestoreMessageEventExecute(message, true);
        }

        /// <summary>Next is enabled when a VM is ticked (local tree) or any node (cloud tree).</summary>
        public void EvaluateNextButtonEnabledProp()
        {
            NextButtonEnabled = IsRestoreFromCloud ? _treeList1.CheckedNodes.Count > 0 : OnRestoreTreeCheckedChanged();
        }
    }
}
