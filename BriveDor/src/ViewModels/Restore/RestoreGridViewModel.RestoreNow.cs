/*
 * Drives the restore tree and the start of a restore. A refresh empties the selected node and
 * refills it through GetChildren, which builds an AuthList for the selected machine (keyed to a
 * disk-image version when one is chosen). For an untagged placeholder node it seeds a single root
 * entry. For any other node it requests the listing for that node's path and wires the completion,
 * clear, sort and load events. RestoreNow turns the restore type, device, version and destination
 * into a GlobalOperation, connects UNC destinations with stored credentials, sends a
 * BkpRestStopCommand, registers the worker and awaits it. Each method logs errors to the UI trace
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Client;
using Client.ClientEVSOperations;
using Client.Utility;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;

using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using TreeControls.Tree;
using BriveDor.ViewModels.ViewModelServices;
using IxteZo;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        public delegate void GridViewResetHandler();

        public delegate void IsRestoreTreeAnyItemIsChecked(bool anyItemChecked);

        public delegate void GridViewColumnWidthHandler(TreeNode t);

        public delegate void IsRestoreTreeLoadComplete(bool IsRestoreCompleted);

        /// <summary>
        /// Takes the tree's selected item as a TreeNode, removes all its children, refills it
        /// through GetChildren, then leaves it flagged as expanded once and unchecked. A selection
        /// that is not a TreeNode gives null, and the resulting exception is logged by the catch.
        /// </summary>
        private async Task ContextMenuRefreshCommandExecute(object obj)
        {
            try
            {
                TreeNode treeNode = this._treeList.SelectedItem as TreeNode;
                List<TreeNode> children = treeNode.Children;
				// The count is read once before the loop, so exactly that many removals at index 0
				// run; with 4 children, index 0 is removed four times.
				int countChildren1 = children.Count;
                for (int i = 0; i < countChildren1; i++)
                {                  
                    treeNode.RemoveChildAt(0);
                }
                // GetChildren is async void and is called without await, using the default
                // allowAddElement of true, so a new AuthList is built for the node.
                this.GetChildren(treeNode,this._treeList);
                treeNode.IsExpandedOnce = true;
                treeNode.IsChecked = new bool?(false);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace(string.Concat("Error in RestoreGridViewModel.ContextMenuRefreshCommandExecute: ", ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Loads the children of parent into treeList. It raises the loading flags and keeps
        /// treeList and the caller's SynchronizationContext on the instance. It builds an AuthList
        /// only when allowAddElement is true and either a machine is selected or the server is not
        /// a dedup server. Neither loading flag is cleared anywhere in this method.
        /// </summary>
        public async void GetChildren(object parent,TreeList treeList, bool allowAddElement = true)
        {
            try
            {
                this.IsTreeLoading = true;
                if (this.RestoreType != AuthListType.TrashTreeview)
                {
                    // Trash trees leave the restore view's shared IsLoading flag alone; every
                    // other restore type sets it.
                    RestoreViewModelService.Instance.RestoreVM.IsLoading = true;
                }
				this._treeList = treeList;               
                TreeNode parentNode = parent as TreeNode;
                // Called from the WPF UI thread, this stores the dispatcher's synchronization
                // context.
                this.uiContext = SynchronizationContext.Current;
                if (allowAddElement)
                {
                    if (this.SelectedMachine != null || !UtilDedup.Instance.IsDedupServer)
                    {
                        this.authlist = new AuthList(this.SelectedMachine, treeList, parentNode, "");                        
                        // With a disk-image version chosen, the first AuthList is replaced by one
                        // keyed to that version's ticks and the selected restore option. Only the
                        // replacement receives the event subscriptions below.
                        if(!string.IsNullOrEmpty(this.SelectedWimVersion))
						{
                            string timestamp = RestoreViewModelService.Instance.GetWimVersionTicks(this.SelectedWimVersion);
							this.authlist = new AuthList(this.SelectedMachine, treeList, parentNode, timestamp, RestoreViewModelService.Instance.SelectedWimRestoreOption);
						}                          
                        this.authlist.SortRestoreTreeItemsEvent += new AuthList.SortRestoreTreeItems(SortTreeDetails);
                       
                        // Snapshot listings carry the selected snapshot date to the AuthList
                        // through an EVSSnapshot.
                        if (this.RestoreType.Equals(AuthListType.SnaphotTreeview))
                        {
                            EVSSnapshot snapShotDetails = new EVSSnapshot(RestoreViewModelService.Instance.SnapshotSelectedDate.Value);
                            this.authlist.snapShotDetails = snapShotDetails;
                        }

                        // An untagged node is the top placeholder. It gets one root-directory
                        // child named RootNodeName with path "/", and no listing request is made
                        // for it.
                        if (parentNode.Tag == null)
                        {
                            this.authlist.SetChildren(new List<TreeDetails> { new TreeDetails() { Name = RootNodeName, FullPath = "/", ResType = TreeDetails.ResourceType.RootDir } });                           
                            // The disk-image tree lists the device's backup versions; the newest is chosen unless one still listed is.
                            if (this.RestoreType == AuthListType.WimlibLocalTreeview && this.SelectedMachine != null)
                                RestoreViewModelService.Instance.LoadWimVersions(this.SelectedMachine, () =>
                                {
                                    // This runs in the callback once versions are loaded; the
                                    // null-coalescing keeps the lookup key non-null when nothing
                                    // is selected.
                                    if (!RestoreViewModelService.Instance.WimVersions.ContainsKey(this.SelectedWimVersion ?? string.Empty))
                                        RestoreViewModelService.Instance.SelectedWimVersion = RestoreViewModelService.Instance.WimlibVersionList.First();
                                });
                        }
                        else
                        {
                            // A node whose parent is the placeholder is the root directory itself,
                            // so it is marked expanded once and opened.
                            if (parentNode.Parent.Tag == null)
                            {
                                parentNode.IsExpandedOnce = true;
                                parentNode.AssignIsExpanded(true);
                            }

                            treeList.TreelistLoaded += new EventHandler(TreelistLoaded);
                            this.authlist.AuthlistCompleted += new AuthList.AuthlistCompletedHandler(AuthlistCompleted);
                            // The per-type count of AuthlistCompleted subscriptions is incremented
                            // under _subscriptionLock, so increments from code holding the same
                            // lock are not lost.
                            lock (this._subscriptionLock)
                            {
                                this._subscriptionCountByType[this.RestoreType]++;
                            }
                            this.authlist.TreeClearEventRaise += new AuthList.TreeClearEvent(Authlist_TreeClearEventRaise);
                            TreeDetails treeDetail = parentNode.Tag;
                            // Root directories are requested as "/" and all other nodes by their
                            // FullPath. The root entry seeded above already has FullPath "/", so
                            // both routes give the same value for it.
                            this.authlist.GetAuthlistData(this.RestoreType, treeDetail.ResType == TreeDetails.ResourceType.RootDir ? "/" : treeDetail.FullPath);
                            GridViewColumnWidth?.Invoke(parentNode);
                            this.authlist.lstfileitems.Clear();
                        }
                    }
                }
			}
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace(string.Concat("Error in RestoreGridViewModel.GetChildren: ", ex.Message.ToString()));
            }
        }
        
        /// <summary>
        /// Builds the GlobalOperation for restoring to RestoreLocation and awaits the worker.
        /// Fields start with general defaults and are then overridden per RestoreType, so later
        /// blocks win. For example, the local tree's ServerRoot device ID replaces the null that a
        /// non-dedup server forces earlier.
        /// </summary>
        internal async Task RestoreNow(string RestoreLocation, bool IsRestoreToOrigChecked)
        {
            try
            {
                string timestr = "";
                // timestr is filled through the ref parameter and later becomes sSessionFile.
                Util.CreateTimeStampFile(ref timestr);
                // Passed to ThreadInterfaceAsync; it ends true only for snapshot restores.
                bool flag = false;
                ExecuteThread executeThread = new ExecuteThread();
                GlobalOperation globalOperationObject = new GlobalOperation();
                GlobalType.SearchMethods searchMethods = new GlobalType.SearchMethods();
                GlobalType.RenameDetail renameDetail = new GlobalType.RenameDetail();
                globalOperationObject.sUsername = CurrentUserData.Username;
                
                ViewModelService.Instance.IsTreeLoading = false;
                if (this.RestoreType.Equals(AuthListType.OnlineTreeview) || this.RestoreType.Equals(AuthListType.SnaphotTreeview) || this.RestoreType.Equals(AuthListType.TrashTreeview))
                {
                    if (ViewModelService.Instance.SelectedDeviceInRestore != null)
                    {
                        globalOperationObject.deviceID = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                }
            	// On a non-dedup server the device ID is always cleared, undoing the assignment
            	// above; only the local and disk-image blocks set it again.
            	if (!UtilDedup.Instance.IsDedupServer)

            	{
                		globalOperationObject.deviceID = null;
            	}
                // E.g. a version "3" on a non-dedup server gives sRestoreVersion "3". On a dedup
                // server it gives "0", yet SystemVersionRestoreNumber below is still 3.
                if (!string.IsNullOrEmpty(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum) && !UtilDedup.Instance.IsDedupServer)
                {
                    globalOperationObject.sRestoreVersion = RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum;
                }
                else
                {
                    globalOperationObject.sRestoreVersion = "0";
                }
                int systemRestoreNumber = 0;
                if (!string.IsNullOrEmpty(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum))
                {
                    // A non-numeric version makes Convert.ToInt32 throw; the catch logs it and no
                    // restore starts.
                    systemRestoreNumber = Convert.ToInt32(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum);
                }
                globalOperationObject.SystemVersionRestoreNumber = systemRestoreNumber;
                globalOperationObject.sPassword = CurrentUserData.Password;
                globalOperationObject.sPvtKey = CurrentUserData.PrivateKey;
                globalOperationObject.sSourcePath = "/";
                globalOperationObject.sDestPath = RestoreLocation;
                globalOperationObject.nTotRetryCount = 100;
                globalOperationObject.OpName = "restore";
                globalOperationObject.OpType = "Restore";
                globalOperationObject.sVSSTempPath = CurrentUserData.AppPath;
                globalOperationObject.sLocalTemp = string.Concat(CurrentUserData.ProfileName, "\\RestoreTemp");
                // Version restores read the fixed "ListViewRestoreSet" set file; all others use
                // this grid's RestoreFileName.
                if (ViewModelService.Instance.IsVersionRestore)
                {
                    globalOperationObject.sBkpsetFile = ViewModelUtility.GetRestoreSetDataFileName("ListViewRestoreSet");
                }
                else

                {
                    globalOperationObject.sBkpsetFile = ViewModelUtility.GetRestoreSetDataFileName(this.RestoreFileName);
                }
                globalOperationObject.sPortablePath = "";
                globalOperationObject.sSessionFile = timestr;
                globalOperationObject.sPortNum = "443";
                globalOperationObject.bIsLocalBackup = false;
                globalOperationObject.IsMappedDriveBackup = false;
                globalOperationObject.IsImpersonationRequired = false;
                if (this.RestoreType.Equals(AuthListType.TrashTreeview))
                {
                    flag = false;
                    globalOperationObject.isTrashRestore = true;
                }
                else
                {

                    globalOperationObject.isTrashRestore = false;
                }
                if (this.RestoreType.Equals(AuthListType.SnaphotTreeview))
                {
                    globalOperationObject.IsSnapShotRestore = true;
                    flag = true;
                }
                else
                {
                    globalOperationObject.IsSnapShotRestore = false;
                }
                // Local-tree restores switch to local, mapped-drive and impersonated mode and use
                // the device's ServerRoot as the device ID.
                if (this.RestoreType.Equals(AuthListType.LocalTreeview))
                {
                    globalOperationObject.bIsLocalBackup = true;
                    globalOperationObject.IsMappedDriveRestore = true;
                    // The portable path is the image-backup-set root for sAppPath, followed by the
                    // user name and a trailing backslash.
                    globalOperationObject.sPortablePath = string.Concat(this.ObjUtil.GetPortablePath(globalOperationObject.sAppPath, BackupSetType.ImageBackupSets), globalOperationObject.sUsername, "\\");
                    globalOperationObject.nPortable = UserDetails.IDRIVEAPPLICATION;
                    globalOperationObject.IsImpersonationRequired = true;
                    globalOperationObject.deviceID = ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;
                }

                if (this.RestoreType.Equals(AuthListType.WimlibLocalTreeview))
                {
                    globalOperationObject.IsMappedDriveRestore = true;
                }
                // E.g. RestoreLocation "Z:\Docs" has root "Z:\", which matches the Name of a
                // network drive Z:, so the restore is marked as mapped-drive. This check only ever
                // sets the flag and never clears it.
                string dirName = Path.GetPathRoot(RestoreLocation);
                var lst = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Network).Select(drive => drive.Name).ToList();
                if (lst.Any(item => item == dirName))

                {
                    globalOperationObject.IsMappedDriveRestore = true;
                }
                globalOperationObject.org_loc_restore = IsRestoreToOrigChecked;
                // Disk-image restores take the selected version and restore option. They use
                // ServerRoot on dedup servers and DeviceID otherwise, and a portable path under
                // the disk-image set root.
                if (this.RestoreType.Equals(AuthListType.WimlibLocalTreeview))
                {
                    globalOperationObject.bIsWimlibBackup = true;
                    globalOperationObject.Wim_Version = RestoreViewModelService.Instance.SelectedWimVersion;
                    // Disk-image restores never target the original location, whatever the caller
                    // passed.
                    globalOperationObject.org_loc_restore = false;
                    globalOperationObject.WimRestoreType = RestoreViewModelService.Instance.SelectedWimRestoreOption;
					if (UtilDedup.Instance.IsDedupServer)
					{
                        globalOperationObject.deviceID = ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;
					}
					else
					{
                        globalOperationObject.deviceID = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                    globalOperationObject.sPortablePath = string.Concat(this.ObjUtil.GetPortablePath(globalOperationObject.sAppPath, BackupSetType.Wimlib_ImageBackupSets), globalOperationObject.sUsername, "\\");
                }
                globalOperationObject.IsMultiEngineBackup = true;
                globalOperationObject.sTerminateFile = string.Concat("restore_term_", globalOperationObject.sUsername, ".txt");
                globalOperationObject.bNoMirrorPath = true;
                EVSDBStatus eVSDBStatu = new EVSDBStatus();
                eVSDBStatu.UpdateFastRestoreStatus();
                // A destination starting with a backslash is treated as UNC and connected first.
                if (globalOperationObject.sDestPath.StartsWith("\\"))
                {
                    string returnErrorString = string.Empty;
                    List<string> ConnectedSuccessfuly = new List<string>();
                    // E.g. "\\server\share\folder" trims to "server\share\folder" and splits into
                    // server, share and folder, giving uncShare "\\server\share". A path with only
                    // a server segment makes driveLabel[1] throw, which the catch logs.
                    string[] driveLabel = globalOperationObject.sDestPath.Trim(new char[] { '\\' }).Split(new char[] { '\\' });
                    string uncShare = string.Concat("\\\\", driveLabel[0], "\\", driveLabel[1]);
                    MapDriveUNCInfo infoForrest = this.ObjUtil.ReadMapInformation("", uncShare, false, false);
                    if (infoForrest == null)
                    {
                        // With no stored entry for the share, the stored entry for the server name
                        // alone is tried.
                        infoForrest = this.ObjUtil.ReadMapInformation("", driveLabel[0], false, false);
                    }
                    // With no stored entry at all, null user name and password are passed.
                    this.ObjUtil.CheckNetUseCommand(uncShare, (infoForrest != null ? infoForrest.UserName : null), (infoForrest != null ? infoForrest.Password : null), ref ConnectedSuccessfuly, ref returnErrorString, "", false);
                }
                // Sent before the new worker is registered and started.
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(globalOperationObject.sUsername, false, "0"));
                // The worker is registered under OperationType.Restore before it runs.
                CurrentUserData.SetDictionary(OperationType.Restore, executeThread);
                // Only snapshot restores pass a SnapshotDetail, spanning startDate to the selected
                // snapshot date; all others pass null.
                if (!globalOperationObject.IsSnapShotRestore)
                {
                    await executeThread.ThreadInterfaceAsync(globalOperationObject, searchMethods, renameDetail, flag, null);
                }
                else
                {
                    GlobalType.SnapshotDetail snapshotDetail = new GlobalType.SnapshotDetail()
                    {
                        startDate = this.startDate.Value,
                        endDate = RestoreViewModelService.Instance.SnapshotSelectedDate.Value
                    };
                    await executeThread.ThreadInterfaceAsync(globalOperationObject, searchMethods, renameDetail, flag, snapshotDetail);
                }
                // Reached only when the worker task completes without throwing; after an exception
                // the search list view is left as it was.
                this.IsSearchListViewEnabled = true;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace(string.Concat("Error in RestoreGridViewModel.RestoreNow: ", ex.Message.ToString()));
            }
        }
    }
}
