/*
 * Runs the restore tree for one tree type (online, local, wimlib local, snapshot or trash). It
 * decides which context-menu items show for the selected node or the search grid, reports whether
 * anything is checked, and writes the checked paths to a per-user restore-set file. It also winds
 * down loading when a listing finishes, answers tree-model queries and reloads a node.
 * AssignTreeviewType must run first, because RestoreType drives nearly every other decision here.
 * Most methods work on the shared _treeList and compare RestoreType with
 * ViewModelService.Instance.authlistType. The per-type subscription counter is only changed under
 * _subscriptionLock.
 */
using System;
using BriveDor.ViewModels.BaseViewModels;
using TreeControls.Tree;
using TreeControls.TreeSort;
using System.Resources;
using System.Text;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Models;
using BriveDor.ViewModels.ViewModelServices;
using System.Diagnostics.CodeAnalysis;
using Client.Utility;
using IxteZo;
using IxteZo.RestoreModel;
using IDComponent.Utility;
using System.Linq;
using IDComponent.AppResource;
using System.IO;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        #region Delegates, Custom Events and Event Handlers

        /// <summary>
        /// Sets the visibility flags of every context-menu item for either the node menu (false) or
        /// the search menu (true). Several flags are written more than once, so the last assignment
        /// decides. A later block can override an earlier one, for example the device and trash
        /// step at the end of the node path.
        /// </summary>
        private void OnContextMenuOpeningHandler(bool isContxtSearchMenu)
        {
            // The search text is cleared before any early return, so every opening starts with an
            // empty search box.
            ContextMenuSearchText = "";
            // Only the view model whose tree type matches the globally active type updates its
            // flags. Past this point authlistType and RestoreType are equal.
            if (ViewModelService.Instance.authlistType != RestoreType)
            {
                return;
            }

            TreeDetails currentSelectedNodeDetails = null;
            if (_treeList.SelectedNode != null)
            {
                currentSelectedNodeDetails = _treeList.SelectedNode.Tag;
            }

            // The search menu can go on without a selected node, but the node menu needs one.
            if (!isContxtSearchMenu && (currentSelectedNodeDetails == null))
            {
                return;
            }
            bool isDedup = UtilDedup.Instance.IsDedupServer;
            // Device quota shows only on dedup servers, only for a device node, and only in the
            // online, local or wimlib local tree. For example, a device node in the trash tree on
            // a dedup server gets false.
            GetDeviceQuotaVisibilty = (isDedup == true && currentSelectedNodeDetails != null && currentSelectedNodeDetails.ResType == TreeControls.Tree.TreeDetails.ResourceType.Device && ((RestoreType == AuthListType.OnlineTreeview) || (RestoreType == AuthListType.LocalTreeview || (RestoreType == AuthListType.WimlibLocalTreeview))));
            IsRefreshCMVisible = CanContextMenuRefreshCommandExecute();
            IsReIndexFilesFoldersVisible = canReIndexFilesFoldersCommandExecute();

            // In a non-online tree, the node menu leaves IsShareCMVisible at its previous value
            // here. Later blocks may still set it.
            if (AuthListType.LocalTreeview == ViewModelService.Instance.authlistType || AuthListType.WimlibLocalTreeview == ViewModelService.Instance.authlistType)
            {
                IsShareCMVisible = false;
            }
            else if ((currentSelectedNodeDetails != null && !isContxtSearchMenu && currentSelectedNodeDetails.Name == "My account" && UtilDedup.Instance.IsDedupServer))//issue fix for #13585#note-3(1)
            {
                IsShareCMVisible = false;
            }
            else
            {
                if (!isContxtSearchMenu)
                {
                    if (RestoreType == AuthListType.OnlineTreeview)
                    {
                        IsShareCMVisible = true;
                    }
                }
                else
                {
                    IsShareCMVisible = true;
                }
            }
            // The RecreateDB key is read from the user's profile settings under the app path, the
            // common folder and the user name. The flag turns on only when the value is exactly
            // "1". Otherwise, for this node, it keeps its previous value.
            if (currentSelectedNodeDetails != null && (currentSelectedNodeDetails.Name == "My account") && (!UserDetails.GetUserDetailsObj().bIsRsyncUser))
            {
                GlobalOperation objGlobalOperation = new GlobalOperation();
                string sReCreateDBVisible = string.Empty;
                ObjUtil.ReadUserProfile(
                objGlobalOperation.sAppPath + IBCOMMON + "\\" + objGlobalOperation.sUsername + "\\",
                IBWINSERVERINI,
                ELMERAIDRIVE,
                "RecreateDB", ref sReCreateDBVisible);
                //#13731 - Recreate DB must be visible only for MY account 
                if (sReCreateDBVisible.Equals("1"))
                {
                    IsRecreateDBVisible = true;
                }
            }
            else
            {
                IsRecreateDBVisible = false;
            }
            #region Done
            // This is the node-menu path. The previous-version flag computed here is computed
            // again near the end of this block for every node.
            if (!isContxtSearchMenu)
            {
                IsPreviousVersionCMVisible = CanPreviousVersionCOmmandExecute();
                if (RestoreType != AuthListType.TrashTreeview)
                {
                    IsFolderSizeCMVisible = canGetFolderSizeCommandExecute();
                }

                // If the selection has gone, the return also skips the search-item step at the end
                // of the method.
                if (_treeList.SelectedNode != null)
                {
                    currentSelectedNodeDetails = _treeList.SelectedNode.Tag;
                }
                else
                {
                    return;
                }

                // The rename text starts as the node name, so the rename box opens prefilled.
                ContextMenuNonDedupRenameText = currentSelectedNodeDetails.Name;

                // For files, rename is decided three times in a row. First by server kind and tree
                // type, then by product type and local tree, then by the "backup_nightly" name
                // test. Example: a non-dedup online file named "Backup_Nightly.log" ends with
                // rename hidden.
                if (currentSelectedNodeDetails.ResType == TreeControls.Tree.TreeDetails.ResourceType.File)
                {
                    if (!UtilDedup.Instance.IsDedupServer)
                    {
                        if ((ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB) || RestoreType == AuthListType.WimlibLocalTreeview || (RestoreType == AuthListType.LocalTreeview))
                        {
                            IsNonDedupRenameToVisible = false;
                        }
                        else
                        {
                            IsNonDedupRenameToVisible = true;
                        }
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                    }

                    // File nodes never offer restore versions or re-indexing, whatever was
                    // computed before.
                    IsNonDedupRestoreVersionsVisible = false;
                    IsReIndexFilesFoldersVisible = false;
                    if (UserDetails.IDRIVEAPPLICATION == (int)BriveDor.ViewModels.Models.Enums.ProductType.ElmeRaWin || UserDetails.IDRIVEAPPLICATION == (int)BriveDor.ViewModels.Models.Enums.ProductType.IVaultWin || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                        IsNonDedupRenameToVisible = false;
                    else if (!UtilDedup.Instance.IsDedupServer)
                    {
                        if ((ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB) || (RestoreType == AuthListType.WimlibLocalTreeview || (RestoreType == AuthListType.LocalTreeview)))
                        {
                            IsNonDedupRenameToVisible = false;
                        }
                        else
                        {
                            IsNonDedupRenameToVisible = true;
                        }
                    }
                    // The case-insensitive "backup_nightly" check runs last, and it keeps the
                    // product-type rule above for non-dedup servers outside the local trees.
                    if (currentSelectedNodeDetails.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1)
                    {
                        if (!UtilDedup.Instance.IsDedupServer && RestoreType != AuthListType.WimlibLocalTreeview && RestoreType != AuthListType.LocalTreeview && UserDetails.IDRIVEAPPLICATION != (int)BriveDor.ViewModels.Models.Enums.ProductType.ElmeRaWin && UserDetails.IDRIVEAPPLICATION != (int)BriveDor.ViewModels.Models.Enums.ProductType.IVaultWin)
                            IsNonDedupRenameToVisible = true;
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                    }
                    // This hides previous versions for files in local, wimlib and trash trees. The
                    // block further down repeats this test for files.
                    if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                    {
                        IsPreviousVersionCMVisible = false;
                    }
                }
                else
                {
                    // For folders and devices, a few names get fixed rules. "My account" loses
                    // rename and restore versions. "My Device" loses both but gains re-index.
                    // "encrypted_data", or any name containing "backup_nightly", loses rename.
                    if ((currentSelectedNodeDetails.Name != "My account"))
                    {
                        if (currentSelectedNodeDetails.Name != "My Device")
                        {
                            if (currentSelectedNodeDetails.Name.ToLowerInvariant() != "encrypted_data" && currentSelectedNodeDetails.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1)
                            {
                                IsNonDedupRenameToVisible = true;
                            }
                            else
                                IsNonDedupRenameToVisible = false;
                            // The share test is a case-insensitive substring match, while the
                            // rename test above needs the whole name. For example,
                            // "Encrypted_Data_old" hides sharing but leaves rename on.
                            if (IsShareCMVisible && currentSelectedNodeDetails.Name.ToLowerInvariant().IndexOf("encrypted_data", 0) != -1)//issue fix for #13585#note-3(2)
                                IsShareCMVisible = false;
                        }
                        else
                        {
                            IsNonDedupRenameToVisible = false;
                            IsReIndexFilesFoldersVisible = true;
                            IsNonDedupRestoreVersionsVisible = false;
                        }

                        // Restore versions are hidden for rsync users, in the local and trash
                        // trees, and on dedup servers. They stay visible otherwise.
                        if (UserDetails.GetUserDetailsObj().bIsRsyncUser || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                        {
                            IsNonDedupRestoreVersionsVisible = false;
                        }
                        else
                        {
                            if (UtilDedup.Instance.IsDedupServer)
                                IsNonDedupRestoreVersionsVisible = false;
                            else
                                IsNonDedupRestoreVersionsVisible = true;
                        }
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                        IsNonDedupRestoreVersionsVisible = false;
                    }
                    // This block can overwrite the per-name rename decision above. In non-local
                    // trees on non-dedup servers rename follows the folder-name choice, unless it
                    // is the trash tree with an optimized DB.
                    if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview)
                    {
                        IsNonDedupRenameToVisible = false;
                        IsNonDedupRestoreVersionsVisible = false;
                    }
                    else if (!UtilDedup.Instance.IsDedupServer)
                    {
                        if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB)
                        {
                            IsNonDedupRenameToVisible = false;
                        }
                        else
                        {
                            IsNonDedupRenameToVisible = currentSelectedNodeDetails.Name != "My account" && currentSelectedNodeDetails.Name != "My Device" && currentSelectedNodeDetails.Name.ToLowerInvariant() != "encrypted_data" && currentSelectedNodeDetails.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1;
                        }
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                    }
                }
                // Folders and devices lose previous versions unless the search grid is on. Other
                // nodes show them only outside the local, wimlib and trash trees, using
                // CanPreviousVersionCOmmandExecute. Example: an online folder with the search grid
                // off is hidden.
                if ((currentSelectedNodeDetails.ResType == TreeControls.Tree.TreeDetails.ResourceType.Folder || currentSelectedNodeDetails.ResType == TreeControls.Tree.TreeDetails.ResourceType.Device) && !IsSearchGridEnabled)
                {
                    IsPreviousVersionCMVisible = false;
                }
                else
                {
                    if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                    {
                        IsPreviousVersionCMVisible = false;
                    }
                    else
                    {
                        IsPreviousVersionCMVisible = CanPreviousVersionCOmmandExecute();
                    }
                }
                // This step runs last on the node path. Device nodes, and every node in the trash
                // tree, lose rename, restore versions and share, whatever was set above.
                if (currentSelectedNodeDetails.ResType == TreeControls.Tree.TreeDetails.ResourceType.Device || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    IsNonDedupRenameToVisible = false;
                    IsNonDedupRestoreVersionsVisible = false;
                    IsShareCMVisible = false;
                }
            }
            #endregion Done
            #region Yet to Complete
            else if (isContxtSearchMenu)
            {
                IsFolderSizeCMVisible = canGetSearchFolderSizeCommandExecute();
                IsPreviousVersionCMVisible = false;
                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    IsPreviousVersionCMVisible = false;
                    if (RestoreType == AuthListType.LocalTreeview)
                        IsShareCMVisible = false;
                }
                else
                {
                    IsPreviousVersionCMVisible = CanSearchPrevVersionCommandExecute();
                }
                if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    if (isContxtSearchMenu && RestoreType == AuthListType.OnlineTreeview)
                        IsShareCMVisible = true;
                    else
                        IsShareCMVisible = false;
                }
            }
            // The search item is hidden in the trash and snapshot trees. This step is reached on
            // both paths unless the node-menu path returned early.
            if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview || ViewModelService.Instance.authlistType == AuthListType.SnaphotTreeview)
            {
                IsSearchCMVisible = false;
            }
            else
            {
                IsSearchCMVisible = CanContextMenuSearchCommandExecute();
            }
            #endregion Done
        }

        #endregion Delegates, Custom Events and Event Handlers

        #region treelist events
        /// <summary>
        /// The tree's Loaded event ends the loading indicator that UpdateTreeView or the listing
        /// start turned on.
        /// </summary>
        private void TreelistLoaded(object sender, EventArgs e)
        {
            IsTreeLoading = false;
        }
        /// <summary>
        /// The clear runs through uiContext, so the items are removed on that context rather than
        /// on the thread that raised the event.
        /// </summary>
        private void Authlist_TreeClearEventRaise()
        {
            uiContext.Send(x => this._treeList.ClearItems(), null);
        }
        #endregion treelist events

        #region ITreeModel Members

        /// <summary>
        /// Every location gets false, so no node starts out checked from an earlier state.
        /// </summary>
        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            #region Done
            return false;

            #endregion Done
        }

        /// <summary>
        /// This API is called on each node state change.
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="treeList"></param>
        public async void GetCheckedItem(TreeNode treeNode, TreeList treeList)
        {
            // Both parameters are ignored. The answer comes from this view's _treeList, and the
            // event carries true when at least one node is checked.
            if (_treeList.CheckedNodes.Count > 0)
            {
                IsRestoreTreeAnyItemIsCheckedEvent?.Invoke(true);

            }
            else
            {
                IsRestoreTreeAnyItemIsCheckedEvent?.Invoke(false);
            }

        }

        /// <summary>
        /// EnumRstSet is cleared on each call, so it holds only the nodes checked now. Paths are
        /// written one per line in UTF-16.
        /// </summary>
        public void SaveRestoreSet()
        {
            EVSGlobals _objEVSGlobals = new EVSGlobals();
            GlobalOperation _swGlobal = new GlobalOperation();
            try
            {
                EnumRstSet.Clear();

                foreach (TreeNode tn in _treeList.CheckedNodes)
                {
                    // Paths are deduplicated twice, by this Contains test and by Distinct below.
                    // Two checked nodes with the same FullPath produce one line.
                    if (!EnumRstSet.Contains(tn.Tag.FullPath))
                    {
                        EnumRstSet.Add(tn.Tag.FullPath);
                    }
                }

                StringBuilder RestoreString = new StringBuilder();
                string settoFileData = "";
                EnumRstSet = EnumRstSet.Distinct().ToList();
                foreach (string rstFiles in EnumRstSet)
                {
                    // For the two listed product types every path gets forward slashes. For other
                    // products only the local tree does. Example: "C:\Data\a.txt" becomes
                    // "C:/Data/a.txt".
                    if ((UserDetails.IDRIVEAPPLICATION == (int)BriveDor.ViewModels.Models.Enums.ProductType.ElmeRaWin || UserDetails.IDRIVEAPPLICATION == (int)BriveDor.ViewModels.Models.Enums.ProductType.IVaultWin))
                    {
                        settoFileData = rstFiles.Replace('\\', '/');
                    }
                    else
                    {
                        settoFileData = (RestoreType.Equals(AuthListType.LocalTreeview) ? rstFiles.Replace('\\', '/') : rstFiles);
                    }
                    // Each path ends with Environment.NewLine, so the text ends with a line break.
                    // With nothing checked, an empty file is written.
                    RestoreString.Append(settoFileData + Environment.NewLine);
                }

                // Creates the per-user folder under the app path and common folder before any
                // write.
                if (!Directory.Exists(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername))
                {
                    Directory.CreateDirectory(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername);
                }

                // The target file is chosen from the server kind and tree type. On non-dedup
                // servers, the local tree goes to LocalRestoreSet.txt and every other tree goes to
                // the resource-named file. On dedup servers, online and wimlib go to the
                // resource-named file, trash and snapshot go to ListViewRestoreSet.txt, and local
                // goes to LocalRestoreSet.txt.
                bool isSaveRestoreToFile = (UtilDedup.Instance.IsDedupServer) ? ((!RestoreType.Equals(AuthListType.LocalTreeview)) && (!RestoreType.Equals(AuthListType.TrashTreeview))) : !RestoreType.Equals(AuthListType.LocalTreeview);
                bool isDeleteRestoreFile = (UtilDedup.Instance.IsDedupServer) ? ((!RestoreType.Equals(AuthListType.LocalTreeview)) && (!RestoreType.Equals(AuthListType.SnaphotTreeview))) : !RestoreType.Equals(AuthListType.LocalTreeview);
                if (isSaveRestoreToFile && isDeleteRestoreFile)
                {
                    // The old file is deleted before the new text is written in UTF-16
                    // (Encoding.Unicode).
                    IDComponent.Utility.Util.Delete(false, _swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\" + ResourceDictionary.Resources.GetResource("RestoresetFileName"));
                    IDComponent.Utility.SecureFile.WriteAllText(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\" + ResourceDictionary.Resources.GetResource("RestoresetFileName"), RestoreString.ToString(), Encoding.Unicode);
                }
                else
                {
                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        if (!RestoreType.Equals(AuthListType.LocalTreeview))
                        {
                            if (RestoreType.Equals(AuthListType.TrashTreeview) || RestoreType.Equals(AuthListType.SnaphotTreeview))
                            {
                                if (File.Exists(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\ListViewRestoreSet.txt"))
                                {
                                    IDComponent.Utility.Util.Delete(false, _swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\ListViewRestoreSet.txt");
                                }
                                IDComponent.Utility.SecureFile.WriteAllText(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\ListViewRestoreSet.txt", RestoreString.ToString(), Encoding.Unicode);
                                // The return keeps trash and snapshot on dedup servers from also
                                // writing LocalRestoreSet.txt below.
                                return;
                            }
                        }
                    }

                    // Reached for the local tree on either server kind.
                    IDComponent.Utility.Util.Delete(false, _swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\LocalRestoreSet.txt");
                    IDComponent.Utility.SecureFile.WriteAllText(_swGlobal.sAppPath + "\\" + ObjUtil.IBCOMMON + "\\" + _swGlobal.sUsername + "\\LocalRestoreSet.txt", RestoreString.ToString(), Encoding.Unicode);

                }

            }
            catch (Exception ex)
            {
                // Any failure is only traced. The caller gets no signal, and a partly done
                // delete-and-write is left as it is.
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SaveRestoreSet: " + ex.Message.ToString());
            }
        }


        /// <summary>
        /// Runs when one listing for this tree type finishes. It lowers the pending count,
        /// refreshes when several devices appear, and ends loading once nothing is pending. It then
        /// checks the root of the active tree when every non-device top-level node is checked, and
        /// sets the watermark.
        /// </summary>
        private void AuthlistCompleted()
        {
            try
            {
                #region subscrption count

                // The counter is shared per tree type, so the decrement and the later test are
                // both taken under _subscriptionLock.
                lock (_subscriptionLock)
                {
                    _subscriptionCountByType[RestoreType]--;
                }

                int count = 0;

                foreach (object rn in _treeList.Items)
                {
                    if (((TreeNode)rn).Tag.ResType == TreeControls.Tree.TreeDetails.ResourceType.Device)
                    {
                        count++;
                    }
                }

                // Example: two device nodes at the top level trigger RefreshCommandExecute. One
                // device node does not.
                if (count > 1)
                {
                    count = 0;
                    RefreshCommandExecute();
                }

                lock (_subscriptionLock)
                {
                    // The clamp keeps extra completions from leaving a negative count. With two
                    // pending listings, the first completion leaves 1 and loading stays on.
                    if (_subscriptionCountByType[RestoreType] <= 0)
                    {
                        _subscriptionCountByType[RestoreType] = 0;
                        IsTreeLoading = false;
                        RestoreViewModelService.Instance.RestoreVM.IsLoading = false;
                    }

                }

                // This works on the online tree view model held by the service, not necessarily
                // this instance. Device nodes are skipped whether checked or not. An unchecked or
                // indeterminate (null) non-device node stops the scan. The root is checked only
                // when there is more than one item. Example: device, checked A, checked B gives a
                // checked root.
                if (ViewModelService.Instance.authlistType == AuthListType.OnlineTreeview)
                {
                    bool isOnlineSelected = true;

                    foreach (TreeNode node in RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Items)
                    {
                        if (node.IsChecked != null && ((bool)node.IsChecked))
                        {

                        }
                        else
                        {
                            if (node.Tag.ResType != TreeControls.Tree.TreeDetails.ResourceType.Device)
                            {
                                isOnlineSelected = false;
                                break;
                            }

                        }
                    }

                    if (isOnlineSelected && RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Items.Count > 1)
                    {
                        RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Root.IsChecked = true;
                    }
                }

                // This is the same all-checked rule, applied to the express tree view model for
                // the local tree type.
                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                {
                    bool isExpressSelected = true;

                    foreach (TreeNode node in RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Items)
                    {
                        if (node.IsChecked != null && ((bool)node.IsChecked))
                        {

                        }
                        else
                        {
                            if (node.Tag.ResType != TreeControls.Tree.TreeDetails.ResourceType.Device)
                            {
                                isExpressSelected = false;
                                break;
                            }

                        }
                    }

                    if (isExpressSelected && RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Items.Count > 1)
                    {
                        RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Root.IsChecked = true;
                    }
                }
                // This is the same rule again, applied to the wimlib local tree view model.
                if (ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview)
                {
                    bool isExpressSelected = true;

                    foreach (TreeNode node in RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Items)
                    {
                        if (node.IsChecked != null && ((bool)node.IsChecked))
                        {

                        }
                        else
                        {
                            if (node.Tag.ResType != TreeControls.Tree.TreeDetails.ResourceType.Device)
                            {
                                isExpressSelected = false;
                                break;
                            }

                        }
                    }

                    if (isExpressSelected && RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Items.Count > 1)
                    {
                        RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Root.IsChecked = true;
                    }
                }
                // The watermark shows only when the tree has exactly one top-level item. Any other
                // count hides it.
                if (_treeList.Items.Count == 1)
                {
                    IsWaterMarkVisible = true;
                }
                else
                {
                    IsWaterMarkVisible = false;
                }
                #endregion subscrption count
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.AuthlistCompleted: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Device and Folder nodes report children, and File and any other type do not. A parent
        /// that is null or not a TreeDetails throws inside the try and yields false after a trace.
        /// </summary>
        public bool HasChildren(object parent)
        {
            try
            {
                bool bHasChildren = (parent as TreeDetails).ResType == TreeControls.Tree.TreeDetails.ResourceType.Device ||
                        (parent as TreeDetails).ResType == TreeControls.Tree.TreeDetails.ResourceType.Folder;// 1 = Folder, 2 = File, 0 = device

                return bHasChildren;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HasChildren: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Every node reports collapsed, whatever its state in the view.
        /// </summary>
        public bool IsNodeExpanded()
        {
            return false;
        }


        /// <summary>
        /// Reloads the children of the selected item, using SelectedItem rather than SelectedNode.
        /// File nodes are left alone. With no selection, the exception is caught and only traced.
        /// </summary>
        private void RefreshSelectedParent()
        {
            try
            {
                #region Done
                TreeNode parentNode;
                parentNode = _treeList.SelectedItem as TreeNode;

                if (parentNode.Tag.ResType != TreeControls.Tree.TreeDetails.ResourceType.File)
                {
                    // A null (mixed) or false check state becomes false, and a checked node stays
                    // checked while its children reload.
                    if (!(parentNode.IsChecked ?? false))
                    {
                        parentNode.IsChecked = false;
                    }

                    if (parentNode.IsExpanded)
                    {
                        // An expanded node loses its children one at a time from the end, so the
                        // indices still left stay valid. A collapsed node is cleared in one call.
                        for (int i = parentNode.Children.Count - 1; i >= 0; i--)
                        {
                            parentNode.RemoveChildAt(i);
                        }
                    }
                    else
                    {
                        parentNode.Children.Clear();
                    }

                    // GetChildren runs with the same true flag that UpdateTreeView passes. The
                    // refresh-clicked flag is reset only after the reload request is made.
                    GetChildren(parentNode, _treeList, true);
                    IsContextMenuRefreshClicked = false;
                }
                #endregion Done
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshSelectedParent: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Does nothing when no authlist has been created yet.
        /// </summary>
        public void ClearAuthListTasks()
        {
            if (authlist != null)
            {
                authlist.ClearAll();
            }
        }


        /// <summary>
        /// Reloads the whole tree from the root for the device selected in the restore view. The
        /// finally clears only the service-level loading flag and fires GridViewReset, even after
        /// an exception. This view's IsTreeLoading stays true until TreelistLoaded or
        /// AuthlistCompleted clears it.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void UpdateTreeView()
        {
            try
            {
#region Done
                IsTreeLoading = true;
                ViewModelService.Instance.IsTreeLoading = true;
                // Properties are reset for the selected device with an empty second argument
                // before the root is reloaded.
                SetDefaultProperties(ViewModelService.Instance.SelectedDeviceInRestore, "");
                TreeNode root = _treeList.Root;
                // The root is unchecked so the fresh children do not take on an old check state.
                root.IsChecked = false;
                GetChildren(root, _treeList, true);
                #endregion Done
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.UpdateTreeView: " + ex.Message.ToString());
            }
            finally
            {
                ViewModelService.Instance.IsTreeLoading = false;
                GridViewReset?.Invoke();
            }
        }

        /// <summary>
        /// Maps a view name, matched case-insensitively, to RestoreType, the root name and the
        /// restore file name. Any unknown name becomes the online tree. A null argument throws, is
        /// traced, and leaves the earlier values in place.
        /// </summary>
        public void AssignTreeviewType(object restoreViewName)
        {
            try
            {
                // The flag is reset before the switch, so only the local tree ends with
                // re-indexing allowed.
                isReindexApplicable = false;
                switch (restoreViewName.ToString().ToLowerInvariant())
                {
                    case "localtreeview":
                        RestoreType = AuthListType.LocalTreeview;
                        RootNodeName = "My local";
                        RestoreFileName = "LocalRestoreSet";

                        IsShareCMVisible = false;
                        IsPreviousVersionCMVisible = false;
                        isReindexApplicable = true;
                        this.IsVersionColumnVisible = false;
                        break;
                    case "wimliblocaltreeview":
                        RestoreType = AuthListType.WimlibLocalTreeview;
                        RootNodeName = "My local";
                        RestoreFileName = "WLocalRestoreSet";
                        IsShareCMVisible = false;
                        IsPreviousVersionCMVisible = false;
                        isReindexApplicable = false;
                        this.IsVersionColumnVisible = false;
                        break;
                    // The snapshot and trash cases leave the share, previous-version and
                    // version-column flags at whatever an earlier call set.
                    case "snaphottreeview":
                        RestoreType = AuthListType.SnaphotTreeview;
                        RootNodeName = "My account";
                        RestoreFileName = "ListViewRestoreSet";
                        break;
                    case "trashtreeview":
                        RestoreType = AuthListType.TrashTreeview;
                        // The trash tree uses the list-view file on dedup servers, or when the
                        // user's DB is optimized. It uses the local file otherwise.
                        if (UtilDedup.Instance.IsDedupServer || ObjUtil.IsOptimizedDB(BriveDor.ViewModels.Utility.CurrentUserData.Username))
                            RestoreFileName = "ListViewRestoreSet";
                        else
                            RestoreFileName = "LocalRestoreSet";
                        RootNodeName = "My trash";
                        break;
                    case "onlinetreeview":
                    default:
                        RestoreType = AuthListType.OnlineTreeview;
                        this.IsVersionColumnVisible = true;
                        if (UtilDedup.Instance.IsDedupServer)
                        {
                            RootNodeName = "My account";
                        }
                        else
                        {
                            RootNodeName = "My account";
                        }
                        RestoreFileName = "RestoreSetData";
                        break;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.AssignTreeviewType: " + ex.Message.ToString());
            }
        }

        #endregion ITreeModel Members


    }


}
