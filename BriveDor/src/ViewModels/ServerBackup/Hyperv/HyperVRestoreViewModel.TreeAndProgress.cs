/*
 * Drives the Hyper-V restore tree and the restore progress flow for this view model.
 * UpdateTreeView turns on the loading state and asks GetChildren for the root. GetChildren builds
 * an AuthList for a folder node, wires its completion, clear and sort events, and awaits its
 * completion before updating the snapshot header. AuthlistCompleted or TreelistLoaded then ends
 * loading, which re-enables the shared restore header and the snapshot change button. Restore
 * progress comes in through TCP events until the completion handler detaches them, resets the
 * progress controls on the UI thread and, while logged in, shows a summary read from a per-user
 * result file. BuildStep2RowsAndOptions waits off the UI thread for the VM queries, then builds
 * one restore-as row per selected VM, each with a name not yet used.
 */
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TreeControls.Tree;
using static IDComponent.TCP.TCPMessage;
using Application = System.Windows.Application;
using BriveDor.ViewModels.ServerBackup.VMWare;
using System.Globalization;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        #region Properties

        /// <summary>
        /// Function to update treeview
        /// </summary>
        public void UpdateTreeView()
        {
            try
            {
                TreeNode tn0 = _treeList1.Root;
                if (tn0 != null)
                {
                    // Only the root is reloaded. It is unchecked and passed to GetChildren with
                    // allowAddElement true. Loading is raised first so the header stays disabled
                    // until AuthlistCompleted or TreelistLoaded clears it. A null root leaves the
                    // tree and the loading state untouched.
                    SetTreeLoading(true);
                    tn0.IsChecked = false;
                    GetChildren(tn0, _treeList1, true);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in HyperVRestore.UpdateTreeView: " + ex.Message);
            }
        }

        public bool IsAscendingSort
        {
            get { return _isAscendingSort; }
            set
            {
                // The comparison reads the property, so the change notification fires only when
                // the direction really changes.
                if (value != IsAscendingSort)
                {
                    _isAscendingSort = value;
                    RaisePropertyChanged("IsAscendingSort");
                }
            }
        }
        public string SortByColumnName
        {
            get { return _sortByColumnName; }
            set
            {
                // A null or empty name is ignored and the current column stays. Choosing the
                // column already in use flips the direction instead of raising a change, so
                // repeated header clicks toggle the order. For example, "name" followed by "name"
                // keeps "name" and turns IsAscendingSort from true to false.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value != SortByColumnName)
                    {
                        _sortByColumnName = value;
                        RaisePropertyChanged("SortByColumnName");
                    }
                    else
                    {
                        IsAscendingSort = !IsAscendingSort;
                    }
                }
            }
        }
        public bool IsTreeLoading
        {
            get
            {
                return _isTreeLoading;
            }
            set
            {
                // Loading disables the shared restore header, and in snapshot mode also the
                // snapshot change button. Both are re-enabled by the same negation when loading
                // ends.
                if (_isTreeLoading != value)
                {
                    _isTreeLoading = value;

                    RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.IsRestoreHeaderEnabled = !value;

                    if (RestoreType == AuthListType.SnaphotTreeview)
                    {
                        RestoreSnapShotHeaderVM.IsSnapshotChangeButtonEnabled = !value;
                    }

                    RaisePropertyChanged("IsTreeLoading");
                }
            }
        }


        /// <summary>
        /// Unlike assigning IsTreeLoading, this also re-raises the notification when the value is
        /// unchanged, so bound views refresh their loading indicator anyway.
        /// </summary>
        public void SetTreeLoading(bool loading)
        {
            if (_isTreeLoading != loading)
            {
                IsTreeLoading = loading;
            }
            else
            {
                RaisePropertyChanged("IsTreeLoading");
            }
        }
        #endregion

        #region Treeview functions

        /// <summary>
        /// function to sort the restore treeview items
        /// </summary>
        internal List<TreeDetails> SortTreeDetails(List<TreeDetails> nodeList)
        {
            // A null or empty list is handed back as is, with no comparer run.
            if (nodeList == null || nodeList.Count == 0)
            {
                return nodeList;
            }

            try
            {
                // Keys must match these lower-case column names exactly. Any other value,
                // including an unset column, keeps the incoming order. OrderBy and
                // OrderByDescending are stable, so items a comparer ranks equal keep their
                // relative order.
                switch (SortByColumnName)
                {
                    case "name":
                        nodeList = IsAscendingSort ? nodeList.OrderBy(item => item, new CompareTreeDetailNames()).ToList() : nodeList.OrderByDescending(item => item, new CompareTreeDetailNames()).ToList();
                        break;
                    case "size":
                        nodeList = IsAscendingSort ? nodeList.OrderBy(item => item, new CompareTreeDetailSizes()).ToList() : nodeList.OrderByDescending(item => item, new CompareTreeDetailSizes()).ToList();
                        break;
                    case "date modified":
                        nodeList = IsAscendingSort ? nodeList.OrderBy(item => item, new CompareTreeDetailModifiedDates()).ToList() : nodeList.OrderByDescending(item => item, new CompareTreeDetailModifiedDates()).ToList();
                        break;
                    case "version":
                        nodeList = IsAscendingSort ? nodeList.OrderBy(item => item, new CompareTreeDetailVersions()).ToList() : nodeList.OrderByDescending(item => item, new CompareTreeDetailVersions()).ToList();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // nodeList is reassigned only after ToList completes, so if a comparer throws, the
                // unsorted input is returned.
                ObjUtil.Write_UITrace(string.Format("Error occurred in location : {0}.{1}. Error : {2}.", GetType().Name, MethodBase.GetCurrentMethod().Name, ex));
            }

            return nodeList;
        }

        /// <summary>
        /// Executes the change snapshot Hyper-V details
        /// </summary>
        public void ChangeSnapshotDetailsExecute()
        {
            try
            {
                // The shared list type is set before the reload because GetChildren copies
                // RestoreType back from ViewModelService. Setting only the local RestoreType would
                // be overwritten there.
                ViewModelService.Instance.authlistType = AuthListType.SnaphotTreeview;
                _treeList1.ClearItems();
                RestoreType = AuthListType.SnaphotTreeview;
                UpdateTreeView();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreGrid.ChangeSnapshotDetailsExecute: " + ex.Message);
            }
        }

        /// <summary>
        /// Function to retrieve child nodes
        /// </summary>
        /// <param name="parent">TreeNode</param>
        /// <param name="treeList">TreeList</param>
        /// <param name="allowAddElement">Boolean</param>
        public async void GetChildren(Object parent, TreeList treeList, bool allowAddElement)
        {
            try
            {
                // The shared value wins over the local one, so a view switch is made by changing
                // ViewModelService.Instance.authlistType.
                RestoreType = ViewModelService.Instance.authlistType;//(Restore type like snapshot, deleted)

                ObjUtil.Write_UITrace("RestoreType: " + RestoreType, UiTraceLevel.Info);

                TreeDetails td = ((TreeNode)parent).Tag as TreeDetails;
                TreeNode temp = (TreeNode)parent;
                // The hidden top of the tree gets the one root entry for "/" instead of a query.
                if (td == null)
                {
                    new AuthList(SelectedMachine, treeList, temp, "").SetChildren(new List<TreeDetails> { new TreeDetails() { Name = RootNodeName, FullPath = "/", ResType = TreeDetails.ResourceType.RootDir } });
                    return;
                }

                // Only FOLDER, Directory and RootDir nodes are queried, and other types fall
                // through without a listing. The root is listed as "/" whatever its FullPath
                // holds.
                if (td.ResType == TreeDetails.ResourceType.FOLDER || td.ResType == TreeDetails.ResourceType.Directory || td.ResType == TreeDetails.ResourceType.RootDir)
                {
                    string relativePath = td.ResType == TreeDetails.ResourceType.RootDir ? "/" : td.FullPath;
                    _authList = new AuthList(SelectedMachine, treeList, temp, "");
                    // A snapshot listing uses the start date chosen in the snapshot header.
                    // Without a date, no snapshot details are set on the list.
                    if (RestoreType == AuthListType.SnaphotTreeview && RestoreSnapShotHeaderVM?.startDate != null)
                    {
                        _authList.snapShotDetails = new EVSSnapshot(RestoreSnapShotHeaderVM.startDate.Value);
                    }
                    // subscriptionCount acts as a guard. At zero, this call subscribes
                    // OnAuthListCompleted and the tree-loaded handler and raises the count to 1.
                    // While it is above zero, AuthlistCompleted runs at once and lowers it again.
                    // For example, the first expand goes from 0 to 1 with handlers attached, and
                    // the next expand runs AuthlistCompleted, bringing it back to 0.
                    if (subscriptionCount > 0)
                    {
                        AuthlistCompleted();
                    }
                    else
                    {
                        subscriptionCount++;
                        _authList.AuthlistCompleted += OnAuthListCompleted;
                        // The tree's handler is removed before being added, so repeated calls
                        // never attach it twice.
                        treeList.TreelistLoaded -= new EventHandler(TreelistLoaded);
                        treeList.TreelistLoaded += new EventHandler(TreelistLoaded);
                    }
                    // Every new AuthList gets the clear handler, and SortTreeDetails is handed
                    // over as its sort callback, which uses the current column and direction.
                    _authList.TreeClearEventRaise += new AuthList.TreeClearEvent(Authlist_TreeClearEventRaise);
                    _authList.SortRestoreTreeItemsEvent += SortTreeDetails;

                    // A one-shot TaskCompletionSource turns the completion event into something
                    // awaitable, and TrySetResult ignores repeated raises. Because the method is
                    // async void, callers resume before the listing finishes. The await only
                    // delays the snapshot-header update below, and an exception after it is caught
                    // here rather than reaching the caller.
                    TaskCompletionSource<bool> listed = new TaskCompletionSource<bool>();
                    _authList.AuthlistCompleted += () => listed.TrySetResult(true);
                    _authList.GetAuthlistData(RestoreType, relativePath);
                    await listed.Task;


                    if (RestoreType == AuthListType.SnaphotTreeview)
                    {
                        // The shared type is read again after the wait, so the header is updated
                        // only if the view is still in snapshot mode once listing ends.
                        if (ViewModelService.Instance.authlistType == AuthListType.SnaphotTreeview)
                        {
                            // The snapshot is marked as having data when _treeList1 holds at least
                            // one item.
                            RestoreSnapShotHeaderVM.IsFetchedSnaphotHasData = _treeList1.Items.Count > 0;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in GetChildren: " + ex.Message);
            }
        }

        //event raised if authlist.clear called
        private void Authlist_TreeClearEventRaise()
        {
            // Send blocks the raising thread until the tree has been cleared on the captured UI
            // context.
            uiContext.Send(new SendOrPostCallback(x => _treeList1.ClearItems()), null);
        }

        /// <summary>
        /// Checks the selected state of all items
        /// </summary>
        private bool CheckAllItemsSelectedState()
        {
            // Returns true only when every node in _treeList1.Items is checked, with DEVICE nodes
            // ignored. An unchecked or partially checked (null) non-device node makes it false,
            // and so does any exception. An empty list gives true.
            bool status = true;
            try
            {
                foreach (Object eachItem in _treeList1.Items)
                {
                    TreeNode t = (eachItem as TreeNode);
                    if (t != null && (t.IsChecked == false || t.IsChecked == null))
                    {
                        if (t.Tag.ResType != TreeDetails.ResourceType.DEVICE)
                        {
                            status = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.CheckAllItemsSelectedState: " + ex.Message);
                status = false;
            }
            return status;
        }

        //indicates authlist is completed.
        private void AuthlistCompleted()
        {
            try
            {
                // Lowers the guard raised in GetChildren, so a later call subscribes the
                // completion handlers again.
                subscriptionCount--;

                int deviceCount = 0;
                foreach (Object eachItem in _treeList1.Items)
                {
                    if (((TreeNode)eachItem).Tag.ResType == TreeDetails.ResourceType.DEVICE)
                    {
                        deviceCount++;
                    }
                }

                // Two or more DEVICE nodes among the items lead to RefreshCommandExecuteDevice
                // being called with false, while a single device does not.
                if (deviceCount > 1)
                {
                    deviceCount = 0;
                    RefreshCommandExecuteDevice(false);
                }

                // Ending loading here re-enables the header controls through the IsTreeLoading
                // setter.
                IsTreeLoading = false;
                // If the tree or its CheckedNodes is null, the lifted comparison with 0 is false,
                // so IsAnyItemChecked becomes false.
                bool AnyItemIsChecked = _treeList1?.CheckedNodes?.Count > 0;
                IsAnyItemChecked = AnyItemIsChecked;

                if (ViewModelService.Instance.authlistType == AuthListType.CompleteTreeView)
                {
                    CheckAllItemsSelectedState();
                    foreach (Object eachItem in _treeList1.Items)
                    {
                        TreeNode t = eachItem as TreeNode;
                        if (t.IsChecked == false || t.IsChecked == null)
                        {
                            if (t.Tag.ResType != TreeDetails.ResourceType.DEVICE)
                            {
                                break;
                            }
                        }
                    }
                }

                // Exactly one item shows the watermark, and zero or several items hide it.
                if (_treeList1.Items.Count == 1)
                {
                    IsWaterMarkVisible = true;
                }
                else
                {
                    IsWaterMarkVisible = false;
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.AuthlistCompleted: " + ex.Message);
            }
        }

        //handles treelist loaded event
        private void TreelistLoaded(Object sender, EventArgs e)
        {
            // The tree's own loaded event ends loading too, so whichever of this or
            // AuthlistCompleted arrives first clears the flag.
            IsTreeLoading = false;
        }

        #endregion

        #region Load data functions

        //Raised when authenticationlist completed
        private void OnAuthListCompleted()
        {
            try
            {
                // Notifies TreeDataLoaded listeners, then detaches this view model's completion
                // and sort handlers from the finished list and drops the reference. This handler
                // is attached only when GetChildren found the guard at zero.
                TreeDataLoaded?.Invoke();

                if (_authList != null)
                {
                    _authList.AuthlistCompleted -= OnAuthListCompleted;
                    _authList.SortRestoreTreeItemsEvent -= SortTreeDetails;
                    _authList = null;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.OnAuthListCompleted: " + ex.Message);
            }
        }

        /// <summary>
        /// Function to check nodes have child
        /// </summary>
        /// <param name="parent">TreeNode</param>
        /// <returns>Boolean</returns>
        public virtual bool HasChildren(Object parent)
        {
            // FILE nodes are leaves. Every other resource type reports children so the tree offers
            // expansion. The argument is read as a TreeDetails.
            if ((parent as TreeDetails).ResType == TreeDetails.ResourceType.FILE)
            {
                return false;
            }
            return true;
        }

        //clear tasks in authlist once restore is complete/triggered to close
        public void ClearAuthListTasks()
        {
            // Only acts when _authlist is set, and ClearAll is left to that list.
            if (_authlist != null)
            {
                _authlist.ClearAll();
            }
        }

        #endregion

        /// <summary>
        /// Function to get device lit
        /// </summary>
        public async Task<ObservableCollection<ComboBoxItemDeviceID>> GetDeviceList()
        {
            // The online device list is fetched only for the complete tree view. Every other view
            // gets a new empty collection.
            if (RestoreTreeType == AuthListType.CompleteTreeView)
                return await GetOnlineDevicelist();
            else
                return new ObservableCollection<ComboBoxItemDeviceID>();
        }


        /// <summary>
        /// Function to show processing or working status
        /// </summary>
        public void ShowProcesssing(string message, bool visible)
        {
            // The message and its visibility are forwarded to the shared restore service, which
            // shows the status.
            RestoreViewModelService.Instance.RestoreMessageEventExecute(message, visible);
        }

        /// <summary>
        /// Function to set operationtype
        /// </summary>
        private void ResetOperationType(ref GlobalType.OperationTypes OpType)
        {
            // Sets each listed operation flag to false on the caller's value, passed by reference
            // so the caller sees the reset.
            OpType.backup = false;
            OpType.authlist = false;
            OpType.recur_list = false;
            OpType.createdir = false;
            OpType.delete = false;
            OpType.dft = false;
            OpType.mto = false;
            OpType.rename = false;
            OpType.restore = false;
            OpType.search = false;
            OpType.versions = false;
            OpType.bandwidth_up = false;
            OpType.bandwidth_dn = false;
            OpType.getquotasize = false;
            OpType.getfoldersize = false;
            OpType.getquotasizefrom = false;
            OpType.stringencodepswd = false;
            OpType.stringencodeuname = false;
            OpType.stringencodekey = false;
            OpType.stringencodersynckey = false;
            OpType.property = false;
            OpType.getIndexes = false;
            OpType.getDeviceList = false;
            OpType.syncCheck = false;
            OpType.emptyTrash = false;
            OpType.snapshot = false;
            OpType.getsessionID = false;
        }

        #region Terminate File
        /// <summary>
        /// Function to write terminate file
        /// </summary>
        /// <param name="file">Filepath</param>
        /// <param name="data">Data</param>
        public void WriteTerminateFile(string file, string data)
        {
            Client.Utility.GlobalOperation globalfunc = new Client.Utility.GlobalOperation();

            try
            {
                // The file is written under the application path from GlobalOperation.sAppPath. A
                // failure is logged and not rethrown.
                objUtil.WriteintoUTF8file(globalfunc.sAppPath, file, data, true);
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in RestorePCDetails.WriteTerminateFile: " + ex.Message);
            }
        }
        #endregion Terminate File


        #region Checked restore list
        /// <summary>
        /// Function to get checked items
        /// </summary>
        public void GetCheckedItem(TreeNode currentItem, TreeList treeList)
        {
            // The answer comes from _treeList1's checked nodes. Listeners get true when at least
            // one node is checked, otherwise false.
            if (_treeList1.CheckedNodes.Count > 0)
            {
                IsRestoreTreeAnyItemIsCheckedEvent?.Invoke(true);
            }
            else
            {
                IsRestoreTreeAnyItemIsCheckedEvent?.Invoke(false);
            }

        }
        #endregion



        /// <summary>
        /// Function to check state of items
        /// </summary>
        bool? ITreeModel.IsItemPreviouslyChecked(string nodeLocation)
        {
            // The explicit interface member forwards to the protected implementation, so the tree
            // control reaches it only through ITreeModel.
            return IsItemPreviouslyCheckedImpl(nodeLocation);
        }
        /// <summary>
        /// Function to check items state
        /// </summary>
        protected bool? IsItemPreviouslyCheckedImpl(string nodeLocation)
        {
            // No earlier check state is kept here, so every location reports unchecked.
            return false;
        }

        public bool IsNodeExpanded()
        {
            // Reports that nodes are not expanded.
            return false;
        }


        /// <summary>
        /// Function to call parse progress for HyperVRestore
        /// </summary>
        public void RestoreProgressResponseReceived(object sender, ProgressResponse e)
        {
            try
            {
                // The running profile is recorded before parsing, so it is set even if parsing
                // fails.
                ViewModelService.Instance.Restrunningforprofile = e.ProfileName;
                ParseProgressMessage(e);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreViewModel.RestoreProgressResponseReceived: " + ex.Message);
            }
        }

        /// <summary>
        /// Function to handle restore completion
        /// </summary>
        public void RestoreCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            try
            {
                // Both TCP handlers are detached first, so no later progress message refills the
                // controls after they are reset below.
                TCPClientOperations.Instance.RestoreProgressResponseReceived -= this.RestoreProgressResponseReceived;
                TCPClientOperations.Instance.RestoreCompletedMessageReceived -= this.RestoreCompletedMessageReceived;

                ViewModelService.Instance.IsRestoreInProgress = false;
                // The resets run synchronously on the UI dispatcher because they change bound
                // properties.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsHyperVRestoreProgressSubScribed = false;
                    IsRestoreProgressTabVisible = false;
                    HyperVRestoreProgressInstance.IsElapsedTimeVisible = true;
                    HyperVRestoreProgressInstance.ProgressReset(true);
                    HyperVRestoreProgressInstance.HeaderText = string.Empty;
                    IsHyperVRestoreButtonEnabled = true;
                    IsRestoreGridEnabled = true;

                    ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                }));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreCompletedMessageReceived: " + ex.Message);
            }
            finally
            {
                //Show the Summary dialog box When Session is not expired
                if (ViewModelService.Instance.LoginStatus) ShowSummaryDialogBoxForOnlineRestore();
            }
        }

        /// <summary>
        /// Show the Summary dialog box for outDirect online restore 
        /// </summary>
        private void ShowSummaryDialogBoxForOnlineRestore()
        {
            try
            {
                // Both lists are emptied first, so the summary never carries VMs from an earlier
                // restore.
                HypervrestoreVMSuccess.Clear();
                HypervrestoreVMFailure.Clear();

                String sFileSetData = "HyperVStreamingRestoresetDataResult";
                // The result file sits under the app-data path in IBCOMMON, inside a folder named
                // for the current user. If it is missing, ReadAllLines throws and the catch only
                // logs, so no summary dialog appears.
                string fileValDec = Util.GetAppDataPath() + @"IBCOMMON\" +
                                    BriveDor.ViewModels.Utility.CurrentUserData.Username + "\\" +
                                    sFileSetData + ".txt";

                // Read all lines from the file
                string[] lines = System.IO.File.ReadAllLines(fileValDec);

                // Store result strings in a StringBuilder 
                StringBuilder resultStringBuilder = new StringBuilder();
                // The summary starts with a localized heading and a blank line, and the VM
                // sections are appended after it.
                resultStringBuilder.AppendLine(LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_SUMMARY1"));
                resultStringBuilder.AppendLine();

                // Iterate through each line
                foreach (string line in lines)
                {
                    // Check if the line contains "Success"
                    if (line.EndsWith(@"\Success", StringComparison.OrdinalIgnoreCase))
                    {
                        // Extract the path preceding "Success"
                        string pathBeforeSuccess = line.Substring(0, line.LastIndexOf(@"\Success"));
                        // A line ending in \Success (case ignored) contributes the text before its
                        // last "\Success". For example, "VM01\Success" adds "VM01". Lines with
                        // neither suffix are skipped.
                        HypervrestoreVMSuccess.Add("" + pathBeforeSuccess + "");
                    }
                    // Check if the line contains "Failed"
                    else if (line.EndsWith(@"\Failed", StringComparison.OrdinalIgnoreCase))
                    {
                        // Extract the path preceding "Failed"
                        string pathBeforeFailed = line.Substring(0, line.LastIndexOf(@"\Failed"));
                        HypervrestoreVMFailure.Add("" + pathBeforeFailed + "");
                    }
                }
                // Display the summary result in single dialog box
                if (HypervrestoreVMSuccess.Count > 0) { resultStringBuilder.AppendLine(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY2")); resultStringBuilder.AppendLine(string.Join(", ", HypervrestoreVMSuccess)); }
                // Each section is added only when it has entries, and its names are joined with ",
                // ".
                if (HypervrestoreVMFailure.Count > 0) { resultStringBuilder.AppendLine(LocalizationUtility.GetLocalizationString("VMWARE_RESTORE_SUMMARY3")); resultStringBuilder.AppendLine(string.Join(", ", HypervrestoreVMFailure)); }
                // The result file is deleted after it is read, so the next restore starts from a
                // fresh file.
                if (new FileInfo(fileValDec).Exists)
                {
                    SecureFile.Delete(fileValDec);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {   //// Show Restore Result Information
                    // The dialog is shown on the UI thread. A Custom result sets IsViewLogClicked
                    // on the shared service.
                    PopupResult retResult = BriveDorMessageBoxForm.ShowRestoreSummary(resultStringBuilder.ToString(), PopupType.OkButton, WindowType.Alert_NoTitle, false, false);
                    if (retResult == PopupResult.Custom)
                    {
                        ViewModelService.Instance.IsViewLogClicked = true;
                    }
                }));

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VmwareRestoreViewModel.ShowRestoreSummary: " + ex.Message);
            }
        }

        public void DisableHyperVProgressControls()
        {
            try
            {
                // Applies the same reset as restore completion, but without detaching handlers or
                // showing a summary. It also re-enables the snapshot back button when the snapshot
                // view is shown and ends with elapsed time hidden.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsHyperVRestoreProgressSubScribed = false;
                    IsRestoreProgressTabVisible = false;
                    HyperVRestoreProgressInstance.IsElapsedTimeVisible = true;
                    HyperVRestoreProgressInstance.ProgressReset(true);
                    HyperVRestoreProgressInstance.HeaderText = string.Empty;
                    IsHyperVRestoreButtonEnabled = true;
                    IsRestoreGridEnabled = true;

                    if (IsSnapshotViewVisible) IsSnapshotBackButtonEnabled = true;

                    HyperVRestoreProgressInstance.IsElapsedTimeVisible = false;
                }));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VmwareRestoreViewModel.DisableVmwareProgressControls: " + ex.Message);
            }
        }

        /// <summary>
        /// Function to parse the data from xml into attributedetails class form restore running
        /// </summary>
        /// <param name="response"></param>
        private void ParseProgressMessage(ProgressResponse response)
        {
            try
            {
                ViewModelService.Instance.Restrunningforprofile = response.ProfileName;
                //Divide the incoming message into component parts
                String[] messageContents = response.Contents.Split(new[] { "::" }, StringSplitOptions.None);
                BriveDor.ViewModels.Utility.AttributeDetails ad = BriveDor.ViewModels.Utility.ProgressParser.GetAttributeDetailsFromXml(messageContents, "restore");
                // Progress is applied only when parsing produced details and the restore progress
                // view is not paused. The tab is shown through the shared HyperVControlViewModel
                // instance.
                if (ad != null && BriveDor.ViewModels.Restore.RestoreProgressViewModel.Instance.IsBackupPaused == false)
                {
                    BriveDor.ViewModels.Restore.RestoreProgressViewModel.Instance.FillHyperVRestoreProgress(ad);
                    HyperVControlViewModel.Instance.HyperVRestoreVM.IsRestoreProgressTabVisible = true;
                }


            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreViewModel.ParseProgressMessage: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the second view and options in background thread
        /// </summary>
        public async Task BuildStep2RowsAndOptionsAsync()
        {
            // Runs on the thread pool because the build blocks with Thread.Sleep while it waits
            // for queries.
            await Task.Run(() => BuildStep2RowsAndOptions());
        }

        /// <summary>
        /// Builds the second view and options (restore as , target selection)
        /// </summary>
        private void BuildStep2RowsAndOptions()
        {
            try
            {
                //Clears the options
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Target names are cleared. For a cloud Hyper-V manager restore, the restore
                    // button also stays disabled until the rows are built.
                    AvailableTargetNames.Clear();

                    if (IsRestoreFromCloud && IsHyperManagerRestoreSelected)
                    {
                        IsHyperVRestoreButtonEnabled = false;
                    }
                });
                //Checks if other onprem hyperv devices selectec in step 1 are ready
                while (IsSelectedVMsQuerying || HyperVControlViewModel.Instance.IsHyperVListQuerying)
                {
                    // Polls every 100 ms until both VM queries finish. There is no timeout, so a
                    // flag that stays set keeps this background thread waiting.
                    Thread.Sleep(100);
                }

                // Existing names = device VM names 
                var existing = new HashSet<string>(VMExistingNames ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                // Checks the selected vm's exists or not, if not fetches it.
                if (SelectedVMs == null || SelectedVMs.Count == 0)
                {
                    // for cloud restore
                    if (IsRestoreFromCloud && IsHyperManagerRestoreSelected)
                    {
                        // Show error and return
                        System.Windows.Application.Current.Dispatcher.Invoke(() => 
                        {
                            // With nothing selected, a cloud restore cannot continue. The popup
                            // closes and a warning is shown, and the button stays disabled.
                            IsHyperVRestoreButtonEnabled = false;
                            CloseHyperVPopupCommand.Execute(null);
                            BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMW_PARTIAL_DATA_SELECTED"), PopupType.Warning, WindowType.Alert_NoTitle, false);
                        });
                        return;
                    }
                    else if (IsRestoreFromLocal && IsStreamingExpressRestore)
                    {
                        // For a local streaming express restore, the selection is fetched and a
                        // fixed one-second pause lets the collection fill. No completion is
                        // awaited.
                        GetSelectedVirtualMachines();
                        System.Threading.Thread.Sleep(1000); // small buffer to let collection fill
                    }
                }

                // Create rows based on what is selected in step 1:
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Rows are rebuilt from scratch on the UI thread from the current
                        // SelectedVMs.
                        VMNameRows.Clear();

                        // newlyAssigned holds the names given out in this pass, so two selected
                        // VMs with the same name get different suggestions.
                        var newlyAssigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        foreach (var vm in SelectedVMs)
                        {
                            // A blank machine name becomes "VM". The row shows this name, while
                            // the suggestion uses the converted folder name.
                            var baseName = string.IsNullOrWhiteSpace(vm.MachineName) ? "VM" : vm.MachineName.Trim();
                            var baseNamefolder = Util.HyperVFolderNameToVMName(baseName);
                            // For example, with existing holding "Web" and two VMs whose converted
                            // name is "Web", the first gets "Web-restored" and the second
                            // "Web-restored-1".
                            var suggested = SuggestName(baseNamefolder, existing, newlyAssigned);

                            VMNameRows.Add(new VMNameRow
                            {
                                SelectedVM = baseName,
                                RestoreAs = suggested
                            });

                            newlyAssigned.Add(suggested);
                        }
                        // Once rows are built, allow user to proceed
                        IsHyperVRestoreDataLoading = false;
                        // Loading ends and restore is enabled only after the rows exist. If
                        // building throws, the flags keep their previous values.
                        IsHyperVRestoreButtonEnabled = true;

                        // The notification is raised explicitly so bindings to the whole row
                        // collection refresh.
                        RaisePropertyChanged("VMNameRows");
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in Application.Dispatcher BuildStep2RowsAndOptions: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BuildStep2RowsAndOptions: " + ex.Message);
            }
        }


        // Generates candidate names for a restored VM
        private static IEnumerable<string> GenerateSuggestions(string baseName)
        {
            // A blank base becomes "VM". The five candidates come in order: base, base-restored,
            // then base-restored-1 to base-restored-3.
            if (string.IsNullOrWhiteSpace(baseName)) baseName = "VM";
            yield return baseName;
            yield return baseName + "-restored";
            for (int i = 1; i <= 3; i++)
                yield return baseName + "-restored-" + i.ToString(CultureInfo.InvariantCulture);
        }

        // Function to try to find a suggested name
        private static string SuggestName(
    string baseName,
    HashSet<string> existing,
    HashSet<string> alreadySuggested)
        {
            // Returns the first candidate found in neither set. As built in
            // BuildStep2RowsAndOptions, both sets compare ignoring case, so "web" counts as taken
            // when "Web" exists.
            foreach (var candidate in GenerateSuggestions(baseName))
            {
                if (!existing.Contains(candidate) && !alreadySuggested.Contains(candidate))
                    return candidate;
            }

            // last-resort
            int n = 1;
            string final;
            do
            {
                // If all five candidates are taken, counting restarts at 1, so -restored-1 to
                // -restored-3 are checked again before -restored-4 and beyond. The loop ends
                // because the sets are finite. For example, with all five taken, n values 1 to 3
                // are rejected and "Web-restored-4" is returned.
                final = baseName + "-restored-" + (n++);
            } while (existing.Contains(final) || alreadySuggested.Contains(final));

            return final;
        }
    }
}
