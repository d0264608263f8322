/*
 * Command handlers and helpers for a restore view that shows backed-up data as a tree (_treeList)
 * and as a list of search results. The can-execute checks enable or disable commands based on the
 * selected tree node or search item. The execute handlers measure folder size, rename a node,
 * re-index data, refresh the tree, restore a version, and collect checked paths for delete or
 * restore. Long work runs on a background task, and while it runs IsTreeLoading is set on this
 * view. Re-indexing is guarded by the shared
 * ViewModelService.GetOperationStatus.IsReindexingComplete flag, and refresh is guarded by the
 * global ViewModelService.Instance.IsTreeLoading. Sorting and selection rebuild or reassign
 * SearchResultList instead of reordering it in place.
 */
using BriveDor.ViewModels.ViewModelServices;
using IxteZo.RestoreModel;
using BriveDor.ViewModels.Utility;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System.Windows.Controls;
using TreeControls.Tree;
using System.Text;
using BriveDor.ViewModels.EVSOperations;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Windows;
using Client.Utility;
using BriveDor.ViewModels.BaseViewModels;
using IDComponent.TCP;
using System.Threading.Tasks;
using Client;
using IDComponent.Utility;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        #region "get folder size command"
        /// <summary>
        /// Returns true only when a node is selected and its tag is a Folder. Any exception, such
        /// as a node with no Tag, makes it return false, so the command is disabled instead of
        /// throwing.
        /// </summary>
        private bool canGetFolderSizeCommandExecute()
        {
            try
            {
                if(_treeList.SelectedNode != null && _treeList.SelectedNode.Tag.ResType == TreeDetails.ResourceType.Folder)
                {
                    return true;
                }
                return false;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Has a side effect: it also sets IsReIndexFilesFoldersVisible, hiding the command for a
        /// selected file and showing it for a selected folder. With no selection, or when
        /// isReindexApplicable is false, visibility is left as it was and the result is false.
        /// </summary>
        private bool canReIndexFilesFoldersCommandExecute()
        {
            try
            {
                if (isReindexApplicable)
                {
                    if (_treeList.SelectedNode != null && _treeList.SelectedNode.Tag.ResType == TreeDetails.ResourceType.File)
                    {
                        IsReIndexFilesFoldersVisible = false;
                        return false;
                    }
                    else if (_treeList.SelectedNode?.Tag.ResType == TreeDetails.ResourceType.Folder)
                    {
                        IsReIndexFilesFoldersVisible = true;
                        return true;
                    }
                }
                return false;
            }
            catch(Exception ex)
            {
                // Errors are logged and the command is reported as disabled.
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.canReIndexFilesFoldersCommandExecute" + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// The search-result counterpart of the folder check. Only items whose FresType is "D" can
        /// have their size measured, so files and an empty selection give false.
        /// </summary>
        private bool canGetSearchFolderSizeCommandExecute()
        {
            try
            {
                if(SelectedItem != null && SelectedItem.FresType == "D")
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Passes the search item's own WimIndexes. In the wim view, CalculateFolderSize then uses
        /// those indexes instead of the selected tree node's indexes, which may not match the
        /// search item.
        /// </summary>
        public void SearchResultGetFolderSizeCommandExecute(object obj)
        {
            try
            {
                CalculateFolderSize(SelectedItem.OrigName, SelectedItem.WimIndexes);
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SearchResultGetFolderSizeCommandExecute: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Measures the folder at the selected tree node's full path. With no selection the null
        /// access throws, and the error is only logged.
        /// </summary>
        private void GetFolderSizeCommandExecute(object o)
        {
            try
            {
                CalculateFolderSize(_treeList.SelectedNode.Tag.FullPath.ToString());
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetFolderSizeCommandExecute: " + ex.Message.ToString());
            }
        }
        #endregion

        #region "get device quota Command"
        /// <summary>
        /// The device quota is measured as the size of the root path "/", using the same route as a
        /// single folder.
        /// </summary>
        private void GetDeviceQuotaCommandExecute(object o)
        {
            try
            {
                CalculateFolderSize("/");
                
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in GetDeviceQuotaCommandExecute: " + ex.Message);
            }
        }
        #endregion

        #region "rename Command"
        /// <summary>
        /// Rename handler for the tree's context menu. The name is trimmed before each check, and
        /// every rejection just returns with no message, except the encrypted-data case. After a
        /// successful rename the parent's children are reloaded from the source instead of being
        /// patched in place.
        /// </summary>
        private async void ContextMenuNonDedupRenameCommandExecute(object o)
        {
            // A blank or whitespace-only name ends the command early, and the context menu stays
            // open.
            if(string.IsNullOrEmpty(ContextMenuNonDedupRenameText.Trim()))
            {
                return;
            }

            // The menu is closed before validation, so a rejected name still closes it without
            // feedback.
            IsContextMenuOpen = false;
            EVSGlobals obj = new EVSGlobals();
            GlobalOperation ops = new GlobalOperation();
            TreeNode selectedTreeNode = null;
            if (_treeList.SelectedNode != null)
            {
                selectedTreeNode = _treeList.SelectedNode;
            }
            // Rejects any name that contains < > / \ " ? * : |, or the character with code 15.
            if (!ContextMenuNonDedupRenameText.Contains('<') && !ContextMenuNonDedupRenameText.Contains('>') && !ContextMenuNonDedupRenameText.Contains('/') && !ContextMenuNonDedupRenameText.Contains('\\')
                && !ContextMenuNonDedupRenameText.Contains((char)15) && !ContextMenuNonDedupRenameText.Contains('\"') && !ContextMenuNonDedupRenameText.Contains('?')
                && !ContextMenuNonDedupRenameText.Contains('*') && !ContextMenuNonDedupRenameText.Contains(':') && !ContextMenuNonDedupRenameText.Contains('|'))
            {
                // For rsync users '#' is also forbidden. Other users may keep it.
                if (!Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser || !ContextMenuNonDedupRenameText.Contains('#'))
                {                                             
                        // A rename needs a selected node, and the reserved display names "My
                        // account" and "My Device" are refused. The comparison is exact and
                        // case-sensitive after trimming.
                        if (selectedTreeNode == null)
                        {
                            return;
                        }
                        else if(ContextMenuNonDedupRenameText.Trim() == "My account" || ContextMenuNonDedupRenameText.Trim() == "My Device")
                        {
                            return;
                        }

                        // Rsync users cannot use "encrypted_data" (in any case), which shows a
                        // message, or any name that begins with "backup_nightly", which is refused
                        // silently.
                        if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                        {
                            if (ContextMenuNonDedupRenameText.Trim().ToLowerInvariant() == "encrypted_data")
                            {
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ENC_FODLER_RENAME"), PopupType.Information, WindowType.Delete);
                                return;
                            }
                            else if (ContextMenuNonDedupRenameText.Trim().ToLowerInvariant().IndexOf("backup_nightly") == 0)
                            {
                                return;
                            }
                        }

                        // The parent's children include the node being renamed. So for rsync
                        // users, a name that matches any sibling, or the node's current name,
                        // aborts the rename.
                        if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                        {
                            foreach (TreeNode child in selectedTreeNode.Parent.Children)
                            {
                                   if (child.Tag.Name == ContextMenuNonDedupRenameText.Trim())
                                   {
                                        return;                                  
                                   }
                            }
                        }

                        IsTreeLoading = true;
                        EVSRename Noderename;
                        // The rename object gets the tree by ref, the trimmed name, and a flag
                        // that is true only for the local tree view.
                        Noderename = new EVSRename(ref _treeList, ContextMenuNonDedupRenameText.Trim(),(RestoreType == AuthListType.LocalTreeview));
                        // Pumps pending Windows Forms messages so the loading state can be drawn
                        // before the rename starts.
                        System.Windows.Forms.Application.DoEvents();
                        TreeList objTree = RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList;
                        // The selected node is captured in a local so the background lambda works
                        // on the node chosen when the command ran.
                        var nodeSelected = selectedTreeNode;

                        // The rename runs off the UI thread against the node selected in this
                        // view.
                        await Task.Run(() =>
                        {
                            Noderename.cont_Rename(nodeSelected);
                        });

                        // After the await, the parent is taken from the tree's current
                        // SelectedItem.
                        TreeNode parentnode = ((_treeList.SelectedItem) as TreeNode).Parent; 
                        int count = parentnode.Children.Count;
                        // Removing index 0 once per original child empties the list no matter how
                        // the indexes shift. GetChildren then reloads the parent's children.
                        for (int i = 0; i < count; i++)
                        {
                            parentnode.RemoveChildAt(0);
                        }
                        GetChildren(parentnode, _treeList, true);                    
                }
            }

        }
        #endregion
        
        #region "reindex files/folders Command"
        /// <summary>
        /// IsReindexingComplete works as a shared busy flag. A second call while one is running
        /// returns at once. The flag is cleared before the confirmation dialog and set back to true
        /// on every exit: when the user declines, after success, and in the catch.
        /// </summary>
        private async void ReIndexFilesFoldersCommandExecute(object o)
        {
            GlobalOperation objOper = new GlobalOperation();
            try
            {
                if(!ViewModelService.GetOperationStatus.IsReindexingComplete)
                {
                    return;
                }
               
                ViewModelService.GetOperationStatus.IsReindexingComplete = false;

                // Nothing is rebuilt unless the user confirms the dialog.
                if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_ARRANGEANDVERIFYPDATA"), PopupType.Question, WindowType.Delete))
                {
                    WriteLog dbRecreate = new WriteLog();
                    IsTreeLoading = true;

                    // The database rebuild for the selected machine's ServerRoot runs on the
                    // thread pool. The handler resumes when it finishes.
                    await Task.Run(() => dbRecreate.DBRecreation(SelectedMachine.ServerRoot));
                    // Writes "2" into terminate_reindex.txt under the application path's IDTEMP
                    // folder. Then the flag is restored and the tree is refreshed.
                    ObjUtil.WriteFile(objOper.sAppPath + @"IDTEMP\", "terminate_reindex.txt", "2", Encoding.Unicode, false);
                    ViewModelService.GetOperationStatus.IsReindexingComplete = true;
                    RefreshCommandExecute();
                }
                ViewModelService.GetOperationStatus.IsReindexingComplete = true;
            }
            catch (Exception ex)
            {
                ViewModelService.GetOperationStatus.IsReindexingComplete = true;
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ReIndexFilesFoldersCommandExecute: " + ex.Message.ToString());
            }
        }


        /// <summary>
        /// Dbrecreation
        /// </summary>
        /// <param name="o"></param>
        private void ReCreateDbCommandExecute(object o)
        {

            // Builds the backup set name as "Default BackupSet_" followed by the stripped profile
            // name. It then sends a cleanup and database-recreation command over the shared TCP
            // client. The command carries the user name, the profile name, that set name and an
            // empty string, and its ProfileName is the stripped current profile. No reply is
            // handled here.
            string strbsetpath = "Default BackupSet";
            strbsetpath = strbsetpath + "_" + Util.StripSpecialChars(UserDetails.GetUserDetailsObj().sProfilename);
            GlobalOperation objOper = new GlobalOperation();
            TCPClientWrapper.Instance.SendMessage(new StartArchiveCleanupDBRecreationCommand(objOper.sUsername, objOper.sprofilename, strbsetpath, string.Empty) 
            { ProfileName = Util.StripSpecialChars(Util.GetCurrentProfilename()) });
        }

        #endregion

        #region "Restore versions Command"
        /// <summary>
        /// A non-null parameter is parsed with Int16.Parse into the shared _NondedupVersion on the
        /// common grid, so a non-numeric value throws. A null parameter keeps the version chosen
        /// earlier.
        /// </summary>
        private void NonDedupRestoreVersionsCommandExecute(object o)
        {
            if (o != null)
            {
                RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion = Int16.Parse(o.ToString());
            }

            string strVersion = string.Empty;

            // Turns the zero-based version into the ordinal text for the message. 0 gives empty
            // text, 1 gives "2nd ", 2 gives "3rd ", and any other value gives n+1 followed by "th
            // ", so 4 gives "5th ".
            if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 0)
            {
                strVersion = string.Empty;
            }
            else if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 1)
            {
                strVersion = "2nd ";
            }
            else if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 2)
            {
                strVersion = "3rd ";
            }
            else
            {
                strVersion = Convert.ToString(RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion + 1) + "th ";
            }

            // The restore starts only after confirmation. It runs through the common grid with the
            // non-dedup flag set, false, and an empty string.
            if (BriveDorMessageBoxForm.ShowYesNoDialog(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_VER_RST_EVS"), strVersion), PopupType.Question, WindowType.Delete))
            {
                bool bIsNonDedup = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid.RestoreNowCommandExecute(bIsNonDedup, false, "");
            }
        }
        #endregion


        #region "Calculate Folder size"
        /// <summary>
        /// Declared async void, so callers cannot await it. Failures are logged here instead of
        /// reaching the caller. IsTreeLoading is true for the whole call and is cleared both on
        /// completion and on error.
        /// </summary>
        private async void CalculateFolderSize(string folderPath,string WimIndexes= "")
        {
            try
            {
                IsTreeLoading = true;
                EVSGlobals obj = new EVSGlobals();
                // A device id is set only for a dedup server. The local and wim-local views use
                // the selected device's ServerRoot, and every other view uses its DeviceID.
                if (UtilDedup.Instance.IsDedupServer)
                {
                    if (ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                    {
                        obj.DeviceId = ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;
                    }
                    else
                    {
                        obj.DeviceId = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                }
                Client.ClientEVSOperations.EVSGetFolderSize wrapper;
                // The first check reads the global authlistType. The later branches read this
                // view's RestoreType.
                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                {
                    wrapper = new Client.ClientEVSOperations.EVSGetFolderSize(folderPath, obj, true);
                    wrapper.IsWimFolder = false;
                }
                else if (RestoreType == AuthListType.WimlibLocalTreeview)
                {
                    wrapper = new Client.ClientEVSOperations.EVSGetFolderSize(folderPath, obj, true);
                    wrapper.IsWimFolder = true;
                    // An empty WimIndexes means the call came from the tree, so the selected
                    // node's Indexes are used. Search results pass their own indexes.
                    if(string.IsNullOrEmpty(WimIndexes))
                    {
                        wrapper.Indexes = _treeList.SelectedNode.Tag.Indexes;
                    }
                    else
                    {
                        wrapper.Indexes = WimIndexes;
                    }
                }
				else if (RestoreType == AuthListType.SnaphotTreeview)
                {
                    // Snapshot views use the four-argument constructor and leave IsWimFolder at
                    // its default.
                    wrapper = new Client.ClientEVSOperations.EVSGetFolderSize(folderPath, obj, false, true);
                }
                else
                {
                    wrapper = new Client.ClientEVSOperations.EVSGetFolderSize(folderPath, obj);
                    wrapper.IsWimFolder = false;
                }
                // IsTreeLoading is cleared only after the size request completes.
                await wrapper.cont_GetFolderSizeAsync (true);
                IsTreeLoading = false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.CalculateFolderSize: " + ex.Message.ToString());
                IsTreeLoading = false;
            }
        }
        #endregion

        #region "refresh command"
        /// <summary>
        /// An object-parameter overload for command binding. It forwards to the parameterless
        /// refresh.
        /// </summary>
        public void RefreshCommandExecute(object obj)
        {
            RefreshCommandExecute();
        }

        private void RefreshCommandExecute()
        {
            try
            {
                // Refresh is skipped entirely while the global tree load is in progress. Otherwise
                // the tree is cleared and rebuilt only when the global authlistType matches this
                // view's type, but the subscription count for this type is reset in either case.
                if (!ViewModelService.Instance.IsTreeLoading)
                {
                    if (ViewModelService.Instance.authlistType == this.RestoreType)
                    {
                        ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), true);

                        ClearAuthListTasks();

                        // Send runs synchronously on the UI context, so the tree is fully cleared
                        // before UpdateTreeView rebuilds it.
                        uiContext.Send(x => _treeList.ClearItems(), null);

                        uiContext.Send(x => UpdateTreeView(), null);
                    }

                    // _subscriptionCountByType is guarded by _subscriptionLock.
                    lock (_subscriptionLock)
                    {
                        _subscriptionCountByType[this.RestoreType] = 0;
                    }
                }                
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshCommandExecute: " + ex.Message.ToString());
            }
        }
        #endregion


        #region " Backup methods"

        /// <summary>
        /// Collects checked paths for deletion. For the local view it reads the express tree's
        /// checked nodes, turns '/' into '\' and drops the root "\". On a dedup server each path is
        /// then prefixed with "\" and the machine's ServerRoot, so "/docs/a.txt" on root R1 becomes
        /// "\R1\docs\a.txt". Other views keep forward-slash paths from this tree and drop "/". The
        /// result is empty when nothing is checked and null on an exception.
        /// </summary>
        public List<string> GetCheckedItemsToDelete()
        {
            try
            {
                List<string> lstBkSetData = new List<string>();
                if (RestoreType == AuthListType.LocalTreeview)
                {
                    lstBkSetData = (from x in RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.CheckedNodes
                                    select x.Tag.FullPath.Replace('/', '\\') into z
                                    where !z.Equals(@"\")
                                    select z).Distinct().ToList();

                    lstBkSetData = lstBkSetData.Where(x => !x.Equals("/")).Distinct().ToList();
                    if (lstBkSetData.Count == 1 && lstBkSetData[0] == @"\")
                    {
                        lstBkSetData.Clear();
                        return lstBkSetData;
                    }

                    // Drops any path that lies under another checked path, so only the topmost
                    // selections are sent.
                    lstBkSetData = RemoveDuplicates(lstBkSetData);

                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        lstBkSetData = lstBkSetData.Select(item => @"\" + SelectedMachine.ServerRoot + item).ToList();
                    }

                    return lstBkSetData;
                }

                lstBkSetData = (from x in _treeList.CheckedNodes
                                select x.Tag.FullPath into z
                                where !z.Equals(@"/")
                                select z).Distinct().ToList();

                lstBkSetData = lstBkSetData.Where(x => !x.Equals("/")).Distinct().ToList();
                lstBkSetData = RemoveDuplicates(lstBkSetData);

                return lstBkSetData;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetCheckedItemsToDelete: " + ex.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Removes duplicates.
        /// </summary>
        /// <param name="lstBkSetData">The LST bk set data.</param>
        /// <returns></returns>
        private List<string> RemoveDuplicates(List<string> lstBkSetData)
        {
            // Lists with zero or one entry are returned as they are. Longer lists are pruned
            // through a copy, and the result is collected in Allitems. On an exception the
            // original list is returned.
            List<string> Allitems = new List<string>();
            try
            {
                List<string> lstitems;

                lstitems = lstBkSetData.ToList();
                if (lstitems.Count > 1)
                {
                    RemoveSubFoders(Allitems, lstitems);
                    lstBkSetData = Allitems;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RemoveDuplicates: " + ex.Message.ToString());
                return lstBkSetData;
            }
            return lstBkSetData;
        }

        /// <summary>
        /// Removes the sub foders.
        /// </summary>
        /// <param name="Allitems">The allitems.</param>
        /// <param name="lstfolders">The lstfolders.</param>
        private void RemoveSubFoders(List<string> Allitems, List<string> lstfolders)
        {
            try
            {
                // Sorting case-insensitively puts a parent ahead of the paths that extend it. Each
                // pass keeps the first remaining item and removes it and every entry that starts
                // with it plus '/' or '\'. The recursion continues until the list is empty. For
                // ["\c", "\a\b", "\a"] it keeps "\a", drops "\a\b", then keeps "\c".
                lstfolders.Sort(StringComparer.InvariantCultureIgnoreCase);
                Allitems.Add(lstfolders[0]);
                string firstItem = lstfolders[0];
                // Trailing separators are trimmed so that "\a\" still prunes "\a\b".
                string prefix = firstItem.TrimEnd('/', '\\');
                lstfolders.RemoveAll(u => u == firstItem || u.StartsWith(prefix + "/") || u.StartsWith(prefix + "\\"));
                if (lstfolders.Count >= 1)
                {
                    RemoveSubFoders(Allitems, lstfolders);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RemoveSubFoders: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Handles the delete result. On success the checked nodes are removed from the express
        /// tree for the local view, or from this tree otherwise. IsTreeLoading is cleared whether
        /// or not the delete succeeded, and SelectedItemsListModeified is raised in both cases.
        /// </summary>
        private void Delete_RestoreDeleteSucessEvent(bool isSuccess)
        {
            try
            {
                if (isSuccess)
                {
                    if (RestoreType == AuthListType.LocalTreeview)
                    {
                        RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.DeleteCheckedItems();
                    }
                    else
                    {
                        _treeList.DeleteCheckedItems();
                    }
                }

                IsTreeLoading = false;

                if (isSuccess)
                {
                    // Marks that a delete ran from search, removes the deleted items from the
                    // result list, and clears the selection. If an AI provider name was recorded,
                    // it raises one AI restore refresh for it and then clears the name so the
                    // refresh is not repeated.
                    RestoreViewModelService.Instance.RestoreVM.IsSearchDeleteExecuted = true;

                    foreach (var item in SelectedItemsList)
                    {
                        SearchResultList?.Remove(item);
                    }

                    SelectedItemsList?.Clear();
                    if (!string.IsNullOrEmpty(deletedAIProviderName))
                    {
                        RestoreViewModelService.Instance.RaiseRefreshAIRestore(deletedAIProviderName);
                        deletedAIProviderName = string.Empty;
                    }
                }
                SelectedItemsListModeified?.Invoke();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Delete_RestoreDeleteSucessEvent: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Select-all and select-none for search results. It clears the current selection and sets
        /// IsSelected on every result.
        /// </summary>
        private void SelectItems(bool isChecked)
        {
            try
            {
                SelectedItem = null;
                SelectedItemsList.Clear();
                foreach (var item in SearchResultList)
                {
                    item.IsSelected = isChecked;
                }

                // When unchecking, the property is set to a fresh empty collection and then back
                // to the original instance. This makes it go through two assignments instead of
                // one assignment of the same instance.
                if(!isChecked)
                {
                    var temp = SearchResultList;
                    SearchResultList = new ObservableCollection<SearchResultModel>();
                    SearchResultList = temp;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SelectItems: " + ex.Message.ToString());
            }
        }

        #endregion

        #region "Sorting methods for searchresult and recoveraicredential"

        /// <summary>
        /// Chooses the sort direction. The actual reorder replaces SearchResultList with a new
        /// sorted collection.
        /// </summary>
        public bool Sort(string headerName , bool isAscending)
        {
            try
            {
                if (isAscending)
                {
                    SortAscending(headerName);
                }
                else
                {
                    SortDescending(headerName);
                }

                return true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Sort: " + ex.Message.ToString());
                return false;
            }
        }

        private void SortAscending(string headerName)
        {
            try
            {
                // An unknown header leaves the list unchanged. If a key cannot be converted, the
                // exception is raised while the new collection is built, before the assignment, so
                // the old list stays in place.
                switch (headerName)
                {
                    case "Name":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderBy(res => res.Name));
                            break;
                        }
                    case "Version":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderBy(res => res.Version));
                            break;
                        }
                    case "Size":
                        {
                            // OrigSize is parsed as Int64, and a blank size counts as
                            // Int64.MinValue, so blank sizes come first in ascending order.
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderBy(res => string.IsNullOrWhiteSpace(res.OrigSize) ? Int64.MinValue : Convert.ToInt64(res.OrigSize)));
                            break;
                        }
                    case "Modified Date":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderBy(res => res.ConvertedDate));
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SortAscending: " + ex.Message.ToString());
            }
        }

        private void SortDescending(string headerName)
        {
            try
            {
                switch (headerName)
                {
                    case "Name":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderByDescending(res => res.Name));
                            break;
                        }
                    case "Version":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderByDescending(res => res.Version));
                            break;
                        }
                    case "Size":
                        {
                            // Blank sizes count as Int64.MaxValue here, so they also come first in
                            // descending order.
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderByDescending(res => string.IsNullOrWhiteSpace(res.OrigSize) ? Int64.MaxValue : Convert.ToInt64(res.OrigSize)));
                            break;
                        }
                    case "Modified Date":
                        {
                            SearchResultList = new ObservableCollection<SearchResultModel>(SearchResultList.OrderByDescending(res => res.ConvertedDate));
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SoerDescending: " + ex.Message.ToString());
            }
        }
        #endregion

        #region "Restore Set methods"

        /// <summary>
        /// Builds restore entries from the tags of the re-verified checked nodes. Folders are plain
        /// paths by default. Files default to "FullPath:Size:Wlib:unixSeconds", so a file
        /// "/d/a.txt" of size 120 with Wlib "x" and 1000 seconds gives "/d/a.txt:120:x:1000".
        /// </summary>
        private List<string> GetRestoreSetList()
        {
            List<string> lstBkSetData = new List<string>();
            try
            {
                // The tag projection is deferred, so each format below enumerates the re-verified
                // nodes again.
                var treeDetails = ReverifyFiles(_treeList.CheckedNodes).Select(x => x.Tag);

                lstBkSetData = treeDetails.Select(x =>
                {
                    if (x.ResType == TreeDetails.ResourceType.File)
                    {
                        long unixDateTime = Util.ConvertToUnixSeconds(x.ModifiedDate);
                        return x.FullPath + ":" + x.Size + ":" + x.Wlib + ":" + unixDateTime;
                    }
                    else
                    {
                        return x.FullPath;
                    }

                }).ToList();

                // For the wim view the default list is replaced: files become
                // "FullPath:Size:Indexes" and folders "FullPath:Indexes".
                if (RestoreType == AuthListType.WimlibLocalTreeview)
                {
                    lstBkSetData = treeDetails.Select(x =>
                    {
                        if (x.ResType == TreeDetails.ResourceType.File)
                        {
                            return x.FullPath + ":" + x.Size + ":" + x.Indexes;
                        }
                        else
                        {
                            return x.FullPath + ":" + x.Indexes;
                        }
                    }).ToList();
                }

                else if (RestoreType == AuthListType.SnaphotTreeview)
                {
                    // For snapshots, files get "_IBVER" plus the version padded to three digits,
                    // so version "7" becomes "_IBVER007". This is followed by ":" and the
                    // formatted size, and ":Wlib:seconds" is added only when Wlib is non-empty.
                    lstBkSetData = treeDetails.Select(x =>
                    {
                        if (x.ResType == TreeDetails.ResourceType.File)
                        {
                            long unixDateTime = Util.ConvertToUnixSeconds(x.ModifiedDate);
                            return x.FullPath + "_IBVER" + x.Version.PadLeft(3, '0') + ":" + x.FormattedSize + (string.IsNullOrEmpty(x.Wlib) ? "" : ":" + x.Wlib + ":" + unixDateTime);
                        }
                        else
                        {
                            return x.FullPath;
                        }
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // On an exception, whatever list had been built so far is returned, which may be
                // empty.
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetRestoreSetList: " + ex.Message.ToString());
            }
            return lstBkSetData;
        }
        #endregion
    }
}
