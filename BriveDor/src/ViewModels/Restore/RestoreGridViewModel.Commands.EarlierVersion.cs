/*
 * Commands and helpers for the restore grid, which read either the tree's selected node, its
 * checked nodes or the selected search result and turn them into folder-size requests, renames,
 * reindexing, database-recreation messages, restore confirmations, delete lists and restore-set
 * strings. Long work runs through Task.Run or an awaited async call, with IsTreeLoading marking
 * the grid busy. State shared with the rest of the class and with other view models includes
 * _treeList, SearchResultList, SelectedItemsList, the service-wide IsReindexingComplete flag and
 * the shared restore grid's _NondedupVersion. Search results can also be selected and re-sorted
 * here, and each sort swaps in a new collection rather than reordering in place.
 */
using BriveDor.ViewModels.BaseViewModels;
using TreeControls.Tree;
using BriveDor.ViewModels.EVSOperations;
using IxteZo.ServiceCategoryModel;
using System.Collections.Generic;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IxteZo.RestoreModel;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Utility;
using System.Collections.ObjectModel;
using BriveDor.ViewModels.ViewModelServices;
using System.Threading.Tasks;
using TreeControls;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using IxteZo;
using System.Net.NetworkInformation;
using System;
using System.Text;
using Client.ClientEVSOperations;
using IDComponent.Utility;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Client.Utility;
using Client;
using IDComponent.TCP;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Enabled only when reindexing applies and the selection is a ServerRoot node. As a side
        /// effect it hides the menu entry for Documents nodes and shows it for ServerRoot, and
        /// leaves visibility unchanged for every other case. Errors are logged and return false.
        /// </summary>
        private bool canReIndexFilesFoldersCommandExecute()
        {
            try
            {
                if (this.isReindexApplicable)
                {
                    // Only this branch checks for null explicitly; the next one uses ?. so that an
                    // empty selection falls through to the final false.
                    if (this._treeList.SelectedNode != null && this._treeList.SelectedNode.Tag.ResType == TreeDetails.ResourceType.Documents)
                    {
                        this.IsReIndexFilesFoldersVisible = false;
                        return false;
                    }
                    else if (this._treeList.SelectedNode?.Tag.ResType == TreeDetails.ResourceType.ServerRoot)
                    {
                        this.IsReIndexFilesFoldersVisible = true;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.canReIndexFilesFoldersCommandExecute" + ex.Message.ToString()); return false; }
        }

        /// <summary>
        /// Enabled only when the selected search result has FresType "D"; no selection or any
        /// exception yields false.
        /// </summary>
        private bool canGetSearchFolderSizeCommandExecute()
        {
            try
            {
                if (this.SelectedItem != null && this.SelectedItem.FresType == "D")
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
        /// Passes the search result's own OrigName and WimIndexes, so a wim folder found by search
        /// is sized with its own indexes rather than the tree selection's.
        /// </summary>
        public void SearchResultGetFolderSizeCommandExecute(object obj)
        {
            try
            {
                this.CalculateFolderSize(this.SelectedItem.OrigName, this.SelectedItem.WimIndexes);
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SearchResultGetFolderSizeCommandExecute: " + ex.Message.ToString()); }
        }

        private void GetFolderSizeCommandExecute(object o)
        {
            try
            {
                // No indexes are passed here, so for a wimlib grid CalculateFolderSize falls back
                // to the selected node's Indexes.
                this.CalculateFolderSize(this._treeList.SelectedNode.Tag.FullPath.ToString());
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetFolderSizeCommandExecute: " + ex.Message.ToString()); }
        }
        private void GetDeviceQuotaCommandExecute(object o)
        {
            try
            {
                // "/" is the root path, so the quota comes from the folder size of the whole
                // device tree.
                this.CalculateFolderSize("/");
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in GetDeviceQuotaCommandExecute: " + ex.Message); }
        }

        private async void ContextMenuNonDedupRenameCommandExecute(object o)
        {
            // Empty or whitespace-only text ends the command before the context menu is closed.
            if (string.IsNullOrEmpty(ContextMenuNonDedupRenameText.Trim()))
                return;
            // From here on the menu is closed, even when a later check rejects the name without
            // any message.
            IsContextMenuOpen = false;
            EVSGlobals objData = new EVSGlobals();
            GlobalOperation objOper = new GlobalOperation();
            TreeNode Node = null;
            if (this._treeList.SelectedNode != null)
            {
                Node = this._treeList.SelectedNode;
            }

            // A name holding any of these characters is dropped silently, with no error shown.
            if (!ContextMenuNonDedupRenameText.Contains("<") && !ContextMenuNonDedupRenameText.Contains(">")
               && !ContextMenuNonDedupRenameText.Contains("/") && !ContextMenuNonDedupRenameText.Contains("\\")
               && !ContextMenuNonDedupRenameText.Contains("\x000F") && !ContextMenuNonDedupRenameText.Contains("\"")
               && !ContextMenuNonDedupRenameText.Contains("?") && !ContextMenuNonDedupRenameText.Contains("*")
               && !ContextMenuNonDedupRenameText.Contains(":") && !ContextMenuNonDedupRenameText.Contains("|"))
            {
                // '#' is only forbidden for rsync users; other users may use it.
                if (!UserDetails.GetUserDetailsObj().bIsRsyncUser || !ContextMenuNonDedupRenameText.Contains("#"))
                {
                    if (Node is null)
                    {
                        return;
                    }
                    else
                    {
                        // These two display names are reserved and are never accepted as a new
                        // name.
                        if (ContextMenuNonDedupRenameText.Trim() == "My account" || ContextMenuNonDedupRenameText.Trim() == "My Device")
                        {
                            return;
                        }
                        // For rsync users, "encrypted_data" in any letter case is refused with an
                        // error popup, while names starting with "backup_nightly" (lower-cased
                        // first) are refused silently.
                        if (UserDetails.GetUserDetailsObj().bIsRsyncUser)
                        {
                            if (ContextMenuNonDedupRenameText.Trim().ToLowerInvariant() == "encrypted_data")
                            {
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ENC_FODLER_RENAME"), PopupType.ERROR, WindowType.Localization, false);
                                return;
                            }
                            else if (ContextMenuNonDedupRenameText.Trim().ToLowerInvariant().IndexOf("backup_nightly") == 0)
                            {
                                return;
                            }
                        }

                        // Rsync users also cannot reuse a sibling's name; the comparison against
                        // Tag.Name is case-sensitive on the trimmed text and needs the node to
                        // have a parent.
                        if (UserDetails.GetUserDetailsObj().bIsRsyncUser)
                        {
                            foreach (TreeNode item in Node.Parent.Children)
                            {
                                if (item.Tag.Name == ContextMenuNonDedupRenameText.Trim())
                                {
                                    return;
                                }
                            }
                        }

                        // The third argument is true only when this grid shows the local tree
                        // view.
                        EVSRename Noderename = new EVSRename(ref this._treeList, ContextMenuNonDedupRenameText.Trim(), this.RestoreType == AuthListType.LocalTreeview);
                        // Pumps pending Windows Forms messages before the rename starts.
                        System.Windows.Forms.Application.DoEvents();

                        TreeList treeLists = RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList;

                        // The node to rename is this grid's own selection.
                        TreeNode AuthListnode = Node;
                        // Marks the tree busy; this method does not clear the flag itself once the
                        // rename finishes.
                        IsTreeLoading = true;
                         // The rename runs on the thread pool; the await resumes on the captured
                         // context, so the tree edits below run where the UI can be touched.
                         await Task.Run(() =>
                        {
                            Noderename.cont_Rename(AuthListnode);
                        });
                        // The selection is read again after the await. Count is captured first
                        // because every removal shrinks Children; with 3 children the loop removes
                        // index 0 three times.
                        TreeNode rSelected = (this._treeList.SelectedItem as TreeNode).Parent;
                        int count = rSelected.Children.Count;
                        for (int j = 0; j < count; j++)
                        {
                            rSelected.RemoveChildAt(0);
                        }
                        // Reloads the emptied parent's children so the renamed entry appears with
                        // fresh data.
                        GetChildren(rSelected, _treeList, true);
                    }
                }
            }

        }

        /// <summary>
        /// IsReindexingComplete works as a re-entry guard: it is cleared before the confirmation
        /// dialog, so a second click while the dialog is open returns at once. Every path sets it
        /// back to true: after the run, after a No answer, and in the catch.
        /// </summary>
        private async void ReIndexFilesFoldersCommandExecute(object o)
        {
            try
            {
                GlobalOperation objOper = new GlobalOperation();
                if (!ViewModelService.GetOperationStatus.IsReindexingComplete)
                    return;
                ViewModelService.GetOperationStatus.IsReindexingComplete = false;
                if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_ARRANGEANDVERIFYPDATA"), PopupType.CONFIRMATION_YESNO, WindowType.Localization))
                {
                    WriteLog dbRecreate = new WriteLog();
                    IsTreeLoading = true;

                     await Task.Run(() =>
                    {

                        // Recreates the database for the selected machine's server root off the UI
                        // thread.
                        dbRecreate.DBRecreation(SelectedMachine.ServerRoot);



                    });
                    // Writes "2" in Unicode to terminate_reindex.txt in the IDTEMP folder under
                    // the application path once recreation returns.
                    ObjUtil.WriteFile(objOper.sAppPath + "IDTEMP\\", "terminate_reindex.txt", "2", Encoding.Unicode);

                    // The guard is reset before refreshing, so the grid is reloaded only after the
                    // flag is clear.
                    ViewModelService.GetOperationStatus.IsReindexingComplete = true;
                    RefreshCommandExecute();
                }
                ViewModelService.GetOperationStatus.IsReindexingComplete = true;
            }
            catch (Exception ex) { ViewModelService.GetOperationStatus.IsReindexingComplete = true; ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ReIndexFilesFoldersCommandExecute: " + ex.Message.ToString()); }
        }

        /// <summary>
        /// Builds the cart name "Default BackupSet_" plus the profile name with special characters
        /// stripped, and sends a cleanup/DB-recreation command over TCP. No reply is awaited or
        /// handled here.
        /// </summary>
        private void ReCreateDbCommandExecute(object o)
        {
            string restoreCartName = "Default BackupSet";
            restoreCartName = restoreCartName + "_" + Util.StripSpecialChars(UserDetails.GetUserDetailsObj().sProfilename);
            GlobalOperation objOper = new GlobalOperation();
            TCPClientWrapper.Instance.SendMessage(new StartArchiveCleanupDBRecreationCommand(objOper.sUsername, objOper.sprofilename, restoreCartName, string.Empty)
            {
                ProfileName = Util.StripSpecialChars(Util.GetCurrentProfilename())
            });
        }

        /// <summary>
        /// A non-null parameter is parsed with Int16.Parse into the shared grid's zero-based
        /// version; null keeps the previously chosen version. Text that is not a number throws from
        /// Parse, with no catch in this method.
        /// </summary>
        private void NonDedupRestoreVersionsCommandExecute(object o)
        {
            if (o != null)
            {
                RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion = Int16.Parse(o.ToString());
            }
            string _Strmessage = "You have chosen to restore ";
            // The version index is zero-based: 0 gives "most recent", 1 "2nd", 2 "3rd", and
            // anything higher prints index+1 with "th", so 3 gives "4th" and 5 gives "6th".
            if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 0)
            {
                _Strmessage += "most recent version \n";
            }
            else if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 1)
            {
                _Strmessage += "2nd most recent version \n";
            }
            else if (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion == 2)
            {
                _Strmessage += "3rd most recent version \n";
            }
            else
            {
                _Strmessage += (RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid._NondedupVersion + 1).ToString() + "th most recent version \n";
            }

            _Strmessage += "Would you like to continue?";

            // On Yes the shared grid starts the restore with arguments true and false; on No
            // nothing is restored.
            bool _bResult = BriveDorMessageBoxForm.ShowYesNoDialog(_Strmessage, PopupType.CONFIRMATION_YESNO, WindowType.Localization);

            if (_bResult == true)
            {
                bool _bResult1 = true;
                RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid.RestoreNowCommandExecute(_bResult1, false);
            }
        }

        /// <summary>
        /// On a dedup server DeviceId is the server root for local and wimlib-local lists and the
        /// device ID otherwise; on other servers DeviceId is left unset. Errors are logged and
        /// clear IsTreeLoading.
        /// </summary>
        private async void CalculateFolderSize(string folderPath, string WimIndexes = "")
        {
            try
            {
                IsTreeLoading = true;
                EVSGlobals objData = new EVSGlobals();
                if (UtilDedup.Instance.IsDedupServer)
                {
                    if (ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                    {
                        objData.DeviceId = ViewModelService.Instance.SelectedDeviceInRestore.ServerRoot;
                    }
                    else
                    {
                        objData.DeviceId = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                }

                EVSGetFolderSize evsgetFolderSize;
                // The service-wide list type is checked first for LocalTreeview; otherwise this
                // grid's own RestoreType picks the wimlib, snapshot or default form of the
                // request.
                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                {
                    evsgetFolderSize = new EVSGetFolderSize(folderPath, objData, true);
                    evsgetFolderSize.IsWimFolder = false;
                }
                else
                {
                    if (this.RestoreType == AuthListType.WimlibLocalTreeview)
                    {
                        evsgetFolderSize = new EVSGetFolderSize(folderPath, objData, true);
                        evsgetFolderSize.IsWimFolder = true;
                        // An empty WimIndexes means the call came from the tree, so the selected
                        // node's indexes are used; search results pass their own.
                        if (string.IsNullOrEmpty(WimIndexes))
                        {
                            evsgetFolderSize.Indexes = this._treeList.SelectedNode.Tag.Indexes;
                        }
                        else
                        {
                            evsgetFolderSize.Indexes = WimIndexes;
                        }
                    }
                    else if (this.RestoreType == AuthListType.SnaphotTreeview)
                    {
                        evsgetFolderSize = new EVSGetFolderSize(folderPath, objData, false, true);
                    }
                    else
                    {
                        evsgetFolderSize = new EVSGetFolderSize(folderPath, objData);
                        evsgetFolderSize.IsWimFolder = false;
                    }
                }

                // IsTreeLoading is cleared only after the awaited size request finishes or throws.
                await evsgetFolderSize.cont_GetFolderSizeAsync(true);


                IsTreeLoading = false;
            }
            catch (Exception ex) { IsTreeLoading = false; ObjUtil.Write_UITrace("Error in RestoreGridViewModel.CalculateFolderSize: " + ex.Message.ToString()); }
        }
        /// <summary>
        /// Command-binding overload; the argument is ignored.
        /// </summary>
        public void RefreshCommandExecute(object obj)
        {
            RefreshCommandExecute();
        }
        private void RefreshCommandExecute()
        {
            try
            {
                // Skips the reload while the service-wide tree is still loading.
                if (ViewModelService.Instance.IsTreeLoading)
                    return;
                // Reloads only when this grid's type matches the type currently active in the
                // service. Pending auth-list tasks are cleared first, then Send runs the clear and
                // the rebuild synchronously on the UI context, in that order.
                if (ViewModelService.Instance.authlistType == RestoreType)
                {
                    ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"));
                    ClearAuthListTasks();
                    uiContext.Send((object x) => _treeList.ClearItems(), null);
                    uiContext.Send((object x) => UpdateTreeView(), null);
                }
                // The subscription count for this type is reset under the shared lock whether or
                // not a reload happened.
                lock (_subscriptionLock)
                {
                    _subscriptionCountByType[RestoreType] = 0;
                }
            }
            catch (Exception ex)
            { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshCommandExecute: " + ex.Message.ToString()); }
        }

        /// <summary>
        /// Returns the top-level checked paths to delete, or null if an exception occurs, so
        /// callers must tell null apart from an empty list.
        /// </summary>
        public List<string> GetCheckedItemsToDelete()
        {
            try
            {
                List<string> checkedItems = new List<string>();
                if (RestoreType == AuthListType.LocalTreeview)
                {
                    // The local view reads checked nodes from the express tree view model, not
                    // this grid's tree, and turns '/' into '\\'.
                    checkedItems = RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.CheckedNodes.Select(x => x.Tag.FullPath.Replace('/', '\\'))
               .ToList();
                    // Root entries in either separator style are dropped, along with exact
                    // repeats.
                    checkedItems = checkedItems.Where(x => !x.Equals("/") && !x.Equals("\\")).Distinct().ToList();
                    if (checkedItems.Count == 1 && checkedItems[0] == "\\")
                    {
                        checkedItems.Clear();
                        return checkedItems;
                    }
                    checkedItems = RemoveDuplicates(checkedItems);
                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        // On a dedup server each path gets "\\" plus the server root prepended;
                        // with root "Root1", "\\Docs\\a.txt" becomes "\\Root1\\Docs\\a.txt".
                        checkedItems = checkedItems.Select(item => "\\" + SelectedMachine.ServerRoot + item).ToList();
                    }

                    return checkedItems;
                }
                else
                {
                    // Other views keep the full paths as stored, dropping only "/".
                    checkedItems = _treeList.CheckedNodes.Select(x => x.Tag.FullPath)
                   .ToList();
                    checkedItems = checkedItems.Where(x => !x.Equals("/")).Distinct().ToList();
                    checkedItems = RemoveDuplicates(checkedItems);
                    return checkedItems;
                }

            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetCheckedItemsToDelete: " + ex.Message.ToString()); return null; }
        }
        /// <summary>
        /// Lists with two or more entries are replaced by a new list of top-level paths; empty or
        /// single-entry lists come back unchanged. RemoveSubFoders sorts and empties the ToList
        /// copy, not the caller's list.
        /// </summary>
        private List<string> RemoveDuplicates(List<string> lstBkSetData)
        {
            List<string> commonPath = new List<string>();
            try
            {
                List<string> lstbkSetdata = lstBkSetData.ToList();
                if (lstbkSetdata.Count > 1)
                {
                    RemoveSubFoders(commonPath, lstbkSetdata);
                    lstBkSetData = commonPath;
                }
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RemoveDuplicates: " + ex.Message.ToString()); return lstBkSetData; }
            return lstBkSetData;
        }

        /// <summary>
        /// After a case-insensitive sort, each round keeps the first path and removes it and every
        /// path that starts with it plus '/' or '\\'; the recursion ends once the list is empty.
        /// Each round removes at least the kept path.
        /// </summary>
        private void RemoveSubFoders(List<string> Allitems, List<string> lstfolders)
        {
            try
            {
                lstfolders.Sort(StringComparer.InvariantCultureIgnoreCase);
                string topFolder = lstfolders[0];
                Allitems.Add(topFolder);
                // The separator is required so that siblings sharing a prefix survive: from "/a",
                // "/a/b" and "/ab", "/a" is kept and "/a/b" removed, then "/ab" is kept in the
                // next round.
                lstfolders.RemoveAll(u => u == topFolder || u.StartsWith(topFolder.TrimEnd('/', '\\') + "/") || u.StartsWith(topFolder.TrimEnd('/', '\\') + "\\"));
                if (lstfolders.Count >= 1)
                {
                    RemoveSubFoders(Allitems, lstfolders);
                }
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RemoveSubFoders: " + ex.Message.ToString()); }
        }

        /// <summary>
        /// Removes checked nodes from the tree that produced the delete list, meaning the express
        /// tree for the local view. IsTreeLoading is always cleared. On success the selected search
        /// results are removed and the selection emptied. SelectedItemsListModeified fires whether
        /// or not the delete succeeded.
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
                    RestoreViewModelService.Instance.RestoreVM.IsSearchDeleteExecuted = true;
                    foreach (SearchResultModel item in SelectedItemsList)
                    {
                        SearchResultList?.Remove(item);
                    }
                    SelectedItemsList?.Clear();
                }
                SelectedItemsListModeified?.Invoke();
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Delete_RestoreDeleteSucessEvent: " + ex.Message.ToString()); }
        }
        /// <summary>
        /// Clears the current selection and sets IsSelected on every search result to the given
        /// state.
        /// </summary>
        private void SelectItems(bool isChecked)
        {
            try
            {
                SelectedItem = null;
                SelectedItemsList.Clear();
                foreach (SearchResultModel item in SearchResultList)
                {
                    item.IsSelected = isChecked;
                }
                if (!isChecked)
                {
                    // On uncheck the property is assigned an empty collection and then the same
                    // original instance, so its setter runs twice and ends with the unchanged
                    // list.
                    ObservableCollection<SearchResultModel> SelectedItem1 = this.SearchResultList;
                    this.SearchResultList = new ObservableCollection<SearchResultModel>();
                    this.SearchResultList = SelectedItem1;
                }
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SelectItems: " + ex.Message.ToString()); }
        }

        /// <summary>
        /// Returns true unless dispatch throws; an unknown header leaves the list unchanged.
        /// </summary>
        public bool Sort(string headerName, bool isAscending)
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
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.Sort: " + ex.Message.ToString()); return false; }
        }
        /// <summary>
        /// Each case builds a new collection, so bindings see a new instance rather than a
        /// reordered one. OrderBy is enumerated inside the constructor before the assignment, so a
        /// failure leaves the old list in place.
        /// </summary>
        private void SortAscending(string headerName)
        {
            try
            {
                switch (headerName)
                {
                    case "Name":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderBy(res => res.Name));
                        break;
                    case "Version":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderBy(res => res.Version));
                        break;
                    case "Size":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                      SearchResultList.OrderBy(res => !string.IsNullOrWhiteSpace(res.OrigSize) ? Convert.ToInt64(res.OrigSize) : Int64.MinValue));
                        break;
                    case "Modified Date":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderBy(res => res.ConvertedDate));
                        break;
                }
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SortAscending: " + ex.Message.ToString()); }
        }


        /// <summary>
        /// Mirrors SortAscending, with the same rule that the list is replaced only after ordering
        /// succeeds.
        /// </summary>
        private void SortDescending(string headerName)
        {
            try
            {
                switch (headerName)
                {
                    case "Name":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderByDescending(res => res.Name));
                        break;
                    case "Version":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderByDescending(res => res.Version));
                        break;
                    case "Size":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                           SearchResultList.OrderByDescending(res => !string.IsNullOrWhiteSpace(res.OrigSize) ? Convert.ToInt64(res.OrigSize) : Int64.MaxValue));
                        break;
                    case "Modified Date":
                        SearchResultList = new ObservableCollection<SearchResultModel>(
                            SearchResultList.OrderByDescending(res => res.ConvertedDate));
                        break;
                }
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SoerDescending: " + ex.Message.ToString()); }
        }

        #region Restore configuration

        /// <summary>
        /// Builds one string per re-verified checked node. By default a document becomes
        /// "FullPath:Size:Wlib:unixSeconds" and a folder becomes just its FullPath; the wimlib and
        /// snapshot views replace that list with their own formats. On error the list built so far
        /// is returned, which may be empty.
        /// </summary>
        private List<string> GetRestoreSetList()
        {
            List<string> restoreSetList = new List<string>();
            try
            {
                IEnumerable<TreeDetails> details = ReverifyFiles(_treeList.CheckedNodes).Select(x => x.Tag);
                restoreSetList = details.Select(x =>
                {
                    if (x.ResType == TreeDetails.ResourceType.Documents)
                    {
                        var unixSeconds = Util.ConvertToUnixSeconds(x.ModifiedDate, "");
                        return x.FullPath + ":" + x.Size + ":" + x.Wlib + ":" + unixSeconds;
                    }
                    else
                        return x.FullPath;
                }).ToList();
                // Wimlib entries carry indexes: "path:size:indexes" for documents and
                // "path:indexes" for folders.
                if (RestoreType == AuthListType.WimlibLocalTreeview)
                    restoreSetList = details.Select(x => x.ResType == TreeDetails.ResourceType.Documents ?
                    (x.FullPath + ":" + x.Size + ":" + x.Indexes) :
                    (x.FullPath + ":" + x.Indexes)).ToList();
                else if (RestoreType == AuthListType.SnaphotTreeview)
                    restoreSetList = details.Select(x =>
                    {
                        if (x.ResType == TreeDetails.ResourceType.Documents)
                        {
                            var unixSeconds = Util.ConvertToUnixSeconds(x.ModifiedDate, "");
                            // Snapshot documents get the version padded to three digits, so
                            // version "7" yields "_IBVER007", then ":FormattedSize", plus
                            // ":Wlib:seconds" only when Wlib is non-empty.
                            return x.FullPath + "_IBVER" + x.Version.PadLeft(3, '0') + ":" + x.FormattedSize + (string.IsNullOrEmpty(x.Wlib) ? "" : (":" + x.Wlib + ":" + unixSeconds));
                        }
                        else
                            return x.FullPath;
                    }).ToList();
            }
            catch (Exception ex) { ObjUtil.Write_UITrace("Error in RestoreGridViewModel.GetRestoreSetList: " + ex.Message.ToString()); }
            return restoreSetList;
        }

        #endregion
    }
}
