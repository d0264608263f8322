/*
 * Drives the restore of Hyper-V virtual machines from a cloud or local backup set. The constructor
 * creates two background workers that share one completion handler, builds the relay commands and
 * subscribes to snapshot-view, tree-check and selection events. It also sets the defaults: restore
 * from cloud, and power off before restore. Initialize_HyperV_RestoreView then picks cloud or
 * local from the user's dedup status and, for cloud, starts the cloud restore command. Cancelling
 * asks for confirmation, then writes trace and marker files and sets HyperVRestoreCancelled;
 * browsing shows a modal folder picker and stores the chosen folder in RestoreDiskPath.
 */
using IDComponent;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.Utility;
using IxteZo;
using IxteZo.RestoreModel;
using IDUserControlLib;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using TreeControls.Tree;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Default file extension for restored virtual disks, kept with its leading dot.
        /// </summary>
        private string _restoreDiskExtension = ".vhdx";
        private ObservableCollection<VMNameRow> _vmNameRows = new ObservableCollection<VMNameRow>();
        private ObservableCollection<string> _availableTargetNames = new ObservableCollection<string>();

        /// <summary>
        /// Selection and naming lists shared across the partial class; none of them is filled in
        /// the code here, so their contents depend on the rest of the class.
        /// </summary>
        private List<string> _selectedVms = new List<string>();
        public List<string> VMExistingNames = new List<string>();
        public List<string> listofvmName = new List<string>();
        private Queue<string> _rootFoldersToQueryVms = new Queue<string>();
        public List<VMDisplayModel> DisplaySelVMs = new List<VMDisplayModel>();


        /// <summary>
        /// The item type is written out in full with its VMWare namespace. The constructor
        /// subscribes to CollectionChanged, so every add or remove on this collection runs
        /// SelectedVMs_CollectionChanged.
        /// </summary>
        public ObservableCollection<BriveDor.ViewModels.ServerBackup.VMWare.VMDisplayModel> SelectedVMs { get; set; } = new ObservableCollection<BriveDor.ViewModels.ServerBackup.VMWare.VMDisplayModel>();

        private bool _isInitialStepVisible = true;

        public string RootNodeName { get; set; } = "My account";
        private string thisPC = " (this computer)";

        #region HyperV Restore
        /// <summary>
        /// Session log text and list fields for the Hyper-V restore; they start empty here.
        /// </summary>
        private string sHyperVSessionlog = string.Empty;
        List<string> HyperVRestoreLogList = new List<string>();
        List<string> HyperVVMSelectionList = new List<string>();
        #endregion HyperV Restore

        public HyperVRestoreViewModel()
        {
            // Any exception in setup is traced, and every step after the one that failed is
            // skipped, so later commands or defaults may stay unset.
            try
            {
                #region BackgroundWorkerRestore
                bgwHyperVRestore = new BackgroundWorker();
                this.bgwHyperVRestore.DoWork += new DoWorkEventHandler(this.bgwHyperVRestore_DoWork);
                this.bgwHyperVRestore.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgwHyperVRestore_RunWorkerCompleted);
                #endregion
                // The express worker has its own DoWork, but RunWorkerCompleted points to the same
                // handler as the normal worker, so both restore paths finish through one
                // completion routine.
                bgwHyperVRestoreExpress = new BackgroundWorker();
                this.bgwHyperVRestoreExpress.DoWork += new DoWorkEventHandler(this.bgwHyperVRestoreExpress_DoWork);
                this.bgwHyperVRestoreExpress.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgwHyperVRestore_RunWorkerCompleted);
                new IDUserControlLib.ViewModels.BaseViewModels.CommonProperties();
                IsRestoreProgressTabVisible = false;
                IsHyperVRestoreButtonEnabled = true;
                objUtil = new Util();
                // Captures the context of the thread that builds the view model. If that thread
                // has no synchronization context, this is null and the TreeList below is never
                // created.
                uiContext = SynchronizationContext.Current;
                if (RestoreTreeVM == null)
                {
                    // The tree view model is built only once and receives the captured context, so
                    // later tree updates can be marshalled through it.
                    RestoreTreeVM = new RestoreGridViewModel(AuthListType.OnlineTreeview, uiContext);
                }
                if (uiContext != null)
                {
                    // Send runs synchronously, so _treeList1 is assigned before the constructor
                    // continues.
                    uiContext.Send(x =>
                    {
                        _treeList1 = new TreeList();//Dispatcher instances        
                    }, null);
                }
                HyperVTreeRestoreData = new ObservableCollection<VMWareVirtualMachinesModel>();              

                BackupSetFileBrowserCommand = new RelayCommand(o =>
                {
                    BackupSetFileBrowserCommandExecute(o);
                }, o =>
                {
                    return true;
                });

                HyperVRestoreNowCommand = new RelayCommand(o =>
                {
                    HyperVRestoreNowCommandExecute(o);
                }, o =>
                {
                    return true;
                });

                HyperVLocalRestoreNowCommand = new RelayCommand(o =>
                {
                    HyperVLocalRestoreNowCommandExecute(o);
                }, o =>
                {
                    return true;
                });

                CloudRestoreCommand = new RelayCommand(o =>
                {
                    CloudRestoreCommandExecute(o);
                }, o =>
                {
                    return true;
                });
               
                BrowseRestorePathCommand = new RelayCommand(o =>
                {
                    BrowseRestorePathCommandExecute();
                }, o =>
                {
                    return true;
                });

                 // The snapshot header is created only when it is missing; it must exist before
                 // SnapShotDateTime is set further down.
                 if (RestoreSnapShotHeaderVM == null)
                    RestoreSnapShotHeaderVM = new VmSnapShotViewModel();

                SnapShotsCommand = new RelayCommand(o =>
                {
                    SnapShotsCommandExecute(o);
                }, o =>
                {
                    return true;
                });

                // Event wiring happens once here. Building the view model a second time without
                // unsubscribing would attach a second set of handlers to these events.
                SnapShotViewOpened += Instance_SnapShotViewOpened;
                SnapShotViewClosed += Instance_SnapShotViewClosed;
                IsRestoreTreeAnyItemIsCheckedEvent += HyperVRestore_IsRestoreTreeAnyItemIsCheckedEvent;
                SelectedVMs.CollectionChanged += SelectedVMs_CollectionChanged;
                // Starts with no progress subscription recorded.
                IsHyperVRestoreProgressSubScribed = false;
                RefreshDevicesCommand = new RelayCommand(o =>
                {
                    RefreshCommandExecuteDevice(true);
                }, o =>
                {
                    return true;
                });
               
                // Month-day-hour formatting uses the invariant culture, so the separators and the
                // 24-hour clock do not change with the user's locale.
                RestoreSnapShotHeaderVM.SnapShotDateTime = (DateTime.Now).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                HyperVRestoreProgressInstance = new ServerBackupProgressViewModel();
                // The progress screen's stop button goes to CancelHyperVRestoreCommandExecute,
                // which asks the user to confirm before it marks the restore as cancelled.
                HyperVRestoreProgressInstance.StopProgressCommand = new RelayCommand(o =>
                {
                    CancelHyperVRestoreCommandExecute(o);
                }, o =>
                {
                    return true;
                });

                // Unlike the other commands, this one is built without a can-execute delegate.
                OnHelpHyperVRestoreCommand = new RelayCommand(o =>
                {
                    OnHelpHyperVRestoreCommandExecute(o);
                });
                // These defaults apply until Initialize_HyperV_RestoreView runs, and that method
                // may switch the source to local.
                IsRestoreFromCloud = true;               
                SelectedPowerAction = PowerAction.PowerOffAndRestore;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in HyperVRestoreViewModel Constructor: " + ex.Message.ToString());               
            }
        }

        private void OnHelpHyperVRestoreCommandExecute(object o)
        {
            try
            {
                // The help page opens only when both the resource value and the base help URL are
                // non-empty; the link is the base URL with the resource text appended.
                if (!string.IsNullOrEmpty(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpHypVRst")) && !string.IsNullOrEmpty(Util.HelpURL))
                {
                    IDComponent.Utility.Util.OpenHelpUrl(Util.HelpURL + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpHypVRst"));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in HelpCommandExecute: " + ex.Message);
            }
        }

        public ObservableCollection<IxteZo.RestoreModel.SearchResultModel> SearchResultList { get; set; } = new ObservableCollection<IxteZo.RestoreModel.SearchResultModel>();
        /// <summary>
        /// Initialize HyperV restore screen
        /// </summary>
        public void Initialize_HyperV_RestoreView()
        {
            try
            {
                // The flag stays raised while the source switches are made. The finally block
                // clears it, so it drops even if the dedup check throws.
                _isInitializing = true;
                // Users who are not dedup-server users are moved to local restore, and dedup users
                // are moved to cloud. Each switch happens only when the current source is the
                // other one, so a choice that already matches is left alone.
                if (!UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username))
                {
                    IsDedupServerUser = false;
                    if (IsRestoreFromCloud)
                    {
                        IsRestoreFromLocal = true;
                        IsRestoreFromCloud = false;
                    }                   

                }
                else
                {
                    IsDedupServerUser = true;
                    if (!IsRestoreFromCloud)
                    {
                        IsRestoreFromLocal = false;
                        IsRestoreFromCloud = true;
                    }                   
                }
                
            }
            catch (Exception ex)
            {               
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.Initialize_HyperV_RestoreView: " + ex.Message.ToString());
            }
            finally
            {                
                _isInitializing = false;
                // Because this check sits in the finally block, the cloud restore command still
                // runs when the dedup check throws, provided IsRestoreFromCloud is still true.
                if (IsRestoreFromCloud)
                {
                    CloudRestoreCommandExecute(true);
                }
            }
        }

        public void CancelHyperVRestoreCommandExecute(object o)
        {
            try
            {
                // If the user declines, the method returns before any trace, file or flag is
                // written, and the restore keeps running.
                if (BriveDorMessageBoxForm.ShowYesNoDialog(
                   LocalizationUtility.GetLocalizedMessage("HYPERV_VMWARE_CANCEL_CONFIRMATION"),
                   PopupType.INFO,
                   WindowType.MODEL)
                   == false)
                {
                    return;
                }
                       
              
                string sTrace = "Hyper-V restore cancelled by the user.";
                ObjUtil.Write_Trace(sTrace);
                // Records the cancel reason in hypvrst.txt under the IBCOMMON folder of the app
                // data path.
                ObjUtil.WriteFile($"{Util.GetAppDataPath()}{"IBCOMMON\\"}", "hypvrst.txt", sTrace, Encoding.Unicode, false);
                // Writes a fixed marker value to the termination file in the same IBCOMMON folder.
                SecureFile.WriteAllText($"{Util.GetAppDataPath() + "IBCOMMON"}\\hyperv_rest_sch_term.txt", "3");
                // The flag is set only after both files are written. If either write throws, the
                // catch traces the error and the flag stays false.
                HyperVRestoreCancelled = true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.CancelHyperVRestoreCommandExecute: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Opens a modal folder-only picker owned by the main window and copies the chosen folder
        /// into RestoreDiskPath.
        /// </summary>
        private  void BrowseRestorePathCommandExecute()
        {
            try
            {               

                var treeWindow = new TreeViewWindow(LocalizationUtility.GetLocalizationString("VMW_VIRTUAL_DISK_DEST"), "", false, false, false, null, FolderSelectionType.ONLY_FOLDERS, false, null, FileSelectionType.DISABLED, true, "");
                Window ownerWindow = Application.Current?.MainWindow;
                if (ownerWindow != null)
                {
                    treeWindow.Owner = ownerWindow;
                    // The main window is disabled while the dialog is open. The finally block
                    // re-enables it even if ShowDialog throws.
                    ownerWindow.IsEnabled = false;
                }

                bool? dialogResult;
                try
                {
                    dialogResult = treeWindow.ShowDialog();
                }
                finally
                {
                    if (ownerWindow != null) ownerWindow.IsEnabled = true;
                }
                // Only a true dialog result with a directory node selected changes
                // RestoreDiskPath. Cancelling, closing the dialog or selecting any other node
                // leaves the path unchanged.
                if (dialogResult == true)
                {                    
                    if (treeWindow.CustomTree?.treeView?.SelectedItem is DirectoryNodeViewModel selectedNode)
                    {
                        RestoreDiskPath = selectedNode.FullPath;                       
                        try
                        {
                            // Makes sure the IBCOMMON folder exists under the application path. A
                            // failure here is only traced, and RestoreDiskPath keeps the value
                            // already assigned.
                            string appPath = Path.Combine(GlobalOp.sAppPath, "IBCOMMON");
                            if (!Directory.Exists(appPath)) Directory.CreateDirectory(appPath);
                          
                        }
                        catch (Exception ex)
                        {
                            string sTrace = "Error saving destination folder: " + ex.Message;                            
                            ObjUtil.Write_UITrace(sTrace);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_UITrace("BrowseRestorePathCommand error: " + ex.Message);
            }
        }
        /// <summary>
        /// Set to true by CancelHyperVRestoreCommandExecute once the user confirms the cancel.
        /// </summary>
        public bool HyperVRestoreCancelled { get; set; }
        #region VM Status Report
        /// <summary>
        /// Sets of VM names for the status report; a VM added twice to either set is counted once.
        /// </summary>
        HashSet<string> HypervrestoreVMSuccess = new HashSet<string>();
        HashSet<string> HypervrestoreVMFailure = new HashSet<string>();
        #endregion VM Status Report
       
        public bool bHyperVRestoreSuccess { get; set; }
        public string HyperVstrRestoreErrorMsg { get; set; }
        
        /// <summary>
        /// Each separator is a single control character, built from its character code.
        /// </summary>
        public string SeparatorHash = ((char)6).ToString();
        public string SeparatorHypen = ((char)9).ToString(); 

        /// <summary>
        /// The restore grid starts enabled.
        /// </summary>
        private bool _isRestoreGridEnabled = true;
       
        //Properties for Progress Screen
        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
                isProgressTabVisible = value;
                RaisePropertyChanged("IsProgressTabVisible");
            }
        }

        public bool IsHyperVRestorePregressTextVisible
        {
            get { return isHyperVRestorePregressTextVisible; }
            set
            {
                // Like IsProgressTabVisible, this notifies bindings on every set, whatever the
                // value.
                isHyperVRestorePregressTextVisible = value;
                RaisePropertyChanged("IsHyperVRestorePregressTextVisible");
            }
        }

        #region SortSettings

        /// <summary>
        /// Default sort is ascending on the "name" column.
        /// </summary>
        private bool _isAscendingSort = true;
        private string _sortByColumnName = "name";

        #endregion SortSettings

        #region EventHandler

        /// <summary>
        /// Dedicated object instance for the refresh code; it holds no data of its own.
        /// </summary>
        private object _objectRefresh = new object();

        #endregion
    }
}
