/*
 * Builds a lazily loaded tree of the user's cloud drive folders for selective sync. The first
 * expansion of a node calls UpdateChilds, which runs GetAuthList off the UI thread. GetAuthList
 * reads credentials and server names from the sync configuration and calls a REST browse endpoint,
 * whose entries arrive through the AuthListOutputReceived event; if that call fails, it falls back
 * to a command-line folder listing. Each folder found by either route goes through
 * AddNodesToChildren into the shared lstFolderitems buffer, with a checked state taken from the
 * parent or from the saved list of unselected folders. When GetAuthList finishes, its finally
 * block invokes EVSResponseReceived, which rebuilds and sorts Children on the UI thread and
 * empties the buffer.
 */
using Client.Utility;
using IDComponent;
using IDComponent.Connect;
using IDComponent.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Xml.Linq;
using Sync;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.FolderSelection;
using IDComponent.AppResource;
using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace BriveDor.ViewModels.FolderSelection
{
    class SyncBrowserViewModel : DirectoryNodeViewModel
    {
        /// <summary>
        /// Both path fields are set here for every node; only the root constructor reads them
        /// again.
        /// </summary>
        string APP_PATH = UserDetails.GetUserDetailsObj().sAppPath;

        string EXE_PATH = UserDetails.GetUserDetailsObj().sEXEPath;
        /// <summary>
        /// Stays empty, so the fallback path in GetSyncConfigPath runs straight from APP_PATH to a
        /// backslash and the user name.
        /// </summary>
        string IBCOMMON = string.Empty;
        /// <summary>
        /// Buffer shared between the loading steps. AddNodesToChildren fills it, possibly on a
        /// background thread, and EVSResponseReceived moves its contents into Children and then
        /// clears it.
        /// </summary>
        List<DirectoryNodeViewModel> lstFolderitems = new List<DirectoryNodeViewModel>();

        #region Resource Key declaration
        /// <summary>
        /// These keys are loaded from the resource dictionary only by the root constructor, so
        /// child nodes keep them empty.
        /// </summary>
        private string IBWINSERVERINI = string.Empty;

        private string IBWINIDRIVEINI = string.Empty;

        private string ELMERAIDRIVE = string.Empty;
        #endregion

        /// <summary>
        /// Root node of the tree. Its children start empty, and IsExpandable stays false until
        /// UpdateChilds finds at least one folder.
        /// </summary>
        public SyncBrowserViewModel()
            : base(true, false, false, false, true, FolderSelectionType.BuildSelection)
        {
            this.Name = "My Cloud Drive";
            this.NodeType = DirectoryNodeType.Root;

            APP_PATH = UserDetails.GetUserDetailsObj().sAppPath;
            EXE_PATH = UserDetails.GetUserDetailsObj().sEXEPath;
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            Children = new System.Collections.ObjectModel.ObservableCollection<DirectoryNodeViewModel>();
            this.IsExpandable = false;

            // Queued on the dispatcher instead of being set directly, so the first expansion
            // happens only after the constructor has returned.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { this.IsExpanded = true; }));

        }

        /// <summary>
        /// Child folder node. The resource-key fields stay empty here, while APP_PATH and EXE_PATH
        /// come from the field initializers.
        /// </summary>
        public SyncBrowserViewModel(string name, string fullPath, DirectoryNodeType nodeType, DirectoryNodeViewModel parentNode)
            : base(name, fullPath, nodeType, parentNode)
        {

        }

        #region Get Sync Config File Path

        /// <summary>Local folder of the signed-in user's cloud drive (SYNCROOT of the sync configuration), without a trailing separator.</summary>
        private string CloudDriveSyncLocation
        {
            // The value is read from the configuration on every access. Trailing separators are
            // trimmed because sLink starts with "/": for example, SYNCROOT "C:\Drive\" plus
            // "/Docs/" gives "C:\Drive/Docs/". A missing value becomes an empty string.
            get { return (UserSettingsReaderWriter.GetConfigurationValue(GetSyncConfigPath(new GlobalOperation().sUsername), ConfigurationKey.SYNCROOT) ?? string.Empty).TrimEnd('\\', '/'); }
        }

        private string GetSyncConfigPath(string userName)
        {
            try
            {
                // The PathEngine path is preferred. The built path is used only when that returns
                // null or empty, and it takes the user name from UserDetails.
                string sSyncConfigFilePath = PathEngine.GetSyncConfigFullFilePath(userName);
                if (string.IsNullOrEmpty(sSyncConfigFilePath))
                    sSyncConfigFilePath = APP_PATH + @"" + IBCOMMON + @"\" + UserDetails.GetUserDetailsObj().sUsername + @"\" + Util.SyncConfigFile(APP_PATH);
                return sSyncConfigFilePath;
            }
            catch
            {
                // On any exception the result is an empty string, which callers pass on to the
                // configuration reader.
                return string.Empty;
            }

        }

        #endregion

        #region overrided intances

        protected override void OnExpand()
        {
            try
            {
                // The first expansion loads the children. Later expansions only push this node's
                // checked state down to the children already loaded.
                if (!IsExpandedOnce)
                {
                    UpdateChilds();
                    IsExpandedOnce = true;
                }
                else if (this.NodeCheckedState != CheckedState.HalfChecked)
                {
                    var result = NodeCheckedState;
                    foreach (var childNode in this.Children)
                    {
                        childNode.TraverseDown(result, CheckCancellationToken.Token);
                    }

                    if (IsChecked)
                    {
                        // A checked parent counts all of its valid children as checked. An
                        // unchecked parent resets the count to zero.
                        var validChildCount = GetValidChildCount();
                        SetChildCheckedCount(validChildCount);
                    }
                    else
                    {
                        SetChildCheckedCount(0);
                    }
                }
            }
            catch (Exception ex)
            {
                var message = "Location: " + this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + ". Error: " + ex.ToString();
                ObjUtil.Write_UITrace(message);
            }
        }

        protected override async void UpdateChilds()
        {
            string path;
            try
            {
                path = string.Empty;

                AsyncCallback callBack = new AsyncCallback(EVSResponseReceived);
                // The root browses "/", and every other node browses its own FullPath.
                if (this.NodeType == DirectoryNodeType.Root)
                {
                    path = "/";
                }
                else
                {
                    path = this.FullPath;
                }
                // The loading indicator is turned off again by EVSResponseReceived once the
                // callback runs.
                this.NotifyTreeLoadingStatus(true);
                // Task.Run unwraps the Task returned by GetAuthList. The await therefore lasts
                // until the callback in GetAuthList's finally block has filled Children, and the
                // next line sees the loaded children.
                await Task.Run(() => GetAuthList(path, callBack));//The FTP or API operations should not be done on the UI thread.
                this.UpdateCheckedStateBasedOnChildsCheckedCount();
            }

            catch (Exception ex)
            {
                var message = "Location: " + GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + ". Error: " + ex.ToString();
                ObjUtil.Write_UITrace(message);
            }
            // This runs even after an exception, so a node with no folders is marked as not
            // expandable.
            if (!Children.Any())
            {
                this.IsExpandable = false;
            }
            else
            {
                if (!this.IsExpandable)
                {
                    this.IsExpandable = true;
                }
            }
        }

        /// <summary>
        /// Method used to execute CLU to Get Folder List
        /// </summary>
        /// <param name="path"></param>
        private async Task ExecuteCLUToGetSelectiveSyncNodesData(string path)
        {
            #region variable declaration
            GlobalOperation GlobalOp;
            string folderList;
            #endregion
            try
            {
                GlobalOp = new GlobalOperation();
                ObjUtil.Write_UITrace("Fetching the nodes info from CLU path = " + path);

                //Execution of sync executable needs to be invoked in async way. 
                folderList = await Task.Run(() => (FolderListExplorer.GetFolderList(GlobalOp.sUsername, path)));
                ObjUtil.Write_UITrace("Folder list received from CLU = " + folderList);
                if (!string.IsNullOrEmpty(folderList))
                {
                    var nodesList = await Task.Run(() => (GetNodeList(folderList)));
                    // Despite its name, this only fills lstFolderitems on the current thread. The
                    // UI collection is changed later by EVSResponseReceived.
                    RetriveFolderListAndUpdateNodesInfoOnUIThread(nodesList);
                }
                else
                    ObjUtil.Write_UITrace("Received folderList is empty");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.ExecuteCLUToGetSelectiveSyncNodesData : " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the node names received from CLU execution to the node list.
        /// </summary>
        /// <param name="Nodes"></param>
        private void RetriveFolderListAndUpdateNodesInfoOnUIThread(List<string> Nodes)
        {
            try
            {
                foreach (var node in Nodes)
                {
                    AddNodesToChildren(node);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.RetriveFolderListAndUpdateNodesInfoOnUIThread : " + ex.Message);
            }
        }

        /// <summary>
        /// Reset to false at the start of every GetAuthList call.
        /// </summary>
        public bool IsApiError { get; set; }

        /// <summary>
        /// APIs lazzy loading of node directory
        /// </summary>
        private async Task GetAuthList(string itemPath, AsyncCallback callBack)
        {
            // ar is marked failed on a REST failure or an exception. It is handed to the callback
            // in finally whatever the outcome, so EVSResponseReceived always runs and the loading
            // indicator is always turned off.
            GlobalOperation GlobalOp = new GlobalOperation();
            CallBackResult ar = new CallBackResult(GlobalOp, itemPath)
            {
                IsSuccess = true
            };
            try
            {
                string strSyncConfigFilePath = GetSyncConfigPath(GlobalOp.sUsername);
                IsApiError = false;
                string sUsername = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.Username);
                string sPassword = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.Password);
                string sSyncServer = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.SyncServer);
                string sSyncServerIP = UserSettingsReaderWriter.GetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.SyncServerIP);

                HttpConnect httpConnectObj = new HttpConnect(APP_PATH, EXE_PATH);
                // Each entry listed by the REST call is passed to OnAuthListOutputReceived and
                // then on to AddNodesToChildren.
                httpConnectObj.AuthListOutputReceived += new HttpConnect.AuthListOutputHandler(OnAuthListOutputReceived);

                // Polls every 100 ms until no other request has the static HttpConnect.InProgress
                // flag set, so requests from all instances run one at a time.
                while (HttpConnect.InProgress)
                {
                    await Task.Delay(100);
                }

                // The path is given a leading and trailing slash: "Docs/Sub" becomes "/Docs/Sub/",
                // and "/" is unchanged.
                if (!itemPath.StartsWith("/"))
                    itemPath = "/" + itemPath;
                if (!itemPath.EndsWith("/"))
                    itemPath = itemPath + "/";

                bool sProxy = false;

                string sURLParams = "/evs/browseFolder?";
                // When the "Id" resource is "1", the endpoint becomes "/sc/evs/browseFolder?".
                if (ResourceDictionary.Resources.GetResource("Id") == "1")
                {
                    sURLParams = "/sc" + sURLParams;
                }
                sProxy = GlobalOp.GetProxyStatus();

                // "NoFileorKey" marks a missing server entry. The server names are then taken from
                // the account info and written back, but only when both were parsed, so later
                // calls can skip this lookup.
                if (sSyncServer.Trim() == "NoFileorKey" || sSyncServerIP.Trim() == "NoFileorKey")
                {
                    string result = $"{EVSAPI.GetSyncAccountInfo(sUsername, sPassword, strSyncConfigFilePath)}";
                    if (!string.IsNullOrEmpty(result))
                    {
                        sSyncServer = Util.GetAttributeValue(@"evswebsrvr=""", result);
                        sSyncServerIP = Util.GetAttributeValue(@"evswebsrvrip=""", result);
                        if (sSyncServer != null && sSyncServerIP != null)
                        {
                            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.SyncServer, sSyncServer);
                            UserSettingsReaderWriter.SetConfigurationValue(strSyncConfigFilePath, ConfigurationKey.SyncServerIP, sSyncServerIP);
                        }
                    }
                    else
                    {
                        ObjUtil.Write_UITrace("EVSAPI API GetSyncAccountInfo call failed...");
                    }
                }

                // The query carries the URL-encoded user, password and path, plus json=yes. For
                // example, the path "/Docs/" is sent as p=%2fDocs%2f.
                bool bRet = httpConnectObj.ExecuteRESTAPI(sSyncServer.Trim(), sSyncServerIP.Trim(), sURLParams, "uid=" + HttpUtility.UrlEncode(sUsername.Trim()) + "&pwd=" + HttpUtility.UrlEncode(sPassword) + "&p=" + HttpUtility.UrlEncode(itemPath)+"&json=yes", sProxy, Util.StripSpecialChars(Util.GetCurrentProfilename()), true);
                if (!bRet)
                {
                    ar.IsSuccess = false;
                    ObjUtil.Write_UITrace("REST API execution Failed, fetching the nodes info from CLU");
                    // The fallback is awaited before returning, so its nodes are already in the
                    // buffer when the finally block invokes the callback.
                    await ExecuteCLUToGetSelectiveSyncNodesData(itemPath);
                    return;
                }

                ar.IsSuccess = true;
                ObjUtil.Write_UITrace("ExecuteRESTAPI call success");

                return;

            }
            catch (Exception ex)
            {
                ar.IsSuccess = false;
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.GetAuthList " + ex.ToString());
                return;
            }
            finally
            {
                callBack?.Invoke(ar);
            }
        }

        private void OnAuthListOutputReceived(Dictionary<string, string> authlist, bool bNeedDateTimeConversiontoLocal = false)
        {
            try
            {
                // Only entries whose is_dir is "true", ignoring case, become nodes. An empty
                // dictionary is skipped. A missing key throws, and that entry is logged and
                // dropped.
                if (authlist.Count > 0 && authlist["is_dir"].ToLowerInvariant() == "true")
                {
                    string sName = authlist["name"];

                    AddNodesToChildren(sName);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.OnAuthListOutputReceived " + ex.ToString());
            }
        }

        #endregion overrided intances

        /// <summary>
        /// Below code is to improve the UI Freshness.
        /// Issue: If we ADD(or remove) the items(or nodes) in child node collection one by one, with refreshing UI with each new added(or remove) node..then may the performance of this will slow down. 
        /// Resolution: So, now the code will add(or remove) all the items (or nodes) first, and then at the UI the list of updated (or removed) items will be shown on the UI.
        /// Event Flow: 
        /// OnExpand event from DirectoryNodeViewModl is fired when we tap on **Selective Sync** tree node.
        ///   --> due to IsExpanded property - GetAuthList() is called 
        ///       --> within this method, all the folders (list) are added to lstFolderitems.With each add the child nodes are being modified on ***BACKGROUND*** thread.
        ///           --> Once the folder list is completed, we call EVSResponseReceived callback event.
        ///               --> Within this event, after we received lstFolderitems, we add the nodes to Children of this node in "bulk" on ***UI*** thread. 
        ///                   --> This is done inorder to improve the response or perfomance.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void EVSResponseReceived(IAsyncResult asyncResult)
        {
            try
            {
                if (lstFolderitems.Count >= 0)//make sure for empty directories also the method is called
                {
                    // Children is cleared even when the buffer is empty, so a reload never leaves
                    // stale folders behind.
                    Application.Current.Dispatcher.Invoke(() => { Children.Clear(); });
                    // ToList takes a snapshot, so the loop walks a fixed copy of the buffer.
                    foreach (var node in lstFolderitems.ToList())
                    {
                        Application.Current.Dispatcher.Invoke(() => { AddChildNode(node); });
                    }
                    // The sort runs after all the adds, so the tree shows the folders ordered by
                    // name.
                    SortChildren();
                    Application.Current.Dispatcher.Invoke(() => { NotifyTreeLoadingStatus(false); });
                }
                Application.Current.Dispatcher.Invoke(() => { NotifyTreeLoadingStatus(false); });
                return;
            }
            catch (Exception ex)
            {
                var message = "Error Location: " + GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + ". Error: " + ex.ToString();
                ObjUtil.Write_UITrace(message);
                return;
            }
            finally
            {
                // The buffer is cleared on every exit, so the next load does not add this load's
                // nodes again.
                lstFolderitems.Clear();//Clear all nodes list
            }
        }

        /// <summary>
        /// Method to retrieve the XML response to get the folder or sub folders
        /// </summary>
        /// <returns></returns>
        private List<string> GetNodeList(string folderList)
        {
            try
            {
                ObjUtil.Write_UITrace("GetNodeList call:");
                string data = folderList;
                // The output is wrapped in a single root element so that several top-level item
                // elements parse as one document.
                XDocument doc = XDocument.Parse("<root>" + data + "</root>");

                List<string> detailsList = new List<string>();

                // Descendants finds item elements at any depth. For example, `<item
                // fname="A"/><item fname="B"/>` gives ["A","B"], and items without an fname are
                // skipped.
                foreach (XElement xElement in doc.Descendants("item"))
                {
                    //Get the listed out FileorFolder Names from xml item "fname" value.
                    string str = xElement.Attribute("fname")?.Value;
                    if (!string.IsNullOrEmpty(str))
                    {
                        detailsList.Add(str);
                    }
                }
                ObjUtil.Write_UITrace("Total folders received from CLU = " + detailsList.Count);

                return detailsList;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.GetNodeList " + ex.Message);
                // Malformed XML is logged and produces no nodes.
                return new List<string>();
            }
        }

        /// <summary>
        /// Method to add new node to the node list
        /// </summary>
        /// <param name="sNode">to add the node name</param>
        private void AddNodesToChildren(string sNode)
        {
            try
            {
                // Builds the child's path with exactly one separator before the name and a
                // trailing "/". For example, "/Docs/" or "/Docs" with "Sub" both give
                // "/Docs/Sub/".
                string sLink = FullPath.EndsWith("/") ? FullPath + sNode + "/" : FullPath + "/" + sNode + "/";
                CheckedState nodecheckstate;
                // A non-root parent that is fully checked or unchecked passes its own state down.
                // The root, or a half-checked parent, looks the child up in the saved
                // unselected-folder list.
                if (NodeType != DirectoryNodeType.Root && NodeCheckedState != CheckedState.HalfChecked)
                {
                    nodecheckstate = NodeCheckedState;
                }
                else
                {
                    nodecheckstate = GetNodeCheckedState(sLink);
                }
                var newNode = new SyncBrowserViewModel(sNode, sLink, DirectoryNodeType.Folder, this);
                // Open-folder is enabled only when the folder already exists under the local sync
                // root.
                newNode.IsOpenFolderEnabled = Directory.Exists(CloudDriveSyncLocation + sLink);
                if (nodecheckstate == CheckedState.UnChecked)
                {
                    newNode.IsChecked = false;
                }
                else if (nodecheckstate == CheckedState.HalfChecked)
                {
                    // A half-checked child keeps that partial state instead of being set fully
                    // checked.
                    newNode.UpdateChecked(true, nodecheckstate);
                }
                else
                {
                    newNode.IsChecked = true;
                }
                // The node goes into the buffer, not into Children. EVSResponseReceived adds it to
                // the tree later.
                lstFolderitems.Add(newNode);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.AddNodesToChildren " + ex.Message);
            }
        }

        private CheckedState GetNodeCheckedState(string path)
        {
            SelectiveSyncHelper selectiveSyncHelper = new SelectiveSyncHelper();
            // With fewer than two entries in the unselected list, every folder is treated as
            // checked.
            if (selectiveSyncHelper.SelectiveSyncUnselectedFolders.Count < 2)
            {
                return CheckedState.Checked;
            }
            string fullPath = path.EndsWith("/") ? path : path + "/";
            // An exact path match with value "0" or "1" means the folder is unselected. For
            // example, an entry "/Docs/Old/" gives "/Docs/Old/" Unchecked.
            if (selectiveSyncHelper.SelectiveSyncUnselectedFolders.Any(s => s.Key == fullPath && (s.Value == "0" || s.Value == "1")))
            {
                return CheckedState.UnChecked;
            }
            else if (selectiveSyncHelper.SelectiveSyncUnselectedFolders.Any(s => s.Key.StartsWith(fullPath) && s.Key != fullPath && (s.Value == "0" || s.Value == "1")))
            {
                return CheckedState.HalfChecked;
            }
            else
                return CheckedState.Checked;
        }

        private void SortChildren()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A new name-ordered collection replaces Children instead of the existing one
                    // being reordered in place.
                    Children = new System.Collections.ObjectModel.ObservableCollection<DirectoryNodeViewModel>(this.Children.OrderBy(s => s.Name));

                }));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SyncBrowserViewModel.SortChildren" + ex.Message.ToString());
            }
        }
    }
}
