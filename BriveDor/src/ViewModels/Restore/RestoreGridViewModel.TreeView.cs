/*
 * Builds and reacts to the restore tree views. It decides which context-menu entries to show,
 * writes the checked paths to a restore set file, tracks when tree listings finish, reloads nodes
 * and responds to trash, search and root-node events from the view-model services.
 * AssignTreeviewType sets RestoreType, RootNodeName and RestoreFileName, and the other methods
 * branch on these values. The methods share _treeList, the service's active authlistType and the
 * server's dedup flag. A per-type subscription count, changed under _subscriptionLock, tracks
 * pending listings; AuthlistCompleted lowers it and ends the loading state once it reaches zero.
 */
using BriveDor.ViewModels.ViewModelServices;
using System;
using System.Windows;
using System.Windows.Threading;
using TreeControls.Tree;
using System.IO;
using Newtonsoft.Json;
using IDComponent;
using System.Threading.Tasks;
using BriveDor.ViewModels.EVSOperations;
using Sync;
using System.Linq;
using Client.Utility;
using System.Text;
using IxteZo.RestoreModel;
using System.DirectoryServices.AccountManagement;
using BriveDor.ViewModels.Restore;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Utility;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel,ITreeModel
    {
        /// <summary>
        /// Sets the visibility flags of the context menu. isContxtSearchMenu is true when the menu
        /// opens over the search grid and false when it opens over the tree. Many flags are set
        /// more than once along the way, so each flag's final value comes from the last block below
        /// that assigns it.
        /// </summary>
        private void OnContextMenuOpeningHandler(bool isContxtSearchMenu)
        {
            ContextMenuSearchText = ""; //Default CMitem
            // When this view is not the active tree, the method returns here and every flag keeps
            // the value from the previous opening.
            if (ViewModelService.Instance.authlistType != RestoreType)
            {
                //Context menu is applicable for both Online Treeview and Local treeview
                //In case is oppposite to the current authlist, no need to do anything
                return;
            }
            // SelectedItem stays null when no node is selected. The search-grid menu allows that,
            // but the tree menu stops just below.
            TreeDetails SelectedItem = null;
            if (_treeList.SelectedNode != null)
            {
                SelectedItem = _treeList.SelectedNode.Tag;
            }
            //Added for context Search Menu
            if (isContxtSearchMenu == false)
            {
                if (SelectedItem == null)
                {
                    return;
                }
            }

            // The local holds the negation of the server flag, so !(IsDedupServer) on the next
            // line is the real dedup flag. For example, on a dedup server with a device selected
            // in the online tree, the quota entry is shown; on a non-dedup server it is hidden.
            bool IsDedupServer = !(UtilDedup.Instance.IsDedupServer);

            GetDeviceQuotaVisibilty = !(IsDedupServer) 
                && SelectedItem != null 
                && (SelectedItem.ResType == TreeDetails.ResourceType.Device) 
                && (RestoreType == AuthListType.OnlineTreeview || RestoreType == AuthListType.LocalTreeview || RestoreType == AuthListType.WimlibLocalTreeview);

            // Refresh and reindex visibility start from their command checks. Reindex is later
            // forced off for files and on for the "My Device" node.
            IsRefreshCMVisible = CanContextMenuRefreshCommandExecute();
            IsReIndexFilesFoldersVisible = canReIndexFilesFoldersCommandExecute();

            // Share visibility: the local and wimlib local trees never share, and "My account" on
            // a dedup server hides share. The tree menu in the online view shows it, and the
            // search menu shows it. The tree menu in any other view keeps the previous value at
            // this point.
            if (AuthListType.LocalTreeview == ViewModelService.Instance.authlistType
            || AuthListType.WimlibLocalTreeview == ViewModelService.Instance.authlistType)
            {
                IsShareCMVisible = false;
            }
            else if (SelectedItem != null //Need to check for this condition since this same function is called when right clicking on grid which doesnt have a selected item
                && isContxtSearchMenu == false
                && SelectedItem.Name == "My account" && (UtilDedup.Instance.IsDedupServer)) //Take out MyAccount from Dedup in Online
            {
                IsShareCMVisible = false;
            }
            else if (isContxtSearchMenu == false)
            {
                if (RestoreType == AuthListType.OnlineTreeview)
                {
                    IsShareCMVisible = true;
                }
            }
            else
            {
                //Used for Search menu with limk restore
                IsShareCMVisible = true;
            }
            // Recreate DB is shown only for "My account", only for users who are not rsync users,
            // and only when the user profile holds "1" under RecreateDB. Any other value read
            // leaves the flag as it was. Every other selection hides the entry.
            if (SelectedItem != null && SelectedItem.Name == "My account" && ! (UserDetails.GetUserDetailsObj().bIsRsyncUser))
            {
                GlobalOperation _opr = new GlobalOperation();
                string RecreateDBUserProf = string.Empty;
                // The profile path is built from the app path, the common folder and the user
                // name. The value is compared as text, so only exactly "1" enables the entry.
                ObjUtil.ReadUserProfile(_opr.sAppPath + IBCOMMON + @"\" + _opr.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "RecreateDB", ref RecreateDBUserProf);
                if (RecreateDBUserProf.Equals("1"))
                {
                    IsRecreateDBVisible = true;
                }
            }
            else
            {
                IsRecreateDBVisible = false;
            }
            // Tree-menu branch. Here SelectedItem is known to be non-null, because the check above
            // returned when it was null.
            if (isContxtSearchMenu == false)
            {
                IsPreviousVersionCMVisible = CanPreviousVersionCOmmandExecute();
                if (RestoreType != AuthListType.TrashTreeview)
                {
                    IsFolderSizeCMVisible = canGetFolderSizeCommandExecute();
                }
                // The selected node is read again. If the selection is gone, the method stops
                // after the previous-version and folder-size flags are set, and every later flag
                // keeps its old value.
                if (_treeList.SelectedNode != null)
                {
                    SelectedItem = _treeList.SelectedNode.Tag;
                }
                else
                {
                    return;
                }
                // Pre-fills the rename entry with the current node name.
                ContextMenuNonDedupRenameText = SelectedItem.Name;
                // Files: rename ends up visible only on a non-dedup server, outside
                // Application.TalviVel and Application.DriveImage, outside the local, wimlib local
                // and trash views (trash is cleared further down), and only when the name lacks
                // "backup_nightly". For example, "report.docx" in the online view is renamable,
                // and "Backup_Nightly_01" is not.
                if (SelectedItem.ResType == TreeDetails.ResourceType.File)
                {
                    if (UtilDedup.Instance.IsDedupServer == false)
                    {
                        if ((ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB)
                            || RestoreType == AuthListType.WimlibLocalTreeview
                            || RestoreType == AuthListType.LocalTreeview)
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
                    // Files never get the restore-versions or reindex entries.
                    IsNonDedupRestoreVersionsVisible = false;
                    IsReIndexFilesFoldersVisible = false;

                    if(UserDetails.IDRIVEAPPLICATION == (int)Application.TalviVel
                        || UserDetails.IDRIVEAPPLICATION == (int)Application.DriveImage
                        || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview )
                    {
                        IsNonDedupRenameToVisible = false;
                    }
                    else if(UtilDedup.Instance.IsDedupServer == false)
                    {
                        //Should not rename any account data
                        if ((ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB)
                            || RestoreType == AuthListType.WimlibLocalTreeview
                            || RestoreType == AuthListType.LocalTreeview)
                        {
                            IsNonDedupRenameToVisible = false;
                        }
                        else
                        {
                            IsNonDedupRenameToVisible = true;
                        }
                    }
                    //Rename option added for restore set and is different from nightly backup folder set-18/02/2019
                    if (SelectedItem.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1)
                    {
                        if (!(UtilDedup.Instance.IsDedupServer) &&
                            RestoreType != AuthListType.WimlibLocalTreeview && RestoreType != AuthListType.LocalTreeview
                            && UserDetails.IDRIVEAPPLICATION != (int)Application.TalviVel && UserDetails.IDRIVEAPPLICATION != (int)Application.DriveImage)
                        {
                            IsNonDedupRenameToVisible = true;
                        }
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                    }
                    // For these views, the assignment at the previous-version block below gives
                    // files the same hidden result.
                    if(ViewModelService.Instance.authlistType == AuthListType.LocalTreeview 
                        || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview
                        || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                    {
                        IsPreviousVersionCMVisible = false;
                    }
                }
                else
                {
                    // Folders and devices. "My account" and "My Device" are compared with exact
                    // case, unlike the lowercased checks that follow.
                    if (SelectedItem.Name == "My account")
                    {
                        IsNonDedupRenameToVisible = false;
                        IsNonDedupRestoreVersionsVisible = false; //Non DEDUP, Account folder not needed.
                    }
                    else
                    {
                        if (SelectedItem.Name == "My Device")
                        {
                            IsNonDedupRenameToVisible = false;
                            // Reindex is forced on only for "My Device". Other folders keep the
                            // value from the command check above.
                            IsReIndexFilesFoldersVisible = true;
                            IsNonDedupRestoreVersionsVisible = false;
                        }
                        else
                        {
                            //Rename option added for restore set and is different from nightly backup folder set-18/02/2019
                            if (SelectedItem.Name.ToLowerInvariant() != "encrypted_data" && SelectedItem.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1)
                            {
                                IsNonDedupRenameToVisible = true;
                            }
                            else
                            {
                                IsNonDedupRenameToVisible = false;
                            }

                            if(IsShareCMVisible && SelectedItem.Name.ToLowerInvariant().IndexOf("encrypted_data", 0) != -1)
                            {
                                IsShareCMVisible = false;
                            }
                        }

                        // Restore versions are hidden for rsync users and in the local and trash
                        // views. Otherwise they show only on a non-dedup server.
                        if (UserDetails.GetUserDetailsObj().bIsRsyncUser || ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                        {
                            IsNonDedupRestoreVersionsVisible = false;
                        }
                        else
                        {
                            IsNonDedupRestoreVersionsVisible = !(UtilDedup.Instance.IsDedupServer);
                        }
                    }
                    // This can overwrite the rename choice made above from the folder name. On a
                    // non-dedup server outside local trees and optimized trash, rename follows
                    // the folder-name choice here.
                    if(ViewModelService.Instance.authlistType == AuthListType.LocalTreeview 
                        || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview)
                    {
                        IsNonDedupRenameToVisible = false;
                        IsNonDedupRestoreVersionsVisible = false;
                    }
                    else if(UtilDedup.Instance.IsDedupServer == false)
                    {
                        //Should not rename any data displayed in trashview
                        if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview && UserDetails.IsOptimizedDB)
                        {
                            IsNonDedupRenameToVisible = false;
                        }
                        else
                        {
                            // Examples: a folder named "Photos" gives true, while "My Device",
                            // "Encrypted_Data" and "backup_nightly_x" give false.
                            IsNonDedupRenameToVisible = SelectedItem.Name != "My account" && SelectedItem.Name != "My Device" && SelectedItem.Name.ToLowerInvariant() != "encrypted_data" && SelectedItem.Name.ToLowerInvariant().IndexOf("backup_nightly", 0) == -1;
                        }
                    }
                    else
                    {
                        IsNonDedupRenameToVisible = false;
                    }
                }
                // Previous version: in the tree, folders and devices hide it unless the search
                // grid is enabled. The local, wimlib local and trash views hide it. In every other
                // case the command check decides.
                if ((SelectedItem.ResType == TreeDetails.ResourceType.Folder || SelectedItem.ResType == TreeDetails.ResourceType.Device) && IsSearchGridEnabled == false)
                {
                    //Need prev version in case of opertaion on search grid
                    IsPreviousVersionCMVisible = false;
                }
                else if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    IsPreviousVersionCMVisible = false;
                }
                else
                {
                    IsPreviousVersionCMVisible = CanPreviousVersionCOmmandExecute();
                }
                // Devices, and every node in the trash view, lose rename, restore versions and
                // share, whatever was decided above.
                if (SelectedItem.ResType == TreeDetails.ResourceType.Device || (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview))
                {
                    IsNonDedupRenameToVisible = false;
                    IsNonDedupRestoreVersionsVisible = false;
                    IsShareCMVisible = false;
                }
            }
            else if (isContxtSearchMenu == true)
            {
                IsFolderSizeCMVisible = canGetSearchFolderSizeCommandExecute();
                IsPreviousVersionCMVisible = false;

                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview || ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview || ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    IsPreviousVersionCMVisible = false;
                    if (RestoreType == AuthListType.LocalTreeview)
                    {
                        IsShareCMVisible = false;
                    }
                }
                else
                {
                    IsPreviousVersionCMVisible = CanSearchPrevVersionCommandExecute();
                }
                //Added for Searhc menu- Share visibility not needed in case of trash since cannot share
                if(ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                {
                    if (isContxtSearchMenu && RestoreType == AuthListType.OnlineTreeview)
                    {
                        IsShareCMVisible = true;
                    }
                    else
                    {
                        IsShareCMVisible = false;
                    }
                }
            }
            //Disable search in trash and snapshot because not required
            if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview || ViewModelService.Instance.authlistType == AuthListType.SnaphotTreeview)
            {
                IsSearchCMVisible = false;
            }
            else
            {
                IsSearchCMVisible = CanContextMenuSearchCommandExecute();
            }
        }

        /// <summary>
        /// Ends the tree's loading state once the tree control reports that it has loaded.
        /// </summary>
        private void TreelistLoaded(object sender, EventArgs e)
        {
            IsTreeLoading = false;
        }

        /// <summary>
        /// Send runs ClearItems on the captured UI context and blocks the caller until the tree has
        /// been emptied.
        /// </summary>
        private void Authlist_TreeClearEventRaise()
        {
            uiContext.Send(x => _treeList.ClearItems(), null);
        }

        /// <summary>
        /// Check weather this node is already feteched from server and checked by user.
        /// </summary>
        /// <param name="nodeLocation"></param>
        /// <returns></returns>
        public bool? IsItemPreviouslyChecked(string nodeLocation)
        {
            return false;
        }

        /// <summary>
        /// Reports whether any node is checked. It reads this view's own _treeList rather than the
        /// arguments, and listeners get true when at least one node is checked.
        /// </summary>
        public async void GetCheckedItem(TreeNode treeNode, TreeList treeList)
        {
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
        /// Writes the full paths of the checked nodes, one per line, to a restore set file in the
        /// user's folder. The restore type and the dedup mode choose the file. Errors are logged
        /// and are not rethrown.
        /// </summary>
        public void SaveRestoreSet()
        {
           EVSGlobals eVSGlobals = new EVSGlobals();
           GlobalOperation _opr = new GlobalOperation();
            try
            {
                // EnumRstSet is emptied on each save, so it holds only the nodes checked now.
                EnumRstSet.Clear();
                // The Contains check skips duplicate paths, and the Distinct call below removes
                // duplicates again.
                foreach (TreeNode node in _treeList.CheckedNodes)
                {
                    if (!(EnumRstSet.Contains(node.Tag.FullPath)))
                    {
                        EnumRstSet.Add(node.Tag.FullPath);
                    }
                }
                StringBuilder _sb = new StringBuilder();
                string itemFullPath = "";
                EnumRstSet = EnumRstSet.Distinct().ToList();
                // For Device: E11-419, E11-520, 815, 815_FID - No Mapping configured for Local in Online tab. Normal Restore will be considered and it is handled in else Block of Local Mounted in else section
                foreach (string items in EnumRstSet)
                {
                    if (UserDetails.IDRIVEAPPLICATION == (int)Application.TalviVel || UserDetails.IDRIVEAPPLICATION == (int)Application.DriveImage || RestoreType.Equals(AuthListType.LocalTreeview))
                    {
                        // TalviVel, DriveImage and the local tree get forward slashes. For
                        // example, C:\Data\a.txt becomes C:/Data/a.txt.
                        itemFullPath = items.Replace('\\', '/');
                    }
                    else
                    {
                        itemFullPath = items;
                    }
                    // Each path is followed by a newline, so the file ends with one. With nothing
                    // checked, the text written is empty.
                    _sb.Append(itemFullPath + Environment.NewLine);
                }
                // Creates the per-user folder before any write, so the first save does not fail on
                // a missing directory.
                if (!Directory.Exists(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername))
                {
                    Directory.CreateDirectory(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername);
                }

                // Tracing both conditions: on a non-dedup server each reduces to "not local", so
                // every view except the local tree writes the resource-named restore set file. On
                // a dedup server both are true only for the online and wimlib local views.
                bool restoreSetNormalCondition = IDComponent.Utility.UtilDedup.Instance.IsDedupServer
                                                    ? !RestoreType.Equals(AuthListType.LocalTreeview)
                                                            && !RestoreType.Equals(AuthListType.TrashTreeview)
                                                    : !RestoreType.Equals(AuthListType.LocalTreeview)
                                                    ;

                bool localSetNoramlContition = IDComponent.Utility.UtilDedup.Instance.IsDedupServer
                                                    ? !RestoreType.Equals(AuthListType.LocalTreeview)
                                                            && !RestoreType.Equals(AuthListType.SnaphotTreeview)
                                                    : !RestoreType.Equals(AuthListType.LocalTreeview) ;

                if (restoreSetNormalCondition && localSetNoramlContition) //For Operation is to be handled w.r.t DEDUP, Normal and Trash view
                {
                    // Deleting first and then writing replaces the previous set. Encoding.Unicode
                    // writes UTF-16 little-endian text with a byte-order mark.
                    Util.Delete(false, _opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\" + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("RestoresetFileName"));
                    SecureFile.WriteAllText(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\" + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("RestoresetFileName"), _sb.ToString(), Encoding.Unicode);   
                }
                else
                {
                  //E11-420   - Deleted File path in case of dedup                                                            
                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        if ( !RestoreType.Equals(AuthListType.LocalTreeview))
                        {
                            //If it is Restore from Trash or Snapshot
                            if ((RestoreType.Equals(AuthListType.TrashTreeview)) || RestoreType.Equals(AuthListType.SnaphotTreeview))
                            {
                                // Dedup trash and snapshot views write ListViewRestoreSet.txt. The
                                // return keeps them from also writing the local set below.
                                if (File.Exists(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\ListViewRestoreSet.txt"))
                                {
                                     Util.Delete(false, _opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\ListViewRestoreSet.txt");
                                }
                                SecureFile.WriteAllText(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\ListViewRestoreSet.txt", _sb.ToString(), Encoding.Unicode);
                                return;
                            }

                        }                   
                    }             
                    // Reached for the local tree in either mode.
                    Util.Delete(false, _opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\" + "LocalRestoreSet.txt");
                    SecureFile.WriteAllText(_opr.sAppPath + @"\" + ObjUtil.IBCOMMON + @"\" + _opr.sUsername + @"\LocalRestoreSet.txt", _sb.ToString(), Encoding.Unicode);   
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, so the caller cannot tell that the save failed.
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SaveRestoreSet: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Handles the end of one tree listing. Example: with two pending listings for the online
        /// type, the first call leaves the count at 1 and loading continues; the second brings it
        /// to 0, and the tree and the restore view stop showing as loading.
        /// </summary>
        private void AuthlistCompleted()
        {
            try
            {
                lock (_subscriptionLock)
                {
                    _subscriptionCountByType[RestoreType]--;
                }
                int setVal = 0;
                // Counts the top-level device nodes. More than one device triggers a full refresh.
                foreach (TreeNode nodeItems in _treeList.Items)
                {
                    if (nodeItems.Tag.ResType == TreeDetails.ResourceType.Device)
                    {
                        setVal++;
                    }
                }
                if (setVal > 1)
                {
                    setVal = 0;
                    RefreshCommandExecute();
                }
                lock (_subscriptionLock)
                {
                    // A count at or below zero is reset to 0, so extra completions cannot push it
                    // negative.
                    if (_subscriptionCountByType[RestoreType] <= 0)
                    {
                        _subscriptionCountByType[RestoreType] = 0;
                        IsTreeLoading = false;
                        ///Passing IsLoading property to RestoreViewmodel on ItemLoading End
                        RestoreViewModelService.Instance.RestoreVM.IsLoading = false;
                    }
                }

                // The root is checked when every unchecked or partly checked top-level item is a
                // device and the tree has more than one item. Example: device A unchecked and
                // folder B checked gives a checked root; an unchecked folder C stops the loop and
                // leaves the root as it was. The root is never unchecked here.
                if (ViewModelService.Instance.authlistType == AuthListType.OnlineTreeview)
                {
                    ///Code to check all items checked or not of root node in RestoreOnlineTreeVM
                    ///In this case if unchecked children of root are all devices then only make check for root
                    bool isAllChildFolder = true;
                    foreach(var item in RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Items)
                    {
                        TreeNode tempNode = item as TreeNode;
                        if(tempNode.IsChecked == false || tempNode.IsChecked == null)
                        {
                            if(tempNode.Tag.ResType != TreeDetails.ResourceType.Device)
                            {
                                isAllChildFolder = false;
                                break; //As we required only device as child
                            }
                        }
                    }

                    if(isAllChildFolder == true)
                    {
                        //when all are check- make check the root item
                        if (RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Items.Count > 1)
                        {
                            RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM._treeList.Root.IsChecked = true;
                        }
                    }
                }

                // Same rule for the express tree when the local view is active.
                if (ViewModelService.Instance.authlistType == AuthListType.LocalTreeview)
                {
                    bool isAllChildFolder = true;
                    foreach (var item in RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Items)
                    {
                        TreeNode tempNode = item as TreeNode;
                        if (tempNode.IsChecked == false || tempNode.IsChecked == null)
                        {
                            if (tempNode.Tag.ResType != TreeDetails.ResourceType.Device)
                            {
                                isAllChildFolder = false;
                                break; //As we required only device as child
                            }
                        }
                    } 
                    
                    if (isAllChildFolder == true)
                    {
                        //when all are check- make check the root item
                        if (RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Items.Count > 1)
                        {
                            RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM._treeList.Root.IsChecked = true;
                        }
                    }
                }

                // Same rule for the wimlib local tree.
                if (ViewModelService.Instance.authlistType == AuthListType.WimlibLocalTreeview)
                {
                    bool isAllChildFolder = true;
                    foreach (var item in RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Items)
                    {
                        TreeNode tempNode = item as TreeNode;
                        if (tempNode.IsChecked == false || tempNode.IsChecked == null)
                        {
                            if (tempNode.Tag.ResType != TreeDetails.ResourceType.Device)
                            {
                                isAllChildFolder = false;
                                break; //As we required only device as child
                            }
                        }
                    }

                    if (isAllChildFolder == true)
                    {
                        //when all are check- make check the root item
                        if (RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Items.Count > 1)
                        {
                            RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM._treeList.Root.IsChecked = true;
                        }
                    }
                }
                
                // Shows the watermark when the tree holds exactly one item.
                if (_treeList.Items.Count == 1)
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
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.AuthlistCompleted: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Only devices and folders can be expanded. A parent that is not TreeDetails makes the
        /// property access throw, and the method logs the error and returns false.
        /// </summary>
        public bool HasChildren(object parent)
        {
            try
            {
                TreeDetails.ResourceType type = (parent as TreeDetails).ResType;
                return type == TreeDetails.ResourceType.Device || type == TreeDetails.ResourceType.Folder;
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HasChildren: " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns false, so no node is reported as expanded.
        /// </summary>
        public bool IsNodeExpanded()
        {
            return false; /// This need to set true only if the user expand explicitly through mouse click
        }

        /// <summary>
        /// Reloads the children of the selected folder or device; files are ignored. A null
        /// selection throws, and the error is logged.
        /// </summary>
        private void RefreshSelectedParent()
        {
            try
            {
                TreeNode node = _treeList.SelectedItem as TreeNode;

                if (node.Tag.ResType == TreeDetails.ResourceType.File)
                {
                    return;
                }

                // Clears an unchecked or partly checked state to false before the reload. A
                // checked node stays checked.
                if(node.IsChecked == null || node.IsChecked == false)
                {
                    node.IsChecked = false;
                }

                if (node.IsExpanded == true)
                {
                    // Removes from the last index down, so the remaining indices stay valid while
                    // the children are removed.
                    for (int i = node.Children.Count - 1; i >= 0; i--)
                    {
                        node.RemoveChildAt(i);
                    }
                }
                else
                {
                    node.Children.Clear();
                }
                // The loading flag is reset only after GetChildren returns.
                GetChildren(node, _treeList, true);
                IsContextMenuRefreshClicked = false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshSelectedParent: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Does nothing while no authlist exists.
        /// </summary>
        public void ClearAuthListTasks()
        {
            if (authlist != null)
            {
                authlist.ClearAll();
            }
        }

        /// <summary>
        /// Reloads the whole tree from the root for the device selected in the service, with the
        /// root unchecked first. The service's loading flag and GridViewReset run in finally, even
        /// after an error. This view's own IsTreeLoading stays true until TreelistLoaded or
        /// AuthlistCompleted clears it.
        /// </summary>
        public void UpdateTreeView()
        {
            try
            {
                IsTreeLoading = true;
                ViewModelService.Instance.IsTreeLoading = true;
                SetDefaultProperties(ViewModelService.Instance.SelectedDeviceInRestore);
                TreeNode rootNode = _treeList.Root;
                rootNode.IsChecked = false;

                GetChildren(rootNode, _treeList, true); /// bool value is irrelevant as of now in our system// so default true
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
        /// Maps a view name, ignoring case, to the restore type, root label and restore set file
        /// name. For example, "LocalTreeView" becomes "localtreeview", which gives the local type
        /// and "LocalRestoreSet". Unknown names fall through to the online view. Trash and snapshot
        /// leave the share, previous-version and version-column flags as they were.
        /// </summary>
        public void AssignTreeviewType(object restoreViewName)
        {
            try
            {
                // Reset first so that only the local tree ends with reindex applicable.
                isReindexApplicable = false;

                switch (restoreViewName.ToString().ToLowerInvariant())
                {
                    case "localtreeview":
                        this.RestoreType = AuthListType.LocalTreeview;
                        this.RootNodeName = "My local";
                        this.RestoreFileName = "LocalRestoreSet";
                        this.IsShareCMVisible = false;
                        this.IsPreviousVersionCMVisible = false;
                        this.isReindexApplicable = true;
                        this.IsVersionColumnVisible = false;
                        break;
                    // Reindex Applicable only for Express Restore local Tree-view 
                    case "wimliblocaltreeview":
                        this.RestoreType = AuthListType.WimlibLocalTreeview;
                        this.RootNodeName = "My local";
                        this.RestoreFileName = "WLocalRestoreSet";
                        this.IsShareCMVisible = false;
                        this.IsPreviousVersionCMVisible = false;
                        this.isReindexApplicable = false;
                        this.IsVersionColumnVisible = false;
                        break;
                    case "trashtreeview":
                        this.RestoreType = AuthListType.TrashTreeview;
                        // Trash uses the list-view set on a dedup server or when the user's
                        // database is optimized. Otherwise it uses the local set.
                        if (UtilDedup.Instance.IsDedupServer || ObjUtil.IsOptimizedDB(CurrentUserData.Username))
                        {
                            RestoreFileName = "ListViewRestoreSet";
                        }
                        else
                        {
                            this.RestoreFileName = "LocalRestoreSet";
                        }
                        this.RootNodeName = "My trash";
                        break;
                    case "snaphottreeview":
                        this.RestoreType = AuthListType.SnaphotTreeview;
                        this.RootNodeName = "My account";
                        this.RestoreFileName = "ListViewRestoreSet";
                        break;
                    case "onlinetreeview":
                    default:
                        this.RestoreType = AuthListType.OnlineTreeview;
                        this.IsVersionColumnVisible = true;
                        // Both branches give the same root label.
                        if(UtilDedup.Instance.IsDedupServer)
                        {
                            RootNodeName = "My account";
                        }
                        else
                        {
                            RootNodeName = "My account";
                        }
                        this.RestoreFileName = "RestoreSetData";
                        break;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.AssignTreeviewType: " + ex.Message.ToString());
            }
        }

        private void StopRestore()
        {
        }

        private void HidePreparingFilesCommandExecute(object o)
        {
        }

        /// <summary>
        /// Records the dedup mode for the trash view before the tree is reloaded.
        /// </summary>
        private void VmService_TrashViewOpened()
        {
            IsDedupTrash = UtilDedup.Instance.IsDedupServer; //Implemented due to issue E11-412
            UpdateTreeView();
        }

        private void VmService_TrashViewClosed()
        {
            IsViewTrashClicked = false;
        }

        /// <summary>
        /// A search starts only in the matching view: the online view for online searches and the
        /// local view for local ones. The search task is discarded, so its failures do not reach
        /// this catch. The panel flags below are set by search type whether or not this view ran
        /// the search, and any type other than Online or Local shows the express panel.
        /// </summary>
        private void VmService_SearchTextReceived(string searchText, bool showOnlineSearch, string path, SearchType type)
        {
            try
            {
                if (RestoreType == AuthListType.OnlineTreeview && showOnlineSearch == true)
                {
                    IsSearchGridEnabled = true;
                    _ = StartSearch(searchText, path, type);
                }
                else if (RestoreType == AuthListType.LocalTreeview && showOnlineSearch == false)
                {
                    IsSearchGridEnabled = true;
                    _ = StartSearch(searchText, path, type);
                }
                if (type == SearchType.Online)
                {
                    // For handling situation of BriveDorOperationEvent.RestoreCornerClicked when any other button is clicked from online tree-view
                    RestoreViewModelService.Instance.RestoreVM.IsOnlineRestoreVisible = true;
                    IsLocalRestoreVisibleContext = false;
                }
                else if (type == SearchType.Local)
                {
                    RestoreViewModelService.Instance.RestoreVM.IsLocalRestoreVisible = true;
                    IsLocalRestoreVisibleContext = true;
                }
                else
                {
                    RestoreViewModelService.Instance.RestoreVM.IsExpressRestoreVisible = true;
                    IsLocalRestoreVisibleContext = false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.VmService_SearchTextReceived: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Both branches produce the same text. For example, "Laptop" becomes "[Laptop]".
        /// </summary>
        private void VmService_OnlineRestoreRootNodeReceived(string rootNode)
        {
            if (IsLocalSearchViewClicked)
            {
                RestoreRootNode =  "[" + rootNode + "]";
            }
            else
            {
                RestoreRootNode = "[" + rootNode + "]";
            }
        }
        /// <summary>
        /// The online view resets its search flag. Every other view type resets the local search
        /// flag.
        /// </summary>
        private void VmService_ResetSearchText()
        {
            if (RestoreType == AuthListType.OnlineTreeview)
            {
                IsSearchViewClicked = false;
            }
            else
            {
                IsLocalSearchViewClicked = false;
            }
        }
        public void clearEvent()
        {
          
        }

        internal void SetTreeModel()
        {
        }
    }
}
