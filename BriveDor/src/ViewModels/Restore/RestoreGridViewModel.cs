/*
 * Backs the restore tree and search-result grid. The constructor builds its commands and
 * subscribes to events on the singleton RestoreViewModelService and ViewModelService; the handlers
 * then rebuild the tree, show progress messages, share selected paths or delete items. Sharing
 * gathers file and folder paths from checked tree nodes, a right-clicked node or search
 * selections. It packs them with the user's credentials into Base64-encoded JSON, posts that to
 * the server and opens a link built from a successful reply. Deleting runs through a Delete object
 * whose success event goes to Delete_RestoreDeleteSucessEvent, while wimlib restores open a
 * version-deletion dialog instead. Work on background threads reaches the UI through the captured
 * uiContext with Send.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Controls;
using BriveDor.Views.Windows;
using BriveDor.Views.Windows.Restore;
using Client.ClientEVSOperations;
using IxteZo.RestoreModel;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Utility;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows.Controls;
using TreeControls.Tree;

namespace BriveDor.ViewModels.Restore
{
    public partial class RestoreGridViewModel : BaseViewModel, ITreeModel
    {
        #region Constructor
        /// <summary>
        /// The UI context is stored before anything else, because the tree list is created on it;
        /// when no context is passed, _treeList is not created here. Any exception during setup is
        /// only traced, so the object is still returned with whatever wiring finished before the
        /// failure.
        /// </summary>
        public RestoreGridViewModel(AuthListType restoreType, SynchronizationContext uicontext = null)
        {
            try
            {
                this.uiContext = uicontext;
                ResetProperties(restoreType);

                if (uiContext != null)
                {
                    // Send blocks until the delegate has run on the UI context, so _treeList
                    // exists before the constructor continues.
                    uiContext.Send(x =>
                    {
                        _treeList = new TreeList();
                    }, null);
                }

                RestoreErrorMessage = "";
                RestoreErrorMessageVisible = false;


                // Every command here is built with a can-execute of true or with none, so none of
                // them is ever disabled by its own check.
                this.SearchPrevVersionCommand = new RelayCommand((o) => SearchPrevVersionCommandExecute(o),
                    (o) => true);

                // Passing true for fromContextMenu makes the share use only SelectedItem, not the
                // whole SelectedItemsList.
                this.SearchShareCommand = new RelayCommand(obj => SearchResultShareItem(obj, true));

                this.PreviousVersionCOmmand = new RelayCommand((o) => PreviousVersionCOmmandExecute(o),
                    (o) => true);

                this.ContextSearchDeleteCommand = new RelayCommand(o => ContextSearchDeleteCommandExecute());

                this.ContextMenuRefreshCommand = new RelayCommand((o) => ContextMenuRefreshCommandExecute(o),
                (o) => true);

                this.MouseDoubleClick = new RelayCommand((o) => MouseDoubleClickCommandExecute(o),
                (o) => true);

                this.ContextMenuSearchCommand = new RelayCommand((o) => ContextMenuSearchCommandExecute(o),
                (o) => true);

                this.ContextMenuNonDedupRenameCommand = new RelayCommand((o) => ContextMenuNonDedupRenameCommandExecute(o),
                    o => true);

                this.SelectItemsCommand = new RelayCommand<bool>(SelectItems);

                this.GetFolderSizeCommand = new RelayCommand((o) => GetFolderSizeCommandExecute(o),
                    (o) => true);

                this.GetDeviceQuotaCommand = new RelayCommand(o => GetDeviceQuotaCommandExecute(o),
                    o => true);

                this.ReIndexFilesFoldersCommand = new RelayCommand(o => ReIndexFilesFoldersCommandExecute(o),
                    o => true);

                this.ReCreateDbCommand = new RelayCommand(o => ReCreateDbCommandExecute(o),
                    o => true);

                this.NonDedupRestoreVersionsCommand = new RelayCommand(o => NonDedupRestoreVersionsCommandExecute(o),
                    o => true);

                this.SearchGetFolderSizeCommand = new RelayCommand((o) => SearchResultGetFolderSizeCommandExecute(o),
                    (o) => true);

                // Uses the same handler as PreviousVersionCOmmand, so search results and the tree
                // open previous versions the same way.
                this.SearchPreviousVersionCommand = new RelayCommand((o) => PreviousVersionCOmmandExecute(o),
                    (o) => true);

                this.NonDedupTrashPrevButtonCommand = new RelayCommand((o) => NonDedupTrashPrevButtonCommandExecute(o),
                (o) => true);

                this.NonDedupTrashNextButtonCommand = new RelayCommand((o) => NonDedupTrashNextButtonCommandExecute(o),
                    (o) => true);


                // Each instance adds these handlers to the singleton services, so every
                // constructed grid receives the events.
                RestoreViewModelService.Instance.IsTreeServerDeleteCompletedEvent += HeaderGrid_IsTreeServerDeleteCompletedEvent;
                ViewModelService.Instance.ApplicationLanguageChanged += Instance_ApplicationLanguageChanged;
                ViewModelService.Instance.GetFolderSizeLoadedEvent += Instance_GetFolderSizeLoadedEvent;
                if (restoreType == AuthListType.OnlineTreeview)
                {
                    // Removing the handler before adding it keeps this instance from being
                    // subscribed twice; only the online tree type listens for the share event.
                    RestoreViewModelService.Instance.IsShareCommandRaisedEvent -= this.HeaderGrid_IsShareCommandRaisedEvent;
                    RestoreViewModelService.Instance.IsShareCommandRaisedEvent += this.HeaderGrid_IsShareCommandRaisedEvent;
                }


                RestoreViewModelService.Instance.RefreshTree += this.RefreshCommandExecute;

                RestoreViewModelService.Instance.DeviceListRecievedHandler += Instance_DeviceListRecievedHandler;


                ViewModelService.Instance.SearchTextReceived += VmService_SearchTextReceived;

                RestoreViewModelService.Instance.OnTreeViewContextOpening += OnContextMenuOpeningHandler;

                startDate = new DateTime(1980, 01, 01);

                //for Restore renewal icon
                ViewModelService.Instance.RestoreVisualCueVisibilityEvent += Instance_RestoreVisualCueVisibilityEvent;
                ViewModelService.Instance.IsRestoreVisualCueVisible = ViewModelService.Instance.IsRestoreVisualCueVisible;

                ViewModelService.Instance.WaterMarkVisibilityEvent += Instance_WaterMarkVisibilityEvent;

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RestoreGridViewModel: " + ex.Message.ToString());
            }
        }

        private void Instance_ApplicationLanguageChanged()
        {
            // Reloads the empty-grid watermark text from the LBL_NOITEM key so it follows the new
            // language.
            NoItemsWatermarkText = LocalizationUtility.GetLocalizationString("LBL_NOITEM");
        }

        //called from constructor to set the restore grid properties
        public void ResetProperties(AuthListType authListType)
        {
            // Puts the view back into its initial state: no trash view, no error message, no
            // search running, and the tree enabled.
            try
            {
                IsDedupViewTrashClicked = false;
                IsDedupTrash = false;

                // The share context menu item is offered only for OnlineTreeview; search, refresh,
                // previous-version and folder-size items are always shown and re-indexing is
                // hidden.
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

                // A fresh empty list replaces any earlier selection, so search sharing and
                // deleting start with nothing selected.
                SelectedItemsList = new List<SearchResultModel>();

                IsSearchGridEnabled = false;

                // The tree view type is applied only after all flags above have been reset.
                this.AssignTreeviewType(authListType);

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ReserProperties: " + ex.Message.ToString());
            }
        }

        private void Instance_RestoreVisualCueVisibilityEvent(bool isRestoreVisualQueVisible)
        {
            // Mirrors the service's visual-cue flag into this view model's own property.
            IsRestoreVisualCueVisible = isRestoreVisualQueVisible;
        }

        #endregion

        #region Events & Methods

        private void Instance_DeviceListRecievedHandler()
        {
            // A newly received device list always triggers a full rebuild of the tree.
            this.InitialiseTreeContents();
        }

        private void InitialiseTreeContents()
        {
            try
            {
                // Clearing and rebuilding are two separate Send calls, and each blocks, so the old
                // items are gone before UpdateTreeView starts. Clearing is skipped when the tree
                // is already empty.
                if (this._treeList.Items.Count > 0)
                {
                    uiContext.Send(x =>
                    {
                        _treeList.ClearItems();
                    }, null);
                }

                uiContext.Send(x =>
                {
                    UpdateTreeView();
                }, null);

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.InitialiseTreeContents: " + ex.Message.ToString());
            }

        }


        /// <summary>
        /// Shares the single selected node as a right-click share. The work runs on the thread pool
        /// and the processing message is hidden once it finishes. If the node's Tag is not a
        /// TreeDetails, selectedNode is null; reading its path then throws inside
        /// ShareFilesFolders, where the exception is traced.
        /// </summary>
        private async void ShareTreeItem(object obj)
        {
            try
            {
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);

                TreeDetails selectedNode = this._treeList.SelectedNode.Tag as TreeDetails;
                TaskResults result = await Task.Run(() => ShareFilesFolders("FromTreeViewRtClk", selectedNode));

                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShareTreeItem: " + ex.Message.ToString());
            }
        }


        public void ShowProcesssing(string message, bool visible)
        {
            try
            {
                // Forwards the message and its visibility to the restore service, which owns the
                // processing display; failures are only traced.
                RestoreViewModelService.Instance.RestoreMessageEventExecute(message, visible);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShowProcessing: " + ex.Message.ToString());
            }
        }

        public void SearchResultShareItem(object obj, bool fromContextMenu = false)
        {
            try
            {
                // Nothing starts unless the restore view reports at least one checked item;
                // otherwise a popup is shown and the method returns.
                if (!RestoreViewModelService.Instance.RestoreVM.IsAnyItemChecked)
                {
                    IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), PopupType.Information, WindowType.Default, false);
                    return;
                }

                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);
                // The continuation is scheduled on the caller's synchronization context so the
                // processing message is hidden there. It runs whatever the outcome of the share
                // task, because no continuation option filters it.
                Task.Run(() => ShareFilesFolders("FromSearch", null, fromContextMenu)).ContinueWith(res =>
                {
                    ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false);
                }, TaskScheduler.FromCurrentSynchronizationContext());


            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.SearchResultShareItem: " + ex.Message.ToString());
            }
        }


        /// <summary>
        /// Shares every checked tree node; only online-tree instances are subscribed to this event.
        /// </summary>
        private async void HeaderGrid_IsShareCommandRaisedEvent()
        {
            try
            {
                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_SYNC_PROCESSING"), true);
                var task = Task.Run(() => ShareFilesFolders("FromTreeView"));
                await task;

                ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"), false);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsShareCommandRaisedEvent: " + ex.Message.ToString());
            }
        }

        bool _isContextMenuOpen = false;
        public bool IsContextMenuOpen
        {
            get { return _isContextMenuOpen; }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (value != _isContextMenuOpen)
                {
                    _isContextMenuOpen = value;
                    base.RaisePropertyChanged("IsContextMenuOpen");
                }
            }
        }

        //share file/folders
        private TaskResults ShareFilesFolders(string strShareType, TreeDetails selectedTree = null, bool fromContextMenu=false)
        {
            // Every return path, including the one after the catch, sets isExecuted to true, so
            // the flag reports that the method ran, not that sharing succeeded.
            TaskResults result = new TaskResults();
            List<string> lstPaths = new List<string>();
            try
            {
                string profileCheck = "";
                // Reads KEYTYPE from the user's profile file under AppPath\IBCOMMON\<username>\.
                // The comparison trims and lowercases both sides, so " Private " matches and
                // sharing is refused with a popup.
                ObjUtil.ReadUserProfile(CurrentUserData.AppPath + "IBCOMMON\\" + CurrentUserData.Username + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "KEYTYPE", ref profileCheck);
                if (profileCheck.Trim().ToLowerInvariant() == "PRIVATE".Trim().ToLowerInvariant())
                {
                    uiContext.Send(x =>
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_PRIVATEKEY"), PopupType.Information, WindowType.Default, false);
                    }, null);
                    result.isExecuted = true; 
                    
                    return result;
                }


                List<string> filePaths = new List<string>();
                List<string> folderPaths = new List<string>();
                string selectedPath;
                // The share type picks the source of the paths; an unknown value leaves both lists
                // empty and falls through to the empty-selection check below.
                switch (strShareType)
                {
                    case "FromTreeView":
                         // Popups are raised through uiContext.Send because this method runs on a
                         // thread-pool thread.
                         if (_treeList.CheckedNodes.Count == 0)
                        {
                            uiContext.Send(x =>
                            {
                                IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                            }, null);

                            result.isExecuted = true;
                            return result;
                        }

                        // Collects the full paths of all checked nodes, then passes them through
                        // RemoveDuplicates before sorting them into files and folders.
                        lstPaths = _treeList.CheckedNodes.Select(x => x.Tag.FullPath).ToList();
                        lstPaths = this.RemoveDuplicates(lstPaths);
                        foreach (string path in lstPaths)
                        {
                            // A path counts as a folder unless its checked node is a file.
                            if (!_treeList.CheckedNodes.Any(n => n.Tag.FullPath == path && n.Tag.ResType.Equals(TreeDetails.ResourceType.File)))
                            {
                                // When several checked nodes share a path, one node of type File
                                // is enough to put that path into filePaths.
                                folderPaths.Add(path);
                                continue;
                            }

                            filePaths.Add(path);
                        }

                        break;
                    case "FromTreeViewRtClk":
                        // A right-clicked node yields exactly one path, filed by its ResType.
                        selectedPath = selectedTree.FullPath;
                        if (selectedTree.ResType.Equals(TreeDetails.ResourceType.File))
                        {
                            filePaths.Add(selectedPath);
                            break;
                        }

                        folderPaths.Add(selectedPath);
                        break;
                    case "FromSearch":
                        string strpath = "";
                        if (fromContextMenu)
                        {
                            // From the context menu only SelectedItem's OrigName is shared; a null
                            // SelectedItem leaves both lists empty. Otherwise every OrigName in
                            // SelectedItemsList is added. Search results always go into filePaths,
                            // never folderPaths.
                            if (this.SelectedItem == null) break;
                            strpath = this.SelectedItem.OrigName;
                            filePaths.Add(strpath);
                            break;
                        }
                        foreach (var item in SelectedItemsList)
                        {
                            strpath = item.OrigName;
                            filePaths.Add(strpath);
                        }
                        break;
                }

                // Reached, for example, when the context-menu path had no selected item or
                // SelectedItemsList was empty; the user sees the select-files popup and nothing is
                // posted.
                if (filePaths.Count == 0 && folderPaths.Count == 0)
                {
                    uiContext.Send(x =>
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_SELECT_FILES"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                    }, null);
                    result.isExecuted = true;
                    return result;
                }

                // The request carries the file and folder path arrays, the stored username and
                // password, and the operation type "share".
                Dictionary<string, object> share = new Dictionary<string, object>
                {
                    { "filePaths", filePaths.ToArray() },
                    { "folderPaths", folderPaths.ToArray() },
                    { "uid",  CurrentUserData.Username},
                    { "pwd",  CurrentUserData.Password},
                    { "op_type", "share" },
                };
                // On a dedup server a device_id is added. It is the computer name joined by "_" to
                // the truncated device id of the device selected in restore. If the configured
                // device id differs from that selected device, the selected device's nickname
                // replaces the computer name. For example, nickname "Laptop" and truncated id
                // "ab12" give "Laptop_ab12".
                if (UtilDedup.Instance.IsDedupServer)
                {
                    string deviceName = ObjUtil.GetCompName(CurrentUserData.Username);
                    {
                        string selectedDeviceId = ObjUtil.GetDeviceId(CurrentUserData.Username, false, out bool isDeviceFromConfig);
                        if (selectedDeviceId != ViewModelService.Instance.SelectedDeviceInRestore.DeviceID)
                        {
                            deviceName = ViewModelService.Instance.SelectedDeviceInRestore.NickName;
                        }
                        // When the device id came from configuration, a SetRegistryEntries message
                        // with that id is sent over the TCP client before the request is built.
                        if (isDeviceFromConfig)
                        {
                            TCPClientWrapper.Instance.SendMessage(new SetRegistryEntries(CurrentUserData.Username, selectedDeviceId, string.Empty, string.Empty));
                        }
                    }
                    share.Add("device_id", deviceName + "_" + ObjUtil.TruncateDeviceId(ViewModelService.Instance.SelectedDeviceInRestore.DeviceID));
                }
                // The JSON text is encoded as UTF-8 and then Base64, so the body is Base64 text
                // even though the content type is application/json.
                string jsonString = Convert.ToBase64String(Encoding.UTF8.GetBytes(JObject.FromObject(share).ToString()));

                string response;
                HttpConnect httpConnect = new HttpConnect(CurrentUserData.AppPath, CurrentUserData.ExePath);
                string serverAddress = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ServerAddress");
                string apiUrl = "/brivedor/desktop/getToken/json?uid=" + CurrentUserData.Username;
                bool proxyStatus = ObjUtil.GetProxyStatus();
                // A true result from ExecutePost means a reply was received. The reply is checked
                // for "SUCCESS:", while a false result or any other reply shows the
                // unable-to-continue popup.
                if (httpConnect.ExecutePost(serverAddress, apiUrl, jsonString, proxyStatus, "POST", out response, "application/json"))
                {
                    // Leading and trailing newlines are stripped; "SUCCESS:" is then removed
                    // wherever it appears. For example, "SUCCESS:tok9\r\n" becomes "tok9", which
                    // is formatted into the SuccessLink resource together with "en-US" and opened.
                    response = response.Trim('\n', '\r');
                    if (response.Contains("SUCCESS:"))
                    {
                        ObjUtil.Write_UITrace("successfully shared restore contents");
                        response = response.Replace("SUCCESS:", "");
                        Util.OpenHelpUrl(string.Format(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("SuccessLink"), response, "en-US"));
                    }
                    else
                    {
                        uiContext.Send(x =>
                        {
                            IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_CONTINUE"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                        }, null);
                    }
                }
                else
                {

                    uiContext.Send(x =>
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_CONTINUE"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                    }, null);
                }
                result.isExecuted = true;
                return result;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ShareFilesFolders: " + ex.Message.ToString());
            }

            result.isExecuted = true;
            return result;
        }

        /// <summary>
        /// IsRestoreDeleteInProgress and IsRestoreOptionEnabled are set at the start and restored
        /// on every exit, including the early return and the catch block. This keeps the restore
        /// options from staying locked after a failure.
        /// </summary>
        public async void RestoreDeleteSelectedItems(List<string> selecteditems)
        {
            try
            {
                ViewModelService.Instance.IsRestoreDeleteInProgress = true;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = false;

                if (RestoreType == AuthListType.WimlibLocalTreeview)
                {
                    // A wimlib restore with no versions cannot delete anything, so the user is
                    // told and both flags are restored before returning.
                    if (RestoreViewModelService.Instance.SelectedWimVersion == ClientConstants.NO_VERSIONS)
                    {
                        IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_NOVERSIONS_DELETE"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                        ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                        RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
                        return;
                    }

                    // For wimlib restores the versions are deleted through a modal dialog tied to
                    // the selected machine's ServerRoot. The shell window is set as owner and
                    // disabled before ShowDialog blocks.
                    DeleteVersionsWindow deleteVersionWindow = new DeleteVersionsWindow(SelectedMachine.ServerRoot, CurrentUserData.Username);
                    deleteVersionWindow.Owner = ShellViewModel.Instance(App.CommandLineArgs).ShellWindow;
                    deleteVersionWindow.Owner.IsEnabled = false;
                    deleteVersionWindow.ShowDialog();
                }
                else
                {
                    // An empty list deletes nothing, but the flags below are still reset.
                    if (selecteditems.Count > 0)
                    {
                        this.IsTreeLoading = true;

                        await Task.Delay(200);
                        Delete deleteEvent = new Delete(SelectedMachine, RestoreType);
                        // Records which AI provider, if any, appears among the items about to be
                        // deleted.
                        deletedAIProviderName = ObjUtil.CheckIfAiItemsChecked(selecteditems);
                        // The success handler is attached before Delete_Function is awaited so it
                        // can receive the event raised during the deletion.
                        deleteEvent.RestoreDeleteSuccessEvent += Delete_RestoreDeleteSucessEvent;
                        await deleteEvent.Delete_Function(selecteditems, DeleteType.RestoreDelete);
                    }
                }

                ViewModelService.Instance.IsRestoreDeleteInProgress = false;

                // With exactly one top-level item left in the tree, the empty-view watermark is
                // shown.
                if (this._treeList.Items.Count == 1)
                {
                   
                    this.IsWaterMarkVisible = true;
                }

                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsRestoreDeleteSelectedEvent: " + ex.Message.ToString());
                ViewModelService.Instance.IsRestoreDeleteInProgress = false;
                RestoreViewModelService.Instance.RestoreVM.IsRestoreOptionEnabled = true;
            }
        }

        /// <summary>
        /// Deletes search-grid items, either the single context-menu item or every selected row,
        /// then reruns the search so the grid reflects the deletion. Progress flags are set before
        /// a 200 ms wait so they are raised before the work begins.
        /// </summary>
        public async void DeleteSearchResultSelectedItems(bool isContextDelete)
        {
            try
            {
                IsCircularProgressVisible = true;
                IsSearchInProgress = true;
                await Task.Delay(200);

                // Proceeds when rows are selected or the current item has a name; otherwise both
                // progress flags are cleared and nothing is deleted.
                if (SelectedItemsList.Count > 0 || SelectedItem.OrigName != "")
                {
                    List<string> deletedItemOrigName = new List<string>();
                    if (isContextDelete)
                    {
                        string action = SelectedItem.OrigName;
                        deletedItemOrigName.Add(action);
                    }
                    else
                    {
                        deletedItemOrigName = SelectedItemsList.Select(item => item.OrigName).ToList();
                    }

                    if (RestoreType == AuthListType.LocalTreeview)
                    {
                        // For LocalTreeview the root "/" is dropped and duplicates are removed. On
                        // a dedup server each path is then prefixed with a backslash and
                        // ServerRoot, so ServerRoot "srv" and "/docs/a.txt" give
                        // "\srv/docs/a.txt".
                        deletedItemOrigName = deletedItemOrigName.Where(x => !x.Equals("/")).Distinct().ToList();
                        deletedItemOrigName = this.RemoveDuplicates(deletedItemOrigName);
                        if (UtilDedup.Instance.IsDedupServer)
                        {
                            deletedItemOrigName = deletedItemOrigName.Select(item => "\\" + SelectedMachine.ServerRoot + item).ToList();
                        }
                    }

                    Delete deleteEvent = new Delete(SelectedMachine, RestoreType);
                    deleteEvent.RestoreDeleteSuccessEvent += Delete_RestoreDeleteSucessEvent;

                    await deleteEvent.Delete_Function(deletedItemOrigName, DeleteType.RestoreDelete);

                    // The search is rerun with the global search text, falling back to
                    // ContextMenuSearchText when that is empty. This happens only while the
                    // search-result header is visible.
                    string contextMenuSearchText = ViewModelService.Instance.SearchText;

                    if (String.IsNullOrEmpty(contextMenuSearchText))
                    {
                        contextMenuSearchText = this.ContextMenuSearchText;
                    }

                    if (RestoreViewModelService.Instance.RestoreVM.SearchResultHeaderVM.IsVisible)
                    {
                        ViewModelService.Instance.ContextMenuSearch(contextMenuSearchText, ContextMenuSearchPath);
                    }
                }
                else
                {
                    IsSearchInProgress = false;
                    IsCircularProgressVisible = false;
                }
            }
            catch (Exception ex)
            {
                // On failure the search flag is cleared and listeners of
                // SelectedItemsListModeified are told the selection may have changed.
                IsSearchInProgress = false;
                SelectedItemsListModeified?.Invoke();
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.DeleteSearchResultSelectedItems: " + ex.Message.ToString());
            }
        }


        private void HeaderGrid_IsTreeServerDeleteCompletedEvent(bool IsTreeDeleteCompleted)
        {
            try
            {
                // On success the root node's children are cleared first and the checked items are
                // then deleted from the tree; on failure only the error popup appears.
                if (IsTreeDeleteCompleted)
                {
                    _treeList.ClearRootNodeChildren();

                    _treeList.DeleteCheckedItems();
                }
                else
                {
                    IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_DELETE_ERROR"), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Default, false);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.HeaderGrid_IsTreeServerDeleteCompletedEvent: " + ex.Message.ToString());

            }
        }

        public bool IsOnlineModel
        {
            get
            {
                return this.onlineRestoreModel;
            }

            set
            {
                // Raises change notification on every assignment, even when the value is
                // unchanged.
                this.onlineRestoreModel = value;
                this.RaisePropertyChanged("IsOnlineModel");
            }
        }

        public void SetDefaultProperties(ComboBoxItemDeviceID selectedMachine, string selectedWimVersion = "")
        {
            // A null or empty wim version leaves SelectedWimVersion as it was, so callers can
            // change the machine alone.
            SelectedMachine = selectedMachine;

            if (!String.IsNullOrEmpty(selectedWimVersion))
            {
                SelectedWimVersion = selectedWimVersion;
            }
        }

        private void Instance_SetRestoreProgress(bool IsRestoreStarted)
        {
        }

        public void ChangeSnapshotDetailsExecute()
        {
            try
            {
                // Clears and rebuilds the tree directly on the calling thread, without going
                // through uiContext as InitialiseTreeContents does.
                this._treeList.ClearItems();
                UpdateTreeView();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.ChangeSnapshotDetailsExecute: " + ex.Message.ToString());
            }
        }

        #endregion
    }
}
