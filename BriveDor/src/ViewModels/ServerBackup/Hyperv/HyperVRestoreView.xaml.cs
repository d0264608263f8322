/*
 * Runs a Hyper-V restore wizard. The pages are an initial page that picks a local or cloud source,
 * a cloud page, Step1 that picks the restore target (Hyper-V Manager or a virtual-disk folder),
 * Step2 that lists VM and backup-set rows with options, and a progress tab. Each page is shown by
 * a visibility flag; ShowOnlyStep, ExecuteNext and ExecuteBack move between pages by clearing and
 * setting these flags. The Next and Back commands decide whether they are enabled from those same
 * flags, so setters that feed that decision call UpdateCommandStates. The wizard runs in a modal
 * popup window that later steps close through the stored window reference. Tree contents are
 * rebuilt on the UI thread through a captured SynchronizationContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using IDComponent.Utility;
using IDComponent.AdvanceBackup.HyperV;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.Settings;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using TreeControls.Tree;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModels.BaseViewModel, ITreeModel
    {
        public event SnapShotViewHandler SnapShotViewClosed;
        public event SnapShotViewHandler SnapShotViewOpened;
        public event GridViewResetHandler GridViewReset;
        public event GridViewColumnWidthHandler GridViewColumnWidth;
        public event Action TreeDataLoaded;
        /// <summary>
        /// Backing fields for the restore options on Step2; their setters only notify when the
        /// value actually changes.
        /// </summary>
        private bool _overwriteExistingVMs;
        private PowerAction _selectedPowerAction;
        private string _restoreDiskPath;
        private bool _powerOnAfterRestore;

        // UI / steps and mode
        private BriveDor.ViewModels.ServerBackup.CommonControls.ServerBackupProgressViewModel _hyperVRestoreProgressInstance;
        private bool _isCloudRestoreStepVisible;
        private bool _isHyperVRestoreDataLoading;
        /// <summary>
        /// Count of VM searches still running; IsSelectedVMsQuerying is true while this is above
        /// zero.
        /// </summary>
        private int _activeSearchCount;

        // Commands
        private IDUserControlLib.ViewModels.Commands.RelayCommand _nextCommand;
        private IDUserControlLib.ViewModels.Commands.RelayCommand _backCommand;
        private IDUserControlLib.ViewModels.Commands.RelayCommand _showHypervpopupCommand;
        private IDUserControlLib.ViewModels.Commands.RelayCommand _closeHypervPopupCommand;
        /// <summary>
        /// The Next, Back, show-popup and close-popup commands are created lazily by their getters;
        /// UpdateCommandStates only re-queries the Next and Back instances that already exist.
        /// </summary>
        public IDUserControlLib.ViewModels.Commands.RelayCommand BrowseRestorePathCommand { get; private set; }

        public ObservableCollection<string> AvailableTargetNames
        {
            get => _availableTargetNames;
            set { if (_availableTargetNames != value) { _availableTargetNames = value; RaisePropertyChanged(nameof(AvailableTargetNames)); } }
        }
        public event IsRestoreTreeLoadComplete IsRestoreTreeLoadCompleted;
        public event IsRestoreTreeAnyItemIsChecked IsRestoreTreeAnyItemIsCheckedEvent;
        public IDUserControlLib.ViewModels.Commands.RelayCommand OnHelpHyperVRestoreCommand { get; private set; }

        public IDUserControlLib.ViewModels.Commands.RelayCommand SnapShotsCommand { get; set; }
        public IDUserControlLib.ViewModels.Commands.RelayCommand BackupSetFileBrowserCommand { get; set; }
        public IDUserControlLib.ViewModels.Commands.RelayCommand CloudRestoreCommand { get; set; }
        public IDUserControlLib.ViewModels.Commands.RelayCommand HyperVRestoreNowCommand { get; set; }
        public IDUserControlLib.ViewModels.Commands.RelayCommand HyperVLocalRestoreNowCommand { get; set; }
        /// <summary>
        /// Background workers for the normal and express restore paths.
        /// </summary>
        BackgroundWorker bgwHyperVRestore;
        BackgroundWorker bgwHyperVRestoreExpress;
        private bool isVMAuthListCompleted = false;
        private BriveDor.Views.Windows.Server_Backup.HyperV.HyperVRestoreWindow hypervRestoreWindow;

        public string RestoreDiskExtension
        {
            get => _restoreDiskExtension;
            set { if (_restoreDiskExtension != value) { _restoreDiskExtension = value; RaisePropertyChanged(nameof(RestoreDiskExtension)); } }
        }
        /// <summary>
        /// Rebuilds the restore tree. Both calls use uiContext.Send, which runs them on the UI
        /// thread and blocks until they finish, so the old items are cleared before UpdateTreeView
        /// starts. uiContext must be captured before this runs. Any exception is written to the UI
        /// trace and not rethrown.
        /// </summary>
        public void InitializeTreeContents()
        {
            try
            {
                // Items are cleared only when the tree exists and has at least one item; a null or
                // empty tree goes straight to UpdateTreeView.
                if (_treeList1 != null && _treeList1.Items.Count > 0)
                {
                    uiContext.Send(x => _treeList1.ClearItems(), null);
                }
                uiContext.Send(x => UpdateTreeView(), null);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in HyperVRestoreVM.InitializeTreeContents: " + ex.Message);
            }
        }
        public bool IsRestoreGridEnabled
        {
            get { return _isRestoreGridEnabled; }
            set
            {
                if (_isRestoreGridEnabled != value)
                {
                    _isRestoreGridEnabled = value;
                    RaisePropertyChanged(nameof(IsRestoreGridEnabled));
                }
            }
        }
        public bool IsHyperVRestoreDataLoading
        {
            get { return _isHyperVRestoreDataLoading; }
            set
            {
                if (_isHyperVRestoreDataLoading != value)
                {
                    _isHyperVRestoreDataLoading = value;
                    RaisePropertyChanged(nameof(IsHyperVRestoreDataLoading));
                }
            }
        }

        /// <summary>
        /// Visibility of the cloud source page. CanExecuteNext and ExecuteNext both read this flag,
        /// so a change re-queries the Next and Back commands.
        /// </summary>
        public bool IsCloudRestoreStepVisible
        {
            get { return _isCloudRestoreStepVisible; }
            set
            {
                if (_isCloudRestoreStepVisible != value)
                {
                    _isCloudRestoreStepVisible = value;
                    RaisePropertyChanged(nameof(IsCloudRestoreStepVisible));
                    UpdateCommandStates();
                }
            }
        }

        /// <summary>
        /// Derived from _activeSearchCount, for example 2 running searches gives true and 0 gives
        /// false. CanExecuteNext reads _isQueryingSelectedVMs, not this property.
        /// </summary>
        public bool IsSelectedVMsQuerying => _activeSearchCount > 0;


        private RestoreGridViewModel _restoreTree;
        private bool _isTreeLoading;
        private List<VMBackupInfo> _hyperVRestoreVMDetails;
        public TreeList _treeList;
        private RestoreCommonHeaderGrid restoreCommonHeaderVM;
        private bool _isInitializing = false;
        private bool _isStep1Visible;
        private bool __isStep2Visible;

        /// <summary>
        /// Utility object whose Write_UITrace is used for error logging.
        /// </summary>
        Util objUtil = new Util();

        private bool _isHyperManagerRestoreSelected;
        private bool _isVirtualDiskRestoreSelected;

        /// <summary>
        /// Starts in Hyper-V Manager mode, so ValidateStep1 passes without a disk path until the
        /// user switches to virtual-disk mode.
        /// </summary>
        private RestoreTargetMode _restoreMode = RestoreTargetMode.HyperVManager;



        /// <summary>
        /// Auth list type used for the restore tree; defaults to the Hyper-V backup list.
        /// </summary>
        public AuthListType RestoreTreeType = AuthListType.HYPERV_BACKUP;
        /// <summary>
        /// Context used to marshal tree updates onto the UI thread in InitializeTreeContents.
        /// </summary>
        System.Threading.SynchronizationContext uiContext;

        private bool _nextButtonEnabled;
        private bool _isRestoreProgressTabVisible;
        private ObservableCollection<ComboBoxItemDeviceID> _streamingRestoreMachineList;
        public TreeList _treeList1;

        private BriveDor.ViewModels.EVSOperations.AuthList _authList;
        private DateTime HyperVstartTime;
        public bool HyperVRestoreisFinished;
        private bool isProgressTabVisible = false;
        private bool isHyperVRestorePregressTextVisible = true;
        private bool _isAnyItemChecked;
        private VmSnapShotViewModel restoreSnapShotHeaderVM;
        private bool isStreamingExpressRestore = false;
        private string _hyperVBackupSetFolder;
        private ObservableCollection<VMWareVirtualMachinesModel> _hyperVTreeRestoreData;
        private ComboBoxItemDeviceID selectedMachine;
        
        public bool isSelectedMachine = false;
        private bool isSnapshotViewVisible = false;

        /// <summary>
        /// Message text explaining that a chosen folder could not be reached.
        /// </summary>
        private const string HyperVFolderNotAccessibleReason = "The folder cannot be accessed. For a network path, check that the share is reachable and that you are connected to it with valid credentials, then select the folder again.";
        private int subscriptionCount;
        private BriveDor.ViewModels.EVSOperations.AuthList _authlist;

        private System.Windows.Window _hypervPopupWindow;

        /// <summary>
        /// One enum field backs both IsRestoreFromLocal and IsRestoreFromCloud, so at most one of
        /// them can be true at a time.
        /// </summary>
        private HyperVRestoreViewModel.RestoreSourceMode _restoreSourceMode;



        public ObservableCollection<VMNameRow> VMNameRows
        {
            get => _vmNameRows;
            set { if (_vmNameRows != value) { _vmNameRows = value; RaisePropertyChanged(nameof(VMNameRows)); } }
        }




        public bool OverwriteExistingVMs
        {
            get => _overwriteExistingVMs;
            set { if (_overwriteExistingVMs != value) { _overwriteExistingVMs = value; RaisePropertyChanged(nameof(OverwriteExistingVMs)); } }
        }

        /// <summary>What to do after restore.</summary>
        public PowerAction SelectedPowerAction
        {
            get => _selectedPowerAction;
            set { if (_selectedPowerAction != value) { _selectedPowerAction = value; RaisePropertyChanged(nameof(SelectedPowerAction)); } }
        }

        /// <summary>
        /// Target folder for a virtual-disk restore. ValidateStep1 checks it, and so does the
        /// restore button state.
        /// </summary>
        public string RestoreDiskPath
        {
            get => _restoreDiskPath;
            set
            {
                // An unchanged value returns early, so no notifications or re-evaluations are
                // raised.
                if (_restoreDiskPath == value) return;
                _restoreDiskPath = value;
                RaisePropertyChanged(nameof(RestoreDiskPath));
                // Next's enabled state depends on ValidateStep1, which reads this path, so the
                // commands are re-queried before the restore button is re-evaluated.
                UpdateCommandStates();
                EvaluateIsHyperVRestoreButtonEnabled();
            }
        }

        public bool PowerOnAfterRestore
        {
            get => _powerOnAfterRestore;
            set { if (_powerOnAfterRestore != value) { _powerOnAfterRestore = value; RaisePropertyChanged(nameof(PowerOnAfterRestore)); } }
        }


        public BriveDor.ViewModels.ServerBackup.CommonControls.ServerBackupProgressViewModel HyperVRestoreProgressInstance
        {
            get { return _hyperVRestoreProgressInstance; }
            set
            {
                if (_hyperVRestoreProgressInstance == value)
                    return;

                _hyperVRestoreProgressInstance = value;
                RaisePropertyChanged(nameof(HyperVRestoreProgressInstance));
            }
        }

        /// <summary>
        /// Lazily created on first access. ExecuteNext performs the step change and CanExecuteNext
        /// decides whether the button is enabled.
        /// </summary>
        public System.Windows.Input.ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(
                        _ => ExecuteNext(),
                        _ => CanExecuteNext()
                    );
                }
                return _nextCommand;
            }
        }

        public System.Windows.Input.ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(
                        _ => ExecuteBack(),
                        _ => CanExecuteBack()
                    );
                }
                return _backCommand;
            }
        }


        /// <summary>
        /// Decides Next's enabled state from the visible page, checking pages in order: the initial
        /// page, then Step1, then Step2. On the initial page a source radio must be chosen. On
        /// Step1 the target must validate and no selected-VM query may be running. Step2 is always
        /// allowed. Every other combination of flags returns false.
        /// </summary>
        private bool CanExecuteNext()
        {
            // Initial page and Cloud page: must check a radio
            if (IsInitialStepVisible)
                return IsRestoreFromLocal || IsRestoreFromCloud;          // Local OR Cloud

            // Step1 page
            if (IsStep1Visible)
                return ValidateStep1() && !_isQueryingSelectedVMs;

            // Step2 page
            if (IsStep2Visible)
                return true;                       // always enabled

            return false;
        }

        /// <summary>
        /// Back is disabled only while the initial page is visible. When no page is visible at all,
        /// Back is still enabled.
        /// </summary>
        private bool CanExecuteBack()
        {
            // Never on very first page
            return !IsInitialStepVisible;
        }

        /// <summary>
        /// Returns true for Hyper-V Manager mode. For virtual-disk mode it returns true only when
        /// the path is not blank and Directory.Exists confirms it. For example, a path of "   "
        /// fails before the file system is touched. A folder that no longer exists, or any
        /// exception while checking, gives false, and the exception is logged. Any other
        /// RestoreMode value returns false.
        /// </summary>
        private bool ValidateStep1()
        {
            // If they've chosen Virtual Disk mode, require a valid path
            if (IsVirtualDiskRestoreSelected)
            {
                if (string.IsNullOrWhiteSpace(RestoreDiskPath))
                    return false;

                // Also verify the directory exists
                try
                {
                    if (!System.IO.Directory.Exists(RestoreDiskPath))
                        return false;
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_UITrace(
                        "HyperVRestoreViewModel.ValidateStep1 - unable to check restore path " +
                        RestoreDiskPath + " : " + ex.Message);
                    return false;
                }
            }

            // Once you've got a valid path (or chosen HyperVManager mode),
            // you can proceed to the next step
            if (IsHyperManagerRestoreSelected || IsVirtualDiskRestoreSelected)
                return true;

            return false;
        }
        /// <summary>
        /// Clears all four page flags first, then sets exactly one. An unrecognised step name falls
        /// back to the initial page. The progress-tab flag is not changed here.
        /// </summary>
        private void ShowOnlyStep(string step)
        {
            IsInitialStepVisible = false;
            IsCloudRestoreStepVisible = false;
            IsStep1Visible = false;
            IsStep2Visible = false;

            switch (step)
            {
                case "Initial":
                    IsInitialStepVisible = true;
                    break;
                case "Cloud":
                    IsCloudRestoreStepVisible = true;
                    break;
                case "Step1":
                    IsStep1Visible = true;
                    break;
                case "Step2":
                    IsStep2Visible = true;
                    break;

                default:
                    IsInitialStepVisible = true;
                    break;
            }
        }





        /// <summary>
        /// Setting the mode also raises the two derived Is...Selected properties, since they are
        /// computed from it, and re-evaluates the restore button, which depends on the mode.
        /// </summary>
        public RestoreTargetMode RestoreMode
        {
            get => _restoreMode;
            set
            {
                if (_restoreMode == value)
                    return;
                _restoreMode = value;

                RaisePropertyChanged(nameof(RestoreMode));
                RaisePropertyChanged(nameof(IsHyperManagerRestoreSelected));
                RaisePropertyChanged(nameof(IsVirtualDiskRestoreSelected));
                EvaluateIsHyperVRestoreButtonEnabled();
            }
        }

        public bool IsHyperManagerRestoreSelected
        {
            get { return RestoreMode == RestoreTargetMode.HyperVManager; }
        }

        public bool IsVirtualDiskRestoreSelected
        {
            get { return RestoreMode == RestoreTargetMode.VirtualDisk; }
        }

        /// <summary>
        /// Visibility of the first restore step.  Used to toggle step visibility when
        /// switching between different restore pages.
        /// </summary>
        public bool IsStep1Visible
        {
            get { return _isStep1Visible; }
            set
            {
                if (_isStep1Visible != value)
                {
                    _isStep1Visible = value;
                    RaisePropertyChanged(nameof(IsStep1Visible));
                }
            }
        }
		
        public bool IsStep2Visible
        {
            get { return __isStep2Visible; }
            set
            {
                if (__isStep2Visible != value)
                {
                    __isStep2Visible = value;
                    RaisePropertyChanged(nameof(IsStep2Visible));
                }
            }
        }
        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                if (_nextButtonEnabled != value)
                {
                    _nextButtonEnabled = value;
                    RaisePropertyChanged(nameof(NextButtonEnabled));
                }
            }
        }

        public bool IsRestoreProgressTabVisible
        {
            get => _isRestoreProgressTabVisible;
            set
            {
                if (_isRestoreProgressTabVisible != value)
                {
                    _isRestoreProgressTabVisible = value;
                    RaisePropertyChanged(nameof(IsRestoreProgressTabVisible));
                    UpdateCommandStates();
                }
            }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the same list is assigned again.
        /// </summary>
        public ObservableCollection<ComboBoxItemDeviceID> StreamingRestoreMachineList
        {
            get { return _streamingRestoreMachineList; }
            set
            {
                _streamingRestoreMachineList = value;
                RaisePropertyChanged(nameof(StreamingRestoreMachineList));
            }
        }


        /// <summary>
        /// Radio-style setter: false is ignored, so when the Local radio is checked, this radio
        /// unchecking itself does not clear the source. Setting true switches the shared source
        /// field, notifies both radio properties and re-queries the commands.
        /// </summary>
        public bool IsRestoreFromCloud
        {
            get { return _restoreSourceMode == RestoreSourceMode.Cloud; }
            set
            {
                if (!value) return;
                if (_restoreSourceMode == RestoreSourceMode.Cloud) return;

                _restoreSourceMode = RestoreSourceMode.Cloud;
                RaisePropertyChanged(nameof(IsRestoreFromCloud));
                RaisePropertyChanged(nameof(IsRestoreFromLocal));
                UpdateCommandStates();
            }
        }

        /// <summary>
        /// Mirror of IsRestoreFromCloud. Only true is acted on, and both properties are raised
        /// because the shared enum changes both of their values.
        /// </summary>
        public bool IsRestoreFromLocal
        {
            get { return _restoreSourceMode == RestoreSourceMode.Local; }
            set
            {
                if (!value) return;
                if (_restoreSourceMode == RestoreSourceMode.Local) return;

                _restoreSourceMode = RestoreSourceMode.Local;
                RaisePropertyChanged(nameof(IsRestoreFromLocal));
                RaisePropertyChanged(nameof(IsRestoreFromCloud));
                UpdateCommandStates();
            }
        }



        public bool IsDedupServerUser
        {
            get
            {
                return _isDedupServerUser;
            }
            set
            {
                if (_isDedupServerUser != value)
                {
                    _isDedupServerUser = value;
                    RaisePropertyChanged(nameof(IsDedupServerUser));
                }
            }
        }

        public AuthListType RestoreType { get; set; }

        /// <summary>
        /// AuthListSelectedVms and SearchSelectedVms both return the same _selectedVms list object,
        /// so a change made through one is visible through the other.
        /// </summary>
        public List<string> AuthListSelectedVms { get { return _selectedVms; } }
        public List<string> SearchSelectedVms { get { return _selectedVms; } }



        /// <summary>
        /// Exposes the queue object itself, so callers can enqueue and dequeue root folders
        /// directly.
        /// </summary>
        public Queue<string> RootFoldersToQueryVms { get { return _rootFoldersToQueryVms; } }

        private bool _isRestoreFromCloud;
        private bool _isQueryingSelectedVMs = false;


        private bool _isRestoreFromLocal;
        private bool _isDedupServerUser;

        private bool _hyperVSelectAllChecked;

        /// <summary>
        /// Toggling select-all pushes the new value into every row through SetHypervSelectAllTrue
        /// before the property change is raised.
        /// </summary>
        public bool HyperVSelectAllChecked
        {
            get { return _hyperVSelectAllChecked; }
            set
            {
                if (_hyperVSelectAllChecked != value)
                {
                    _hyperVSelectAllChecked = value;
                    SetHypervSelectAllTrue(value);
                    RaisePropertyChanged(nameof(HyperVSelectAllChecked));
                }
            }
        }


        /// <summary>
        /// Sets Ischecked on each entry in HyperVRestoreVMDetails; the list must be assigned before
        /// this is called.
        /// </summary>
        public void SetHypervSelectAllTrue(bool val)
        {
            foreach (var item in HyperVRestoreVMDetails)
            {
                item.Ischecked = val;
            }
        }



        /// <summary>
        /// The command parameter is the owner window; CanExecuteShowHyperVpopup enables the command
        /// only when the parameter is a Window.
        /// </summary>
        public System.Windows.Input.ICommand ShowHyperVpopupCommand
        {
            get
            {
                if (_showHypervpopupCommand == null)
                {
                    _showHypervpopupCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(
                        window => ExecuteShowHyperVpopup(window),
                        window => CanExecuteShowHyperVpopup(window)
                    );
                }
                return _showHypervpopupCommand;
            }
        }

        private bool CanExecuteShowHyperVpopup(object parameter)
        {
            if(parameter is System.Windows.Window)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CanExecuteCloseHyperVPopupCommand()
        {
            return true;
        }

        public System.Windows.Input.ICommand CloseHyperVPopupCommand
        {
            get
            {
                if (_closeHypervPopupCommand == null)
                {
                    _closeHypervPopupCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(
                        _ => ExecuteCloseHyperVPopup(),
                        _ => CanExecuteCloseHyperVPopupCommand()
                    );
                }
                return _closeHypervPopupCommand;
            }
        }

        /// <summary>
        /// Advances the wizard. The checks run in order and the first match wins. With no page
        /// visible, the wizard returns to the initial page. From the initial or cloud page with
        /// Local not chosen, it starts loading the selected VMs and shows Step1. From Step1, or
        /// from the initial page with Local chosen, it goes to Step2. So a local restore skips
        /// Step1, and passes ValidateStep1 through the default Hyper-V Manager mode.
        /// </summary>
        private void ExecuteNext()
        {
            // no step visible → back to Initial
            if (!IsInitialStepVisible && !IsCloudRestoreStepVisible && !IsStep1Visible && !IsStep2Visible)
            {
                ShowOnlyStep("Initial");
                return;
            }

            // from Initial → Step1 for cloud
            if (IsInitialStepVisible && !IsRestoreFromLocal)
            {
                // GetSelectedVirtualMachinesAsync is called without waiting on its result, so
                // Step1 appears immediately while the VM list loads.
                GetSelectedVirtualMachinesAsync();
                ShowOnlyStep("Step1");
                return;
            }
            // from Cloud → same
            if (IsCloudRestoreStepVisible && !IsRestoreFromLocal)
            {
                GetSelectedVirtualMachinesAsync();
                ShowOnlyStep("Step1");
                return;
            }

            // from Step1 → Step2
            if (IsStep1Visible || (IsInitialStepVisible && IsRestoreFromLocal))
            {
                // This re-validates even though CanExecuteNext already checked, because the
                // initial-page path into Step2 reaches here without that check.
                if (!ValidateStep1()) return;
                // The loading flag is raised before the Step2 rows start building, so Step2 shows
                // in its loading state when it appears.
                IsHyperVRestoreDataLoading = true;

                // kick off building the VM/backup-set rows + options
                 BuildStep2RowsAndOptionsAsync();

                ShowOnlyStep("Step2");
                return;
            }

            if (IsStep2Visible)
            {
                IsStep2Visible = true;
                return;
            }
        }


        /// <summary>
        /// Steps the wizard backwards, again checking in order with the first match winning. The
        /// progress tab clears every page flag, which leaves no page visible; ExecuteNext treats
        /// that as a return to the initial page. Step2 goes back to Step1. Step1 and the cloud page
        /// close the popup and show the initial page.
        /// </summary>
        private void ExecuteBack()
        {
            Action ClearAllSteps = () =>
            {
                IsInitialStepVisible = false;
                IsCloudRestoreStepVisible = false;
                IsStep1Visible = false;
                IsStep2Visible = false;
                IsRestoreProgressTabVisible = false;
            };

            // Progress -> start over
            if (IsRestoreProgressTabVisible) { ClearAllSteps(); return; }

            // Step2 -> Step1 (or close the popup for a local streaming restore)
            if (IsStep2Visible)
            {
                ClearAllSteps();
                // For a local streaming express restore there is no Step1 to go back to. The
                // restore button is disabled and the popup is closed on the UI dispatcher instead,
                // and closing resets the wizard to the initial page.
                if (IsRestoreFromLocal && IsStreamingExpressRestore)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsHyperVRestoreButtonEnabled = false;
                        CloseHyperVPopupCommand.Execute(null);
                    });
                    return;           
                }
                IsStep1Visible = true;
                return;
            }

            // Step1 or Cloud -> welcome page
            if (IsStep1Visible || IsCloudRestoreStepVisible)
            {

                ClearAllSteps();
                // The popup reference set by ExecuteShowHyperVpopup is closed and cleared here, so
                // a later open creates a new window.
                _hypervPopupWindow.Close();
                _hypervPopupWindow = null;
                IsInitialStepVisible = true;
                return;
            }
        }
        /// <summary>
        /// Opens the wizard popup modally over the given window. Next is run first when it can
        /// execute, so a chosen source already advances the page flags. For example, Local on the
        /// initial page leads to Step2. The parent is disabled while ShowDialog blocks and is
        /// re-enabled once the popup closes. The window is stored so that Back and Close can close
        /// it.
        /// </summary>
        private void ExecuteShowHyperVpopup(object parameter)
        {
            var parentWindow = parameter as System.Windows.Window;
            if (parentWindow != null)
            {
                if (NextCommand.CanExecute(null))
                {
                    NextCommand.Execute(null);
                }
                var popupWindow = new BriveDor.Views.Windows.Server_Backup.HyperV.HyperVRestoreWindow
                {
                    Owner = parentWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                parentWindow.IsEnabled = false;
                _hypervPopupWindow = popupWindow;
                popupWindow.ShowDialog();
                parentWindow.IsEnabled = true;
            }
        }
        /// <summary>
        /// Resets the wizard to the initial page and hides the progress tab, then closes and
        /// forgets the popup. It relies on _hypervPopupWindow having been set by
        /// ExecuteShowHyperVpopup.
        /// </summary>
        private void ExecuteCloseHyperVPopup()
        {
            IsInitialStepVisible = true;
            IsCloudRestoreStepVisible = false;
            IsStep1Visible = false;
            IsStep2Visible = false;
            IsRestoreProgressTabVisible = false;
            _hypervPopupWindow.Close();
            _hypervPopupWindow = null;
        }

        /// <summary>
        /// Returns true and shows an error when any selected path points inside a VM rather than at
        /// the whole VM. Each path is trimmed of slashes, cut at the first ':' and split on '/'.
        /// Only paths whose first segment is one of the two Hyper-V backup folder constants and
        /// that have at least two segments are considered. For example, "&lt;folder&gt;/VM1:2"
        /// gives [&lt;folder&gt;, "VM1"] and passes, while "&lt;folder&gt;/VM1/disk" gives three
        /// segments and is rejected. An empty list returns false with no message.
        /// </summary>
        private bool CheckForPartialHyperVDataSelection(List<string> restoreSets)
        {
            var hasPartialDataSelected =
                restoreSets
                  // strip off any ':rev#' & normalize slashes
                  .Select(path => path.Trim('/').Split(':')[0])
                  // split into segments
                  .Select(trimmed => trimmed.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                  // keep only Hyper-V paths and where there's at least 2 parts
                  .Where(parts => parts.Length >= 2 &&
                        (parts[0] == Constants.HYPV_BKP_LOCAL_FOLDER ||
                         parts[0] == Constants.HYPV_BKP_FOLDER))
                  // group by the VM name (parts[1])
                  .GroupBy(parts => parts[1])
                  // any group that has 3+ segments means we're browsing inside that VM
                  .Any(group => group.Any(parts => parts.Length >= 3));

            // if partial data was selected, show an error message and return true
            if (hasPartialDataSelected)
            {
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMW_PARTIAL_DATA_SELECTED"), PopupType.Danger);
                return true;
            }
            return false;
        }

        #region Command State Management

        /// <summary>
        /// Updates command states to reflect current conditions
        /// </summary>
        private void UpdateCommandStates()
        {
            _nextCommand?.RaiseCanExecuteChanged();
            _backCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Updates button states based on user selections
        /// </summary>
        private void EvaluateIsHyperVRestoreButtonEnabled()
        {
            if(IsVirtualDiskRestoreSelected && !string.IsNullOrEmpty(RestoreDiskPath) || !IsVirtualDiskRestoreSelected)
            {
                IsHyperVRestoreButtonEnabled = true;

            }
            else
            {
                IsHyperVRestoreButtonEnabled = false;
            }
        }

        #endregion

        #region Private Backing Fields
        



        private bool isHyperVRestoreButtonEnabled = false;
        /// <summary>
        /// Visibility of the initial source-selection page. CanExecuteNext and CanExecuteBack both
        /// read it, so a change re-queries the Next and Back commands.
        /// </summary>
        public bool IsInitialStepVisible
        {
            get { return _isInitialStepVisible; }
            set
            {
                if (_isInitialStepVisible != value)
                {
                    _isInitialStepVisible = value;
                    RaisePropertyChanged(nameof(IsInitialStepVisible));
                    UpdateCommandStates();
                }
            }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsHyperVRestoreButtonEnabled
        {
            get { return isHyperVRestoreButtonEnabled; }
            set
            {
                isHyperVRestoreButtonEnabled = value;
                RaisePropertyChanged(nameof(IsHyperVRestoreButtonEnabled));
            }
        }

        #endregion



        private bool isRestoreAsMachine;
        /// <summary>
        /// Mutually exclusive with IsRestoreAsVirtualDisk. Setting true sets the other to false,
        /// and because that false assignment does not reach back, the recursion stops after one
        /// step. Notifications are raised even when the value is unchanged.
        /// </summary>
        public bool IsRestoreAsMachine
        {
            get { return isRestoreAsMachine; }
            set
            {
                isRestoreAsMachine = value;
                RaisePropertyChanged(nameof(IsRestoreAsMachine));
                if (value)
                    IsRestoreAsVirtualDisk = false;
            }
        }

        private bool isRestoreAsVirtualDisk;
        /// <summary>
        /// Mirror of IsRestoreAsMachine: setting true clears IsRestoreAsMachine.
        /// </summary>
        public bool IsRestoreAsVirtualDisk
        {
            get { return isRestoreAsVirtualDisk; }
            set
            {
                isRestoreAsVirtualDisk = value;
                RaisePropertyChanged(nameof(IsRestoreAsVirtualDisk));
                if (value)
                    IsRestoreAsMachine = false;
            }
        }


        private bool isWaterMarkVisible = false;
        /// <summary>
        /// While the tree is loading, any requested value is stored as false, so the watermark
        /// stays hidden until loading ends and the property is set again.
        /// </summary>
        public bool IsWaterMarkVisible
        {
            get { return isWaterMarkVisible; }
            set
            {
                if (IsTreeLoading)
                {
                    isWaterMarkVisible = false;
                }
                else
                {
                    isWaterMarkVisible = value;
                }
                RaisePropertyChanged(nameof(IsWaterMarkVisible));
            }
        }



        public RestoreGridViewModel RestoreTreeVM
        {
            get { return _restoreTree; }
            set
            {
                _restoreTree = value;
                RaisePropertyChanged(nameof(RestoreTreeVM));
            }
        }

        public List<VMBackupInfo> HyperVRestoreVMDetails
        {
            get { return _hyperVRestoreVMDetails; }
            set
            {
                if (_hyperVRestoreVMDetails != value)
                {
                    _hyperVRestoreVMDetails = value;
                    RaisePropertyChanged(nameof(HyperVRestoreVMDetails));
                }
            }
        }



        public RestoreCommonHeaderGrid RestoreCommonHeaderVM
        {
            get { return restoreCommonHeaderVM; }
            set
            {
                restoreCommonHeaderVM = value;
                RaisePropertyChanged(nameof(RestoreCommonHeaderVM));
            }
        }

        /// <summary>
        /// Read-only view of _isInitializing; there is no setter, so it is changed only through the
        /// field.
        /// </summary>
        public bool IsInitializing
        {
            get { return _isInitializing; }
        }

        public bool MachineChangeDueToRefresh { get; set; }
        public bool IsHyperVRestoreProgressSubScribed { get; set; }
        #region Commmand Properties

        public IDUserControlLib.ViewModels.Commands.RelayCommand RefreshDevicesCommand { get; set; }

        #endregion Commmand Properties
    }
}
