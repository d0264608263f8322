/*
 * Drives VM selection and backup-folder loading for the Hyper-V restore view. Tree checkbox
 * changes update the Next button and save the checked paths to a restore-set file, or write an
 * empty list when nothing is checked. Checked nodes become VM names either directly or through a
 * search for backup.ini files, and a local express-streaming restore takes its names from
 * HyperVVMSelectionList. Opening and closing the snapshot view switches both RestoreType and the
 * shared ViewModelService authlistType, and a tree reload runs only when the two match. Picking a
 * local folder sets IsStreamingExpressRestore before HyperVBackupSetFolder, because that setter
 * uses the flag to pick the standard or the express parser.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IDComponent.AdvanceBackup.HyperV;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.ServerBackup.VMWare;
using TreeControls.Tree;
using BriveDor.ViewModels.ViewModelServices;
using ContentAlignment = System.Drawing.ContentAlignment;
using System.Windows.Media;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static BriveDor.ViewModels.EVSOperations.Search;
using BriveDor.ViewModels.Utility;
using System.Collections.ObjectModel;
using TreeNode = TreeControls.Tree.TreeNode;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Controls;
using System.Collections;
using static IDComponent.Utility.Util;
using Hyperv;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib;
using IDUserControlLib.ViewModels.MessageBoxServices;
using BriveDor.Properties;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        #region < Events >


        /// <summary>
        /// Handles the tree's "any item checked" notification. It first mirrors the flag and
        /// refreshes the Next button and header. With nothing checked, it writes an empty list to
        /// the HyperVStreamingRestoresetData file and returns, whatever the RestoreType. With at
        /// least one item checked, UpdateRestoreTreeCheckedStates writes the current set to the
        /// file that matches the mode.
        /// </summary>
        private void HyperVRestore_IsRestoreTreeAnyItemIsCheckedEvent(bool anyItemChecked)
        {
            try
            {
                this.IsAnyItemChecked = anyItemChecked;
                UpdateUIBasedOnCheckboxState(anyItemChecked);
                if (!anyItemChecked)
                {
                    // Has its own try so that a failure to write the empty set is logged on its
                    // own and the handler still returns early.
                    try
                    {
                        List<string> emptyList = new List<string>();
                        string fileName = "HyperVStreamingRestoresetData";
                        ViewModelUtility.WriteRestoreSetData(emptyList, fileName);
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_UITrace("Failed to clear restore-set file: " + ex.Message);
                    }
                    return;   // nothing else to do
                }

                UpdateRestoreTreeCheckedStates(this.IsAnyItemChecked);
            }
            catch (Exception ex)
            {
                 objUtil.Write_UITrace("Error in checkbox event handler: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the selection rebuild on a thread-pool thread. Task.Run unwraps the Task returned
        /// by the lambda, so awaiting this call waits for every search inside
        /// GetSelectedVirtualMachines to finish.
        /// </summary>
        public async Task GetSelectedVirtualMachinesAsync()
        {
            await Task.Run(() => GetSelectedVirtualMachines());
        }

        /// <summary>
        /// Rebuilds SelectedVMs for the Next step. The cloud branch and the local express-streaming
        /// branch are each tested separately. If neither condition holds, SelectedVMs keeps its
        /// previous contents. Exceptions are logged and not rethrown.
        /// </summary>
        public async Task GetSelectedVirtualMachines()
        {
            try
            {
                if (this.IsRestoreFromCloud)
                {
                    bool isSnapshotSearch = false;
                    // SearchSelectedVms is filled by Srch_OnsearchTaskCompletedEvent, so it is
                    // cleared before any search starts to keep results from an earlier selection
                    // out.
                    SearchSelectedVms.Clear();
                    // ReverifyFiles returns only non-directory nodes, so checked directory nodes
                    // themselves never reach the search.
                    List<TreeNode> reverifiedNodes = ReverifyFiles(_treeList1.CheckedNodes);
                    List<VMDisplayModel> tempList = new List<VMDisplayModel>();
                    List<TreeDetails> nodeDetails = reverifiedNodes.Select(x => x.Tag).ToList();
                    DisplaySelVMs.Clear();
                    SelectedVMs.Clear();
                    SearchSelectedVms.Clear();
                    Search srch = new Search(SearchType.Account, SelectedMachine);
                    // The handler is attached before the first search so every completion is
                    // collected. The active-search counter is raised here and lowered once the
                    // results have been turned into SelectedVMs.
                    srch.OnsearchTaskCompletedEvent += Srch_OnsearchTaskCompletedEvent;
                    Interlocked.Increment(ref _activeSearchCount);

                    foreach (TreeDetails nd in nodeDetails)
                    {
                        // Each checked path is searched here and also queued in
                        // RootFoldersToQueryVms.
                        RootFoldersToQueryVms.Enqueue(nd.FullPath);
                        if (RestoreType.Equals(AuthListType.SnaphotTreeview))
                        {
                            isSnapshotSearch = true;
                        }
                        if (RestoreType.Equals(AuthListType.SnaphotTreeview))
                        {
                            isSnapshotSearch = true;
                        }
                        // Searches run one after another. Each completion appends to
                        // SearchSelectedVms, so entries follow the order of the checked nodes.
                        await srch.SearchSelectedVms(nd.FullPath, isSnapshotSearch);
                    }
                    // The handler is detached once all searches are done, so the Search object no
                    // longer calls into this view model.
                    srch.OnsearchTaskCompletedEvent -= Srch_OnsearchTaskCompletedEvent;
                    // Each entry is a folder path with "backup.ini" cut off. For example,
                    // "acct/HyperV/VM01/" trims to "acct/HyperV/VM01", and the text after the last
                    // '/' gives MachineName "VM01".
                    foreach (string fullPathWithoutIni in SearchSelectedVms)
                    {
                        if (!string.IsNullOrEmpty(fullPathWithoutIni))
                        {
                            // Remove trailing slashes for cleanliness
                            string cleanedPath = fullPathWithoutIni.TrimEnd('/');

                            // Extract the IP or machine name (last folder in the path)


                            int lastSlashIndex = cleanedPath.LastIndexOf("/");
                            string machineName = cleanedPath.Substring(lastSlashIndex + 1);
                            string relativePathToDisplay = cleanedPath.Substring(0,cleanedPath.LastIndexOf("/"));
                            // NewVMName starts equal to MachineName with IsNewVM false, so by
                            // default a VM is restored under its own name.
                            tempList.Add(new VMDisplayModel
                            {
                                IsNewVM = false,
                                MachineName = machineName,
                                NewVMName = machineName,
                            });
                        }
                    }
                    SelectedVMs = new ObservableCollection<VMDisplayModel>(tempList);
                    this.SelectedVMs = SelectedVMs;
                    Interlocked.Decrement(ref _activeSearchCount);

                    // This can run on a thread-pool thread through
                    // GetSelectedVirtualMachinesAsync. The change notification and the Next
                    // command's CanExecute refresh are therefore marshalled to the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        RaisePropertyChanged(nameof(SelectedVMs));
                        _nextCommand?.RaiseCanExecuteChanged();
                    });
                }
                // For a local express-streaming restore, no search is made. Names come directly
                // from HyperVVMSelectionList, and null or empty names are skipped.
                if(this.IsStreamingExpressRestore && this.IsRestoreFromLocal)
                {
                    List<VMDisplayModel> tempList2 = new List<VMDisplayModel>();
                    foreach (string machineName in this.HyperVVMSelectionList)
                    {
                        if (!string.IsNullOrEmpty(machineName))
                        {
                            tempList2.Add(new VMDisplayModel
                            {
                                IsNewVM = false,
                                MachineName = machineName,
                                NewVMName = machineName,
                            });
                        }
                    }
                    SelectedVMs = new ObservableCollection<VMDisplayModel>(tempList2);
                
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in GetSelectedVirtualMachines: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Completion callback for each Search. For each result whose FullPath contains
        /// "backup.ini", the text from the first occurrence onward is removed. For example,
        /// "acct/HyperV/VM01/backup.ini" becomes "acct/HyperV/VM01/", which
        /// GetSelectedVirtualMachines then reduces to a machine name. Results accumulate across
        /// callbacks until the list is cleared.
        /// </summary>
        internal void Srch_OnsearchTaskCompletedEvent(List<TreeDetails> details)
        {
            try
            {
                foreach (TreeDetails det in details)
                {
                    if (det.FullPath.Contains("backup.ini"))
                    {
                        int index = det.FullPath.IndexOf("backup.ini");
                        SearchSelectedVms.Add(det.FullPath.Remove(index));
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.Srch_OnsearchTaskCompletedEvent: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds one string per restorable checked node. Files are written as "path:size" and
        /// other nodes as the bare path. In WimlibLocalTreeview the list is rebuilt with ":Indexes"
        /// appended, so a file "a/d.vhdx" of size 1024 with Indexes "1" becomes "a/d.vhdx:1024:1".
        /// On an exception, the list built so far (possibly empty) is returned.
        /// </summary>
        internal List<string> GetRestoreSetList()
        {
            List<string> checkedItemsPaths = new List<string>();
            try
            {
                IEnumerable<TreeDetails> checkedItemsDetails = ReverifyFiles(_treeList1.CheckedNodes).Select(x => x.Tag);
                checkedItemsPaths = checkedItemsDetails.Select(x => x.ResType.Equals(TreeDetails.ResourceType.File) ? x.FullPath + ":" + x.Size : x.FullPath).ToList();
                
                if (RestoreType == AuthListType.WimlibLocalTreeview)
                     checkedItemsPaths = checkedItemsDetails.Select(x => x.ResType.Equals(TreeDetails.ResourceType.File) ? x.FullPath + ":" + x.Size + ":" + x.Indexes : x.FullPath + ":" + x.Indexes).ToList();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetRestoreSetList: " + ex.Message.ToString());
            }
            return checkedItemsPaths;
        }

        /// <summary>
        /// Resolves the checked tree nodes to the Hyper-V VM folder names they belong to.
        ///
        /// A Level-2 node is a VM folder and its Tag.Name is used directly.
        /// Deeper nodes (disks or content inside a VM folder) are resolved by walking
        /// up the tree to their Level-2 ancestor.
        /// For higher nodes the second segment of the path, without any ':' suffix, is used.
        /// </summary>
        internal List<string> ExtractVmNamesFromCheckedNodes()
        {
            // Names are kept in order of first appearance. The Contains check removes duplicates
            // with an ordinal, case-sensitive comparison. A null or empty collection returns an
            // empty list at once, and an exception returns the names gathered so far.
            List<string> vmNames = new List<string>();
            try
            {
                ICollection<TreeNode> checkedNodes = this._treeList1.CheckedNodes;
                if (checkedNodes == null || checkedNodes.Count == 0)
                {
                    return vmNames;
                }
                foreach (TreeNode node in checkedNodes)
                {
                    if (node?.Tag == null) continue;

                    string vmName = string.Empty;

                    if (node.Level == 2)
                    {
                        // Level-2 node is a VM folder: Name is the folder name on disk
                        vmName = node.Tag.Name;
                    }
                    else if (node.Level > 2)
                    {
                        // Climbs parents until a node at Level 2 or above is reached. A broken
                        // chain (null parent) or a null Tag leaves vmName empty, and the node is
                        // then skipped.
                        TreeNode ancestor = node;
                        while (ancestor != null && ancestor.Level > 2)
                        {
                            ancestor = ancestor.Parent;
                        }
                        if (ancestor != null && ancestor.Level == 2 && ancestor.Tag != null)
                        {
                            vmName = ancestor.Tag.Name;
                        }
                    }
                    else
                    {
                        // For example, "Root/VM01:5" is cut at the colon to "Root/VM01" and split
                        // into ["Root", "VM01"], giving "VM01". A colon at index 0 is not treated
                        // as a suffix, and a path with fewer than two segments yields no name.
                        string path = node.Tag.FullPath ?? string.Empty;
                        int colonIndex = path.IndexOf(':');
                        if (colonIndex > 0)
                        {
                            path = path.Substring(0, colonIndex);
                        }
                        string[] parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 2)
                        {
                            vmName = parts[1];
                        }
                    }

                    if (!string.IsNullOrEmpty(vmName) && !vmNames.Contains(vmName))
                    {
                        vmNames.Add(vmName);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ExtractVmNamesFromCheckedNodes: " + ex.Message);
            }
            return vmNames;
        }


        /// <summary>
        /// Saves the current restore set. OnlineTreeview writes to HyperVStreamingRestoresetData
        /// and SnaphotTreeview to ListViewRestoreSet. Any other RestoreType computes the list but
        /// writes nothing.
        /// </summary>
        private void UpdateRestoreTreeCheckedStates(bool x)
        {
            try
            {
                List<string> checkedItemsPaths = new List<string>();
                checkedItemsPaths = GetRestoreSetList();
                string fileName = "HyperVStreamingRestoresetData";

                if (RestoreType.Equals(AuthListType.OnlineTreeview))
                    ViewModelUtility.WriteRestoreSetData(checkedItemsPaths, fileName);

                else if (RestoreType.Equals(AuthListType.SnaphotTreeview))
                {
                    fileName = "ListViewRestoreSet";
                    ViewModelUtility.WriteRestoreSetData(checkedItemsPaths, fileName);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreViewModel.UpdateRestoreTreeCheckedStates: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Filters checked nodes down to the ones to restore. Directory nodes are always dropped. A
        /// non-directory node with a checked parent is kept only if that parent is a directory. A
        /// node with no parent, or whose parent is unchecked or indeterminate (IsChecked null), is
        /// kept. A node with a null Tag throws, and the nodes collected up to that point are
        /// returned.
        /// </summary>
        public List<TreeNode> ReverifyFiles(IEnumerable<TreeNode> selectedNodes)
        {
            List<TreeNode> restoreSetNodes = new List<TreeNode>();
            try
            {
                foreach (TreeNode node in selectedNodes)
                {
                    // If files are checked, skip parent verification
                    if (node.Tag.ResType != TreeDetails.ResourceType.Directory)
                    {
                        // It is possible that parent is still not checked if user directly goes to grid and starts typing in the search bar, in which case we should select the node and it's parents by default
                        if ((node.Parent != null && (node.Parent.IsChecked != null && (bool)node.Parent.IsChecked)))
                        {
                            if (node.Parent.Tag.ResType == TreeDetails.ResourceType.Directory)
                            {
                                restoreSetNodes.Add(node);
                            }
                        }
                        else
                        {
                            restoreSetNodes.Add(node);
                        }
                    }
                }
                return restoreSetNodes;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Delete_RestoreDeleteSucessEvent: " + ex.Message.ToString());
            }
            return restoreSetNodes;
        }

        /// <summary>
        /// Update UI elements based on checkbox state
        /// </summary>
        /// <param name="hasCheckedItems"></param>
        private void UpdateUIBasedOnCheckboxState(bool hasCheckedItems)
        {
            try
            {
                this.NextButtonEnabled = hasCheckedItems && !IsOnlyRootNodePresent();
                if (this.RestoreCommonHeaderVM != null)
                {
                    this.RestoreCommonHeaderVM.IsAnyItemChecked = hasCheckedItems;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error updating UI based on checkbox state: " + ex.Message);
            }
        }

        /// <summary>
        /// Check if only the root node is present in the tree
        /// </summary>
        /// <returns></returns>
        private bool IsOnlyRootNodePresent()
        {
            try
            {
                return this._treeList1?.Items?.Count <= 1;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.IsOnlyRootNodePresent: " + ex.Message);
                return false;
            }
        }
        #endregion < Events >


        #region < Commands >
        /// <summary>
        /// Disables Next before opening snapshots so a selection from the online tree cannot be
        /// carried over. Setting IsSnapshotViewVisible raises SnapShotViewOpened only if the view
        /// was not already visible.
        /// </summary>
        private void SnapShotsCommandExecute(object o)
        {
            if (HyperVControlViewModel.Instance.HyperVRestoreVM.NextButtonEnabled)
                HyperVControlViewModel.Instance.HyperVRestoreVM.NextButtonEnabled = false;
            this.IsSnapshotViewVisible = true;
        }
         #endregion< Commands >
       
        #region < Properties >
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsAnyItemChecked
        {
            get { return _isAnyItemChecked; }
            set
            {
                if (_isAnyItemChecked != value)
                {
                    _isAnyItemChecked = value;
                    RaisePropertyChanged(nameof(IsAnyItemChecked));
                }
            }
        }


        /// <summary>
        /// Proxies the header view model's snapshot time. With no header, the getter returns null
        /// and the setter does nothing. Notification is raised only on change.
        /// </summary>
        public string SnapShotDateTime
        {
            get
            {
                return RestoreSnapShotHeaderVM?.SnapShotDateTime;
            }
            set
            {
                if (RestoreSnapShotHeaderVM == null)
                    return;
                if (RestoreSnapShotHeaderVM.SnapShotDateTime == value)
                {
                    return;
                }
                RestoreSnapShotHeaderVM.SnapShotDateTime = value;
                RaisePropertyChanged(nameof(SnapShotDateTime));
            }
        }

        /// <summary>
        /// Proxies the header's back-button state. It reads false when there is no header, and
        /// setting it then does nothing.
        /// </summary>
        public bool IsSnapshotBackButtonEnabled
        {
            get
            {
                return RestoreSnapShotHeaderVM?.IsSnapshotBackButtonEnabled ?? false;
            }
            set
            {
                if (RestoreSnapShotHeaderVM == null)
                    return;
                if (RestoreSnapShotHeaderVM.IsSnapshotBackButtonEnabled == value)
                {
                    return;
                }
                RestoreSnapShotHeaderVM.IsSnapshotBackButtonEnabled = value;
                RaisePropertyChanged(nameof(IsSnapshotBackButtonEnabled));
            }
        }


        /// <summary>
        /// Back-button handling. RestoreType and the shared authlistType are both reset to
        /// OnlineTreeview before the refresh, because RefreshCommandExecuteDevice reloads the tree
        /// only when the two are equal.
        /// </summary>
        private void Instance_SnapShotViewClosed()
        {
            //Back button click
            this.IsSnapshotViewVisible = false;
            RestoreType = AuthListType.OnlineTreeview;
            ViewModelService.Instance.authlistType = AuthListType.OnlineTreeview;
            if (HyperVControlViewModel.Instance.HyperVRestoreVM.NextButtonEnabled)
                HyperVControlViewModel.Instance.HyperVRestoreVM.NextButtonEnabled = false;
            RefreshCommandExecuteDevice();
        }

        /// <summary>
        /// Always raises PropertyChanged on assignment, even when the same instance is set again.
        /// </summary>
        public VmSnapShotViewModel RestoreSnapShotHeaderVM
        {
            get
            {
                return restoreSnapShotHeaderVM;
            }
            set
            {
                restoreSnapShotHeaderVM = value;
                RaisePropertyChanged(nameof(RestoreSnapShotHeaderVM));
            }
        }

        /// <summary>
        /// The shared mode is switched to snapshots first. Only when OpenSnapShotsView returns
        /// false is the tree cleared, pending auth-list tasks cancelled, RestoreType switched and
        /// the snapshot tree built. A true result leaves the tree as it is. A null header throws,
        /// and the exception is logged.
        /// </summary>
        private void Instance_SnapShotViewOpened()
        {
            try
            {
                ViewModelService.Instance.authlistType = AuthListType.SnaphotTreeview;
                if (!RestoreSnapShotHeaderVM.OpenSnapShotsView())
                {
                    RestoreSnapShotHeaderVM.IsSnapshotViewVisible = true;
                    _treeList1.ClearItems();
                    IsSnapshotBackButtonEnabled = true;
                    ClearAuthListTasks();
                    RestoreType = AuthListType.SnaphotTreeview;
                    UpdateTreeView();
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreViewModel.ChangeRestoreLocation: " + ex.Message.ToString());
            }
        }

        #region< Tree-Command >
        /// <summary>
        /// The title names both accepted folder constants. The chosen path is not used here,
        /// because the picker stores it in HyperVBackupSetFolder itself.
        /// </summary>
        private void BackupSetFileBrowserCommandExecute(object o)
        {
            string strText = string.Format(LocalizationUtility.GetLocalizationString("HYPERV_SEL_BKP_DIR"), Constants.HYPV_BKP_LOCAL_FOLDER, Constants.HYPV_BKP_FOLDER);
            GetSelectedPathforRestore(strText, o);


        }

        /// <summary>
        /// Shows a modal folder picker owned by the window of the given control, with that window
        /// disabled while the picker is open. If the title equals the backup-location title and the
        /// chosen folder is named neither of the two constants, an info box is shown and the picker
        /// opens again. Otherwise the folder's FullPath is stored and returned. A cancelled dialog
        /// returns "", and any exception returns string.Empty.
        /// </summary>
        private string GetSelectedPathforRestore(string title, object obj)
        {
            try
            {
                TreeViewWindow dlg = new TreeViewWindow(title, "", false, false, false, null, FolderSelectionType.Directory, false, null, FileSelectionType.None, true, "");
                var window = obj as System.Windows.Controls.UserControl;
                dlg.Owner = System.Windows.Window.GetWindow(window);
                dlg.Owner.IsEnabled = false;
                bool? result = dlg.ShowDialog();
                string path = "";

                if (result.Value)
                {
                    if ((dlg.CustomTree.treeView.SelectedItem) != null)
                    {
                        if (!dlg.CustomTree.SelectedTreeItem.Name.Equals(Constants.HYPV_BKP_LOCAL_FOLDER) && !dlg.CustomTree.SelectedTreeItem.Name.Equals(Constants.HYPV_BKP_FOLDER) && title.Equals(Resources.HYPERV_BACKUP_LOCATION_TITLE))
                        {
                            BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizationString("MSG_HYP_SEL_DIR"), Constants.HYPV_BKP_LOCAL_FOLDER, Constants.HYPV_BKP_FOLDER), PopupType.Info, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.BriveDor, false);
                            GetSelectedPathforRestore(title, obj);
                        }
                        else
                        {
                            path = (dlg.CustomTree.treeView.SelectedItem as DirectoryNodeViewModel).FullPath;
                            if (!string.IsNullOrWhiteSpace(path))
                            {
                                //Check whether is Streaming
                                IsStreamingExpressRestore = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)) == Constants.HYPV_BKP_FOLDER;
                                HyperVBackupSetFolder = path;
                                return path;
                            }
                        }
                    }
                }
                return path;
            }
            catch (Exception ex)
            {
                string exception = "Location: " + this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ". Error: " + ex.ToString();
                ObjUtil.Write_UITrace(exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment.
        /// </summary>
        public bool IsStreamingExpressRestore
        {
            get { return isStreamingExpressRestore; }
            set
            {
                isStreamingExpressRestore = value;
                RaisePropertyChanged(nameof(IsStreamingExpressRestore));
            }
        }
        /// <summary>
        /// Assigning a non-empty path rebuilds HyperVRestoreVMDetails synchronously, using the
        /// express parser when IsStreamingExpressRestore is set and the standard parser otherwise.
        /// A null or empty value is only stored and notified.
        /// </summary>
        public string HyperVBackupSetFolder
        {
            get { return _hyperVBackupSetFolder; }
            set
            {
                _hyperVBackupSetFolder = value;
                if (!string.IsNullOrEmpty(_hyperVBackupSetFolder))
                {
                    if (!IsStreamingExpressRestore)
                    {
                        UpdateHyperVRestoreView();
                    }
                    else
                    {
                        UpdateHyperVRestoreExpressView();
                    }
                }
                RaisePropertyChanged(nameof(HyperVBackupSetFolder));
            }
        }

        public ObservableCollection<VMWareVirtualMachinesModel> HyperVTreeRestoreData
        {
            get { return _hyperVTreeRestoreData; }
            set
            {
                if (_hyperVTreeRestoreData != value)
                {
                    _hyperVTreeRestoreData = value;
                    RaisePropertyChanged(nameof(HyperVTreeRestoreData));
                }
            }
        }
        #endregion<Tree-Command >

        /// <summary>
        /// On a real change, the machine is published to the shared ViewModelService and the
        /// "RestoresetData" file is cleared when the value is non-null. The tree is then refreshed,
        /// which also happens when the value becomes null.
        /// </summary>
        public ComboBoxItemDeviceID SelectedMachine
        {
            get { return selectedMachine; }
            set
            {
                if (selectedMachine != value)
                {
                    selectedMachine = value;
                
                    if (selectedMachine != null)
                    {
                        ViewModelService.Instance.SelectedDeviceInRestore = SelectedMachine;
                    }

                    if (selectedMachine != null)
                        ViewModelUtility.WriteRestoreSetData(new List<string>(), "RestoresetData");
                    RefreshCommandExecuteDevice();
                    RaisePropertyChanged(nameof(SelectedMachine));
                }
            }
        }




        /// <summary>
        /// Reloads the restore tree for the current device. When called from the refresh command,
        /// it first selects the first streaming machine. If that differs from the current one, the
        /// SelectedMachine setter runs a nested refresh before this call continues. Nothing happens
        /// while the shared service reports the tree is loading.
        /// </summary>
        public void RefreshCommandExecuteDevice(bool isFromRefreshcommand = false)
        {
            try
            {
                if (isFromRefreshcommand && StreamingRestoreMachineList != null)
                {
                    SelectedMachine = StreamingRestoreMachineList.FirstOrDefault();
                }
                if(!ViewModelService.Instance.IsTreeLoading)
                {
                    // Trash mode is not a state this view reloads, so it falls back to the online
                    // tree.
                    if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                        ViewModelService.Instance.authlistType = AuthListType.OnlineTreeview;
                    // The tree is reloaded only when the shared mode matches this view's
                    // RestoreType, so a refresh meant for another mode leaves this tree alone.
                    if (ViewModelService.Instance.authlistType == this.RestoreType)
                    {
                        // The lock serialises concurrent refreshes. uiContext.Send is synchronous,
                        // so the clear finishes before UpdateTreeView starts. With no uiContext,
                        // only the processing message and task cancellation happen and the tree is
                        // not reloaded.
                        lock (_objectRefresh)
                        {
                            ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), true);
                            ClearAuthListTasks();
                            if (uiContext != null)
                            {
                                this.NextButtonEnabled = false;
                                uiContext.Send(new SendOrPostCallback((x) =>
                                {
                                    _treeList1.ClearItems();
                                }), null);
                                uiContext.Send(new SendOrPostCallback((x) =>
                                {
                                    UpdateTreeView();
                                }), null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshCommandExecute: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// The field is updated before the open or close event fires, so handlers already see the
        /// new value. Assigning the current value raises nothing.
        /// </summary>
        public bool IsSnapshotViewVisible
        {
            get { return isSnapshotViewVisible; }
            set
            {
                if (isSnapshotViewVisible == value) return;
                isSnapshotViewVisible = value;
                if (value)
                {
                    SnapShotViewOpened?.Invoke();
                }
                else
                {
                    SnapShotViewClosed?.Invoke();
                }
                RaisePropertyChanged(nameof(IsSnapshotViewVisible));
            }
        }
        #endregion < Properties >
        #region < Implementations >
        /// <summary>
        /// Logs the reason, then shows the localized MSG_HYP_LOC_DEST text filled with the folder
        /// and reason. Dispatcher.Invoke lets callers on any thread use it, and the caller waits
        /// until the delegate returns.
        /// </summary>
        private void ShowNoHyperVBackupDataMessage(string folder, string reason)
        {
            try
            {
                ObjUtil.Write_UITrace(
                    "HyperVRestoreViewModel: no Hyper-V backup data listed for '" + folder + "'. " + reason);

                string message = string.Format(
                    LocalizationUtility.GetLocalizationString("MSG_HYP_LOC_DEST"),
                    folder,
                    reason);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BriveDorMessageBoxForm.Show(
                        message,
                        PopupType.Info,
                        IDUserControlLib.ViewModels.MessageBoxServices.WindowType.BriveDor,
                        false);
                });
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace(
                    "Error in HyperVRestoreViewModel.ShowNoHyperVBackupDataMessage: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds the VM list for a standard local backup. A missing folder gives an empty list and
        /// a message. A "\Backup" subfolder, when it exists, is used instead of the chosen folder.
        /// Each VM is shown as "Name (VMID)", with its disks as children. VMs are added even when
        /// they have no disks.
        /// </summary>
        private void UpdateHyperVRestoreView()
        {
            try
            {
                bool isNonStreaming=true;
                string backupLocation = _hyperVBackupSetFolder;
                if (!Directory.Exists(backupLocation))
                {
                    HyperVRestoreVMDetails = new List<VMBackupInfo>();
                    ShowNoHyperVBackupDataMessage(backupLocation, HyperVFolderNotAccessibleReason);
                    return;
                }
                if (Directory.Exists(backupLocation + "\\Backup"))
                {
                    backupLocation += "\\Backup";
                }
                List<IDComponent.AdvanceBackup.HyperV.VMBackupInfo> backupInfos = HyperVUtil.ParseHyperVData(backupLocation);
                List<VMBackupInfo> vmInfos = new List<VMBackupInfo>();
                foreach (var backupInfo in backupInfos)
                {
                    isNonStreaming = true;
                    VMBackupInfo vmInfo = new VMBackupInfo
                    {
                        VHDFile = backupInfo.VHDFile,
                        Ischecked = false,
                        MetaDataFile = backupInfo.MetaDataFile,
                        Name = backupInfo.Name + " (" + backupInfo.VMID + ")",
                        VMID = backupInfo.VMID,
                        IsCheckboxVisible = true
                    };

                    //Child vhd data
                    string allVHDsList = string.Empty;
                    string folderPath = backupLocation + "\\" + ConvertMachineNameForHyperVStatic(backupInfo.Name) + "_" + backupInfo.VMID + "\\";
                    allVHDsList = ObjUtil.ReadIniFile(folderPath + "Hypervbackup.ini", "Allvhds", "list");
                    var v = allVHDsList.Trim().Split(new[] { '\u0006' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // With no list in the ini, the VM folder is scanned recursively for "*.vhd*"
                    // instead. Those results are full paths added without an existence check. If
                    // the scan throws, the VM is left out entirely.
                    if (string.IsNullOrEmpty(allVHDsList))
                    {
                        try
                        {
                            v = Directory.EnumerateFiles(backupLocation + "\\" + IDComponent.Utility.Util.ConvertMachineNameForHyperVStatic(backupInfo.Name) + "_" + backupInfo.VMID, "*.vhd*", SearchOption.AllDirectories).ToList();
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        isNonStreaming = false;

                    }
                    foreach (var c in v)
                    {
                        try
                        {
                            string vhdName = string.Empty;
                            if (isNonStreaming)
                            {
                                vhdName = c;
                            }
                            else
                            {
                                vhdName = Path.GetFileName(c);
                            }
                            // The "*.vhd*" pattern can also match names like "d.vhdx.bak". This
                            // suffix test keeps only files ending in ".vhd" or ".vhdx", in any
                            // case.
                            if (vhdName.Trim().EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) || vhdName.Trim().EndsWith(".vhd", StringComparison.OrdinalIgnoreCase))
                            {
                                var disk = new VMBackupInfo
                                {
                                    Name = Path.GetFileName(vhdName),
                                };
                                if (isNonStreaming)
                                {
                                    // Names taken from the ini are added only if the file exists
                                    // in the VM folder.
                                    if(File.Exists(folderPath+vhdName))
                                    vmInfo.Children.Add(disk);
                                }
                                else
                                {
                                    vmInfo.Children.Add(disk);
                                }
                                
                            }

                        }
                        catch { }
                    }
                    vmInfos.Add(vmInfo);
                }
                HyperVRestoreVMDetails = vmInfos;
                // After the list is published, an empty result also shows the "no backup" message
                // for the chosen folder.
                if (vmInfos.Count == 0)
                {
                    string noOkMachine = LocalizationUtility.GetLocalizationString("MSG_HYP_FOLD_NOBACKUP");

                    ShowNoHyperVBackupDataMessage(_hyperVBackupSetFolder, noOkMachine);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and also shown to the user, with the "not accessible" reason
                // followed by the exception text.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.UpdateHyperVRestoreView: " + ex.Message.ToString());
                ShowNoHyperVBackupDataMessage(_hyperVBackupSetFolder, HyperVFolderNotAccessibleReason + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Builds the VM list for an express-streaming backup. Every backup.ini under the folder,
        /// at any depth, stands for one VM named after its containing folder. A VM is skipped when
        /// its GUID is missing or its folder has no "*.vhd*" files. Each disk gets one child entry
        /// with the same name.
        /// </summary>
        private void UpdateHyperVRestoreExpressView()
        {
            try
            {
                string backupLocation = _hyperVBackupSetFolder;
                if (!Directory.Exists(backupLocation))
                {
                    HyperVRestoreVMDetails = new List<VMBackupInfo>();
                    ShowNoHyperVBackupDataMessage(backupLocation, HyperVFolderNotAccessibleReason);
                    return;
                }
                List<VMBackupInfo> vmInfos = new List<VMBackupInfo>();
                global::Hyperv.vmbackup vmBkupObj = new global::Hyperv.vmbackup();
                // GetFiles with AllDirectories throws if any subfolder cannot be read. The whole
                // listing then stops and the catch shows the message.
                string[] foundedFolders = System.IO.Directory.GetFiles(backupLocation, "backup.ini", SearchOption.AllDirectories);
                foreach (string folder in foundedFolders)
                {
                    //Check whether Express Streaming is a nested Folder
                    //Express path will be -  "D:\Backup\"Folder\backup.ini

                    string folderName = Path.GetFileName(Path.GetDirectoryName(folder).TrimEnd(Path.DirectorySeparatorChar));
                    // Guards against an ini file removed after the directory scan.
                    if (!File.Exists(folder))
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.UpdateHyperVRestoreExpressView: Ini file doesn't exist on the path");
                        continue;
                    }
                    //Read SouceVm ID
                    string VMID = vmBkupObj.ReadIniFile(folder, folderName, "GUID");
                    if (VMID == null || VMID == string.Empty)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.UpdateHyperVRestoreExpressView: Source VM ID is not found");
                        continue;
                        
                    }
                    VMBackupInfo vmInfo = new VMBackupInfo
                    {
                        VHDFile = string.Empty,
                        Ischecked = false,
                        MetaDataFile = string.Empty,
                        Name = folderName,
                        VMID = VMID,
                        IsCheckboxVisible = true
                    };
                    //Get All Directories in VM's Directory
                    var v = Directory.EnumerateFiles(Path.GetDirectoryName(folder), "*.vhd*", SearchOption.AllDirectories).ToList();
                    if (v.Count == 0)
                    {
                        continue;
                    }
                    //Child vhd data

                    foreach (var c in v)
                    {
                        string vhdName = Path.GetFileName(c);
                        if (vhdName.Trim().EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) || vhdName.Trim().EndsWith(".vhd", StringComparison.OrdinalIgnoreCase))
                        {
                            //Check whether the VM's specific .vhd exist on this Directory 
                            if (File.Exists(c))
                            {
                                var disk = new VMBackupInfo
                                {
                                    Name = vhdName,
                                };
                                // Each disk carries a child entry with the same name, so express
                                // disks appear as a two-level disk/partition node in the tree.
                                var partition = new VMBackupInfo
                                {
                                    Name = vhdName,
                                };
                                disk.Children.Add(partition);
                                vmInfo.Children.Add(disk);
                            }
                        }

                    }
                    vmInfos.Add(vmInfo);
                }
                // The list is published even when empty, which replaces any earlier result, and an
                // empty list is reported as "no backup" for the folder.
                HyperVRestoreVMDetails = vmInfos;
                if (vmInfos.Count == 0)
                {
                    string noOkMachine = LocalizationUtility.GetLocalizationString("MSG_HYP_FOLD_NOBACKUP");

                    ShowNoHyperVBackupDataMessage(backupLocation, noOkMachine);
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.UpdateHyperVRestoreExpressView: " + ex.Message.ToString());
                ShowNoHyperVBackupDataMessage(_hyperVBackupSetFolder, HyperVFolderNotAccessibleReason + Environment.NewLine + ex.Message);
            }
        }
        #endregion < Implementations >
    }
}
