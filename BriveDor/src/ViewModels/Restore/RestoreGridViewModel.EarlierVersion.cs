/*
 * Backs the restore tree and search grid. The constructor wires the commands and the service
 * events. ResetProperties sets the menu and search flags back to their defaults. Handlers turn
 * tree checks, right-clicks and search selections into a share request, which is posted to the
 * server; on success the returned link is opened. Other handlers delete items or reload the tree.
 * The methods share _treeList, uiContext, SelectedItem and SelectedItemsList. Code running off the
 * UI thread sends UI work through uiContext, so the context must be set before a device-list event
 * arrives or a share runs.
 */
#region NameSpaces
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using TreeControls.Tree;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.MessageBoxServices;
using BriveDor.ViewModels.EVSOperations;
using IDUserControlLib.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUtilLib.Constants;
using IxteZo.RestoreModel;
using IDUserControlLib.ViewModels.MessageBoxServices;
using System.Threading;
using BriveDor.Controls.Custom_Controls;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Sync;
using BriveDor.ViewModels.Browse;
using IDUtilLib.Common;
using System.Dynamic;
using System.Data;
using BriveDor.ViewModels.Storage;
using BriveDor.ViewModels.Notifications;
using BriveDor.Views.ReportWindows.Progress;
using IDComponent.Utility;
using IDComponent.TCP;
using Newtonsoft.Json.Linq;
using BriveDor.Models;
using IDComponent.Connect;
using BriveDor.Views.Windows.Dialog;
using BriveDor.Views.Windows.Restore;
using Microsoft.Win32;
using BriveDor.Views.Windows.Backup;
using BriveDor.Views;
using System.Windows.Controls.ToolTips;
using BriveDor.ViewModels.Wizard;
using BriveDor.Views.Controls.Dialog;
using BriveDor.Views.Windows.StorageSafe;
using Client.ClientEVSOperations;
#endregion
namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Stores the UI context, resets state for the given tree type, and builds every command.
        /// It then subscribes to the shared service singletons. Any exception is only traced, so a
        /// failure partway leaves the later commands and subscriptions unassigned.
        /// </summary>
        public RestoreGridViewModel(AuthListType restoreType, SynchronizationContext uicontext = null)
        {
            try
            {
                // uiContext is stored first because ResetProperties and later background work
                // depend on it for UI-thread calls.
                uiContext = uicontext;
                ResetProperties(restoreType);

                if (uiContext != null)
                {
                    // Send is synchronous, so the TreeList is created on the context's thread
                    // before the constructor continues. With no context passed, no TreeList is
                    // built here.
                    uiContext.Send(new SendOrPostCallback((x) => { _treeList = new TreeList(); }), null);                 
                }

               
                RestoreErrorMessage = "";

                RestoreErrorMessageVisible = false;

                #region Menu Handlers
                // Commands whose predicate is (o) => true can always execute; the others use
                // RelayCommand's own default.
                SearchPrevVersionCommand = new RelayCommand(o => SearchPrevVersionCommandExecute(o), (o) => true);
                // Share from the search grid passes fromContextMenu = true, so only the single
                // SelectedItem is shared, not the whole SelectedItemsList.
                SearchShareCommand = new RelayCommand(obj => SearchResultShareItem(obj, true));
                PreviousVersionCOmmand = new RelayCommand(o => PreviousVersionCOmmandExecute(o), (o) => true);
                ContextSearchDeleteCommand = new RelayCommand(o => ContextSearchDeleteCommandExecute());
                
                
                ContextMenuRefreshCommand = new RelayCommand(o => ContextMenuRefreshCommandExecute(o), (o) => true);
                MouseDoubleClick = new RelayCommand(o => MouseDoubleClickCommandExecute(o), (o) => true);

                ContextMenuSearchCommand = new RelayCommand(o => ContextMenuSearchCommandExecute(o), (o) => true);

                ContextMenuNonDedupRenameCommand = new RelayCommand(o => ContextMenuNonDedupRenameCommandExecute(o), (o) => true);
                SelectItemsCommand = new RelayCommand<bool>(selection_state => SelectItems(selection_state));

                GetFolderSizeCommand = new RelayCommand(o => GetFolderSizeCommandExecute(o), (o) => true);

                GetDeviceQuotaCommand = new RelayCommand(o => GetDeviceQuotaCommandExecute(o), (o) => true);

                ReIndexFilesFoldersCommand = new RelayCommand(o => ReIndexFilesFoldersCommandExecute(o), (o) => true);

                ReCreateDbCommand = new RelayCommand(o => ReCreateDbCommandExecute(o), (o) => true);

                NonDedupRestoreVersionsCommand = new RelayCommand(o => NonDedupRestoreVersionsCommandExecute(o), (o) => true);

                SearchGetFolderSizeCommand = new RelayCommand(o => SearchResultGetFolderSizeCommandExecute(o), (o) => true);
                // The search-grid previous-version command reuses the same handler as the tree's
                // previous-version command.
                SearchPreviousVersionCommand = new RelayCommand(o => PreviousVersionCOmmandExecute(o), (o) => true);
                NonDedupTrashPrevButtonCommand = new RelayCommand(o => NonDedupTrashPrevButtonCommandExecute(o), (o) => true);
                NonDedupTrashNextButtonCommand = new RelayCommand(o => NonDedupTrashNextButtonCommandExecute(o), (o) => true);
                #endregion

                #region Events
                // These handlers stay attached to the service singletons for the life of those
                // singletons.
                RestoreViewModelService.Instance.IsTreeServerDeleteCompletedEvent += HeaderGrid_IsTreeServerDeleteCompletedEvent;

                ViewModelService.Instance.GetFolderSizeLoadedEvent += Instance_GetFolderSizeLoadedEvent;

                // The share handler is attached only for the online tree, matching
                // IsShareCMVisible in ResetProperties.
                if (restoreType == AuthListType.OnlineTreeview)
                {
                    RestoreViewModelService.Instance.IsShareCommandRaisedEvent -= HeaderGrid_IsShareCommandRaisedEvent;
                    RestoreViewModelService.Instance.IsShareCommandRaisedEvent += HeaderGrid_IsShareCommandRaisedEvent;
                }
                
                RestoreViewModelService.Instance.RefreshTree += RefreshCommandExecute;

                RestoreViewModelService.Instance.DeviceListRecievedHandler += Instance_DeviceListRecievedHandler;

                ViewModelService.Instance.SearchTextReceived += VmService_SearchTextReceived;
                
                RestoreViewModelService.Instance.OnTreeViewContextOpening += OnContextMenuOpeningHandler;
                #endregion

                startDate = new DateTime(1980, 01, 01);

                ViewModelService.Instance.RestoreVisualCueVisibilityEvent += Instance_RestoreVisualCueVisibilityEvent;
                
                ViewModelService.Instance.IsRestoreVisualCueVisible = ViewModelService.Instance.IsRestoreVisualCueVisible;

                ViewModelService.Instance.WaterMarkVisibilityEvent += Instance_WaterMarkVisibilityEvent;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RestoreGridViewModel: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the view to its default menu and search state for the given tree type. The share
        /// menu item shows only for OnlineTreeview; search, refresh, previous version and folder
        /// size always show. SelectedItemsList is replaced with a new empty list, so code holding
        /// the old list keeps its old contents. AssignTreeviewType runs last, after the defaults
        /// are in place. Exceptions are only traced.
        /// </summary>
        public void ResetProperties(AuthListType authListType)
        {
            try
            {


                IsDedupViewTrashClicked = false;

                IsDedupTrash = false;

                IsShareCMVisible = (authListType == AuthListType.OnlineTreeview);
                IsSearchCMVisible = true;
                IsRefreshCMVisible = true;
                IsPreviousVersionCMVisible = true;
                Istreeenabled = true;
                IsFolderSizeCMVisible = true;

                RestoreErrorMessage = "";

                RestoreErrorMessageVisible = false;

                IsSearchInProgress = false;
               
                IsReIndexFilesFoldersVisible = false;    
                
                SelectedItemsList = new List<SearchResultModel>();

                IsSearchGridEnabled = false;
                AssignTreeviewType(authListType);
                
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ReserProperties: " + ex.Message.ToString());
            }
        }
     
     
        #region Events

        private void Instance_RestoreVisualCueVisibilityEvent(bool isRestoreVisualQueVisible)
        {
            IsRestoreVisualCueVisible = isRestoreVisualQueVisible;
        }

        /// <summary>
        /// A new device list causes the tree to be cleared and rebuilt.
        /// </summary>
        private void Instance_DeviceListRecievedHandler()
        {
            InitialiseTreeContents();
        }

        /// <summary>
        /// Runs on the thread that raised the event and marshals both steps to the UI thread with
        /// Send. Send blocks until each step finishes, so the clear always completes before
        /// UpdateTreeView starts. The clear is skipped when the tree is already empty.
        /// </summary>
        private void InitialiseTreeContents()
        {
            try
            {
                if (_treeList.Items.Count > 0)
                {
                    uiContext.Send(new SendOrPostCallback((x) => { _treeList.ClearItems(); }), null);
                }
                                 
                uiContext.Send(new SendOrPostCallback((x) => { UpdateTreeView(); }), null);                
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.InitialiseTreeContents: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Method to share treeview selected items
        /// </summary>
        private async void ShareTreeItem(object obj)
        {
            try
            {
                // Shows the processing overlay, then reads the selected node's Tag on the UI
                // thread before the background task starts. The task therefore works on that
                // captured TreeDetails and not on the live selection.
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);
                
                TreeDetails selectedNode = _treeList.SelectedNode.Tag;

                await Task.Run(() => ShareFilesFolders("FromTreeViewRtClk", selectedNode));

                // Runs after the awaited share finishes and hides the overlay.
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShareTreeItem: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Forwards the message and visibility flag to the restore service, which raises the
        /// overlay event; passing false hides the overlay.
        /// </summary>
        public void ShowProcesssing(string message, bool visible)
        {
            try
            {
                RestoreViewModelService.Instance.RestoreMessageEventExecute(message, visible);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShowProcessing: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns immediately without waiting for the share. The ContinueWith uses
        /// TaskScheduler.FromCurrentSynchronizationContext, so the overlay is hidden on the calling
        /// UI thread. It runs whether the share completed normally or faulted.
        /// </summary>
        public void SearchResultShareItem(object obj, bool fromContextMenu = false)
        {
            try
            {
                // Nothing is shared unless the main restore view reports at least one checked
                // item; otherwise a popup asks the user to select files.
                if (!RestoreViewModelService.Instance.RestoreVM.IsAnyItemChecked)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), PopupType.InformationPopup, WindowType.OK);
                    return;
                }
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);
                Task.Run(() => ShareFilesFolders("FromSearch", null, fromContextMenu)).ContinueWith( res => { ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false); }, TaskScheduler.FromCurrentSynchronizationContext()); 
                
               
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SearchResultShareItem: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Shares the currently checked tree nodes in the background, with the overlay shown for
        /// the duration.
        /// </summary>
        private async void HeaderGrid_IsShareCommandRaisedEvent()
        {
            try
            {
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);
                await Task.Run(() => ShareFilesFolders("FromTreeView"));
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsShareCommandRaisedEvent: " + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return _isContextMenuOpen; }
            set
            {
                if (value != _isContextMenuOpen)
                {
                    _isContextMenuOpen = value;
                    RaisePropertyChanged("IsContextMenuOpen");
                }
            }
        }        
        /// <summary>
        /// Builds a share request and posts it to the server, returning a TaskResults whose
        /// isExecuted is set to true on every path, including after an exception. It runs on a
        /// background thread, so every popup goes through uiContext.Send and blocks until the user
        /// dismisses it. strShareType picks the source: "FromTreeView" uses checked nodes,
        /// "FromTreeViewRtClk" uses selectedTree, and "FromSearch" uses the search selection.
        /// </summary>
        private TaskResults ShareFilesFolders(string strShareType, TreeDetails selectedTree = null, bool fromContextMenu = false)
        {
            TaskResults taskResult = new TaskResults();
            List<string> selectedItems = new List<string>();
            try
            {
                string strKeyType = "";

                // KEYTYPE is read from the user's profile file into strKeyType; it stays empty if
                // the read leaves the reference unchanged.
                ObjUtil.ReadUserProfile(CurrentUserData.AppPath + "IBCOMMON\\" + CurrentUserData.Username + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "KEYTYPE", ref strKeyType);

                #region Private Key
                // The match trims spaces and ignores case, so " Private " also matches. Accounts
                // with this key type get a popup and no share request.
                if (strKeyType.Trim().ToLowerInvariant() == "PRIVATE".Trim().ToLowerInvariant())
                {
                    uiContext.Send(new SendOrPostCallback((x) => {BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_PRIVATEKEY"), PopupType.InformationPopup, WindowType.OK); }), null);

                    taskResult.isExecuted = true;

                    return taskResult;
                }
                #endregion

                List<string> lstFiles = new List<string>();

                List<string> lstFolders = new List<string>();

                switch (strShareType)
                {
                    #region From TreeView ItemCheck

                    case "FromTreeView":

                        #region Check for Checked Nodes

                        if (_treeList.CheckedNodes.Count == 0)
                        {
                            uiContext.Send(new SendOrPostCallback((x) => {BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), PopupType.InformationPopup, WindowType.OK); }), null);
                            taskResult.isExecuted = true;
                            return taskResult;
                        }
                        #endregion

                        // Each checked node contributes its full path, and the list then goes
                        // through RemoveDuplicates before classification.
                        selectedItems = _treeList.CheckedNodes.Select(x => x.Tag.FullPath).ToList();

                        selectedItems = RemoveDuplicates(selectedItems);

                        // A path goes to the file list when any checked node with that path is a
                        // File; otherwise it is treated as a folder. For example, a path checked
                        // once as a File and once as a Folder ends up only in lstFiles.
                        foreach (string checkedItem in selectedItems)
                        {
                            // Checked tree nodes are split by the resource type of their node.
                            if (!_treeList.CheckedNodes.Any(n => n.Tag.FullPath == checkedItem && n.Tag.ResType.Equals(TreeDetails.ResourceType.File)))
                            {
                                lstFolders.Add(checkedItem);
                            }
                            else
                            {
                                lstFiles.Add(checkedItem);
                            }
                        }
                        break;
                    #endregion

                    #region From TreeView RightClick
                    case "FromTreeViewRtClk":

                        // Requires a non-null selectedTree; a null value throws here and ends in
                        // the catch block.
                        string selectedItem = selectedTree.FullPath;

                        if (selectedTree.ResType.Equals(TreeDetails.ResourceType.File))
                        {
                            lstFiles.Add(selectedItem);
                        }
                        else
                        {
                            lstFolders.Add(selectedItem);
                        }
                        break;
                    #endregion

                    #region From Search Result

                    case "FromSearch":

                        string selecteditem = "";

                        // Search results always go into the file list, whatever their type. In the
                        // context-menu case a null SelectedItem adds nothing.
                        if (fromContextMenu)
                        {
                            if (SelectedItem != null)
                            {
                                selecteditem = SelectedItem.OrigName;
                                lstFiles.Add(selecteditem);
                            }
                        }
                        else
                        {
                            foreach (SearchResultModel searchItem in SelectedItemsList)
                            {
                                selecteditem = searchItem.OrigName;

                                lstFiles.Add(selecteditem);
                            }
                        }

                        break;
                    #endregion

                    // An unknown share type leaves both lists empty, so it falls into the "select
                    // files" popup below.
                    default:
                        break;
                }
                // An empty selection in any case shows the select-files popup and stops before any
                // server call.
                if (lstFiles.Count == 0 && lstFolders.Count == 0)
                {
                    uiContext.Send(new SendOrPostCallback((x) => {BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), PopupType.InformationPopup, WindowType.OK); }), null);
                    taskResult.isExecuted = true;
                    return taskResult;
                }

                // The payload carries the file and folder paths as arrays, the user's credentials
                // and the operation type "share".
                Dictionary<string, object> dict = new Dictionary<string, object>
                {
                    {"filePaths", lstFiles.ToArray()},
                    {"folderPaths", lstFolders.ToArray()},
                    {"uid", CurrentUserData.Username},
                    {"pwd", CurrentUserData.Password},
                    {"op_type", "share"}
                };

                // On a dedup server the device_id key is added. It normally uses the local
                // computer name. When the local device GUID differs from the device selected in
                // restore, the selected device's nickname is used instead. Either value is joined
                // with "_" and the truncated selected device ID, for example "Office" and "ab12"
                // give "Office_ab12".
                if (UtilDedup.Instance.IsDedupServer)
                {
                    string deviceId = ObjUtil.GetCompName(CurrentUserData.Username);

                    string deviceGUId = ObjUtil.GetDeviceId(CurrentUserData.Username, false, out bool found);

                    if (deviceGUId != ViewModelService.Instance.SelectedDeviceInRestore.DeviceID)
                    {
                        deviceId = ViewModelService.Instance.SelectedDeviceInRestore.NickName;
                    }

                    // The registry-entries message is sent only when GetDeviceId reported a found
                    // device.
                    if (found)
                    {
                        TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.SetRegistryEntries(CurrentUserData.Username, deviceGUId, "", ""));
                    }

                    dict.Add("device_id", deviceId + "_" + ObjUtil.TruncateDeviceId(ViewModelService.Instance.SelectedDeviceInRestore.DeviceID));
                }


                // The dictionary is serialized to JSON, encoded as UTF-8 and then Base64, and that
                // text becomes the POST body.
                string jsonstring = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JObject.FromObject(dict).ToString()));

                var http = new HttpConnect(CurrentUserData.AppPath, CurrentUserData.ExePath);

                string serverAddress = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ServerAddress");
                string apiPath = "/brivedor/desktop/getToken/json?uid=";

                bool proxyStatus = ObjUtil.GetProxyStatus();
                // The username is appended to the query string of the API path. ExecutePost
                // returns false when the request itself fails, and that leads to the same popup as
                // an unexpected response.
                if (http.ExecutePost(serverAddress, apiPath + CurrentUserData.Username,
                    jsonstring, proxyStatus, "POST", out string response, "application/json"))
                {
                    // Only CR and LF are trimmed from the ends. Every "SUCCESS:" occurrence is
                    // removed, so "SUCCESS:abc\r\n" becomes "abc". That remainder fills
                    // placeholder {0} of the SuccessLink resource, with "en-US" as {1}, and the
                    // resulting address is opened.
                    response = response.Trim(new[] { '\n', '\r' });
                    if (response.Contains("SUCCESS:"))
                    {
                        ObjUtil.Write_UITrace("successfully shared restore contents");
                        response = response.Replace("SUCCESS:", "");
                        Util.OpenHelpUrl(string.Format(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("SuccessLink"), response, "en-US"));
                    }
                    else
                    {
                        uiContext.Send(new SendOrPostCallback((x) => {BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_CONTINUE"), PopupType.InformationPopup, WindowType.OK); }), null);
                    }
                }
                else
                {
                    uiContext.Send(new SendOrPostCallback((x) => {BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_CONTINUE"), PopupType.InformationPopup, WindowType.OK); }), null);
                }

                taskResult.isExecuted = true;

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShareFilesFolders: " + ex.Message.ToString());
            }

            taskResult.isExecuted = true;
            return taskResult;
        }

        /// <summary>
        /// Marks a restore delete as in progress and disables the restore option; both are restored
        /// on the normal exit, the no-versions exit and in the catch. For WimlibLocalTreeview the
        /// selection is ignored and the whole version set is handled in a modal dialog. For the
        /// other types a delete runs only when selecteditems is non-empty.
        /// </summary>
        public async void RestoreDeleteSelectedItems(List<string> selecteditems)
        {
            try
            {
                ViewModelService.Instance.IsRestoreDeleteInProgress = true;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = false;
                if (RestoreType == AuthListType.WimlibLocalTreeview)
                {
                    // With no versions available there is nothing to delete, so the method informs
                    // the user and returns early.
                    if (RestoreViewModelService.Instance.SelectedWimVersion == ClientConstants.NO_VERSIONS)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_NOVERSIONS_DELETE"), PopupType.InformationPopup, WindowType.OK);
                        ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                        RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
                        return;
                    }
                    DeleteVersionsWindow deleteVersion = new DeleteVersionsWindow(SelectedMachine.ServerRoot, CurrentUserData.Username);
                    // The shell window becomes the dialog's owner and is disabled. ShowDialog
                    // blocks here until the dialog closes.
                    deleteVersion.Owner = ShellViewModel.Instance(App.CommandLineArgs).ShellWindow;
                    deleteVersion.Owner.IsEnabled = false;
                    deleteVersion.ShowDialog();
                }
                else if (selecteditems.Count > 0)
                {
                    IsTreeLoading = true;
                    // Awaiting the 200 ms delay gives the UI thread time to process the
                    // IsTreeLoading change before the delete work starts.
                    await Task.Delay(200);
                    Delete deleteFiles = new Delete(SelectedMachine, RestoreType);
                    // Each Delete instance gets its own success handler subscription before
                    // Delete_Function is awaited.
                    deleteFiles.RestoreDeleteSuccessEvent += Delete_RestoreDeleteSucessEvent;
                   await deleteFiles.Delete_Function(selecteditems, DeleteType.RestoreDelete);
                }
                ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                // A tree left with exactly one item shows the watermark.
                if(_treeList.Items.Count == 1)
                {
                    IsWaterMarkVisible = true;
                }
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
            }
            catch (Exception ex)
            {
                ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsRestoreDeleteSelectedEvent: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Deletes either the context-menu item (isContextDelete) or every selected search result.
        /// It then reruns the search so the grid reflects the deletion. Progress flags are cleared
        /// here only when there is nothing to delete or an exception occurs.
        /// </summary>
        public async void DeleteSearchResultSelectedItems(bool isContextDelete)
        {
            try
            {
                IsCircularProgressVisible = true;
                IsSearchInProgress = true;
                // The 200 ms await lets the progress indicators render before the selection is
                // examined.
                await Task.Delay(200);
                // Proceeds when the selection list has entries or the single SelectedItem has a
                // non-empty name; a null SelectedItem with an empty list throws and lands in the
                // catch.
                if ((SelectedItemsList.Count > 0 || SelectedItem.OrigName != ""))
                {
                    List<string> selecteditems = new List<string>();

                    if (isContextDelete)
                    {
                        string singleItem = SelectedItem.OrigName;
                        selecteditems.Add(singleItem);
                    }
                    else
                    {
                        selecteditems = SelectedItemsList.Select(item => item.OrigName).ToList();
                    }
                    if (RestoreType == AuthListType.LocalTreeview)
                    {
                        // For the local tree the root "/" is dropped, because deleting it is never
                        // requested from search. Repeats are removed with Distinct and the list
                        // then goes through RemoveDuplicates. On a dedup server each path is
                        // prefixed with a backslash and the server root; with root "srv", "/a/b"
                        // becomes "\srv/a/b".
                        selecteditems = selecteditems.Where(x => (!x.Equals("/"))).Distinct().ToList();
                        selecteditems = RemoveDuplicates(selecteditems);
                        if (UtilDedup.Instance.IsDedupServer)
                        {
                            selecteditems = selecteditems.Select(item => "\\" + SelectedMachine.ServerRoot + item).ToList();
                        }
                    }
                    Delete deleteFromSearchResult = new Delete(SelectedMachine, RestoreType);
                    deleteFromSearchResult.RestoreDeleteSuccessEvent += Delete_RestoreDeleteSucessEvent;
                    await deleteFromSearchResult.Delete_Function(selecteditems, DeleteType.RestoreDelete);
                    // The refresh reuses the global search text, falling back to the context-menu
                    // search text when it is null or empty, together with the context-menu search
                    // path.
                    var searctext = ViewModelService.Instance.SearchText;
                    if (string.IsNullOrEmpty(searctext))
                        searctext = ContextMenuSearchText;
                    ViewModelService.Instance.ContextMenuSearch(searctext, ContextMenuSearchPath);
                }
                else
                {
                    IsSearchInProgress = false;
                    IsCircularProgressVisible = false;
                }
            }
            catch (Exception ex)
            {
                IsSearchInProgress = false;
                // Notifies any listener that the selection list may have changed after the failed
                // delete.
                SelectedItemsListModeified?.Invoke();
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.DeleteSearchResultSelectedItems: " + ex.Message.ToString());
            }

         
        }

        /// <summary>
        /// On success, the root's children are cleared and the checked items are removed from the
        /// tree; on failure, a delete-error popup is shown.
        /// </summary>
        private void HeaderGrid_IsTreeServerDeleteCompletedEvent(bool IsTreeDeleteCompleted)
        {
            try
            {
                if (IsTreeDeleteCompleted)
                {
                    _treeList.ClearRootNodeChildren();

                    _treeList.DeleteCheckedItems();
                }

                else
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_DELETE_ERROR"), PopupType.InformationPopup, WindowType.OK);
                }

            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsTreeServerDeleteCompletedEvent: " + ex.Message.ToString());

            }
        }

        #endregion

        /// <summary>
        /// Unlike IsContextMenuOpen, this raises PropertyChanged on every set, even when the value
        /// is unchanged.
        /// </summary>
        public bool IsOnlineModel
        {
            get { return onlineRestoreModel; }
            set
            {
                onlineRestoreModel = value;
                RaisePropertyChanged("IsOnlineModel");
            }
        }
        /// <summary>
        /// Always replaces SelectedMachine. An empty or null version keeps the previous
        /// SelectedWimVersion.
        /// </summary>
        public void SetDefaultProperties(ComboBoxItemDeviceID selectedMachine, string selectedWimVersion = "")
        {
            SelectedMachine = selectedMachine;
            if (!string.IsNullOrEmpty(selectedWimVersion))
            {
                SelectedWimVersion = selectedWimVersion;
            }
        }
        private void Instance_SetRestoreProgress(bool IsRestoreStarted)
        {
        }
        /// <summary>
        /// Clears and rebuilds the tree on the calling thread; unlike InitialiseTreeContents it
        /// does not go through uiContext.
        /// </summary>
        public void ChangeSnapshotDetailsExecute()
        {
            try
            {
                _treeList.ClearItems();
                UpdateTreeView();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ChangeSnapshotDetailsExecute: " + ex.Message.ToString());

            }
        }
        
        /// <summary>
        /// True only when a node is selected and its Tag is a Folder. Any exception, for example
        /// from a null Tag, yields false.
        /// </summary>
        private bool canGetFolderSizeCommandExecute()
        {
            try
            {
                if (_treeList.SelectedNode != null && _treeList.SelectedNode.Tag.ResType == TreeDetails.ResourceType.Folder)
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

  
    }
}
