/*
 * Lets the user restore SharePoint data from a backup set folder onto a web application on this
 * server. The constructor builds the commands and empty lists, subscribes to the TCP
 * server-stopped event, and fills the online list of web applications. The browse command keeps
 * asking for a folder until its last path segment equals IBIDSHAREPOINTBKSET, then reads
 * spbackup.ini from it into the local list. The restore command checks the folder and both
 * selections, runs RestoreSPData on a background task, then resets the controls on the UI thread
 * and offers the log if one was written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.Properties;
using IDUserControlLib;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using SharepointLib;

namespace BriveDor.ViewModels.ServerBackup.MS_SharePoint
{
    public class MSSharePointServerRestoreViewModel : BaseViewModel
    {
        public event EventHandler<EventArgs> SharePointRestoreSourceTreeContent;
        /// <summary>
        /// Name of the file read from the chosen backup set folder; the browse command joins it to
        /// that folder path and passes it to ParseBackupData.
        /// </summary>
        public const string SPBKPINI = "spbackup.ini";
        /// <summary>
        /// Name of the restore log file; it is joined to the executable path and IBCOMMON to form
        /// strSharePointLogFilePath.
        /// </summary>
        public const string SHAREPTRESTORE = "IBShareptrestore.txt";
        /// <summary>
        /// Static, so the resource lookup runs once per type; the browse command accepts only a
        /// folder whose last path segment equals this text exactly.
        /// </summary>
        public static string IBIDSHAREPOINTBKSET = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDSHAREPOINTBKSET");
        private bool _isViewLogButtonVisible;
        private bool _isMsSharePointServerRestoreProgressVisible;

        private MSSharePointModel _localSelectedSharePointWebsite;

        private bool _isRestoreButtonEnabled;
        private ObservableCollection<MSSharePointModel> _localSharePointsWebsite;
        private ObservableCollection<MSSharePointModel> _onlineSharePointWebsite;
        private MSSharePointModel _onlineSelectedSharePointWebsite;
        private string _msSharePointServerRestoreTempPath;

        public RelayCommand MSSharePointServerRestoreCommand { get; set; }
        public RelayCommand MsSharePointServerRestoreFileBrowse { get; set; }
        public RelayCommand ViewLogCommand { get; set; }
        public RelayCommand MSSharePointServerRestore { get; set; }
        public RelayCommand OnHelpMSShareRestoreCommand { get; set; }
        /// <summary>
        /// Stays empty until LoadData succeeds or ResetControls runs; while empty, File.Exists
        /// returns false, so ViewLog opens nothing and the restore finishes without showing the log
        /// button.
        /// </summary>
        string strSharePointLogFilePath = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        public MSSharePointServerRestoreViewModel()
        {
            IsMsSharePointServerRestoreProgressVisible = false;
            IsRestoreButtonEnabled = true;
            // Must be set before LoadData runs at the end of the constructor; it is used for
            // listing web applications and for parsing backups, while the restore itself creates
            // its own Sharepoint.
            SharepointInstance = new Sharepoint();
            MsSharePointServerRestoreFileBrowse = new RelayCommand(o =>
            {
                MsSharePointServerBackupFileBrowseCommandExecute(o);
            }, o => true);
            MSSharePointServerRestore = new RelayCommand(o =>
            {
                MSSharePointServerRestoreNowCommandExecute(o);
            }, o => true);
            OnHelpMSShareRestoreCommand = new RelayCommand(o =>
            {
                OnHelpMSShareRestoreCommandExecute(o);
            });
            ViewLogCommand = new RelayCommand((o) =>
            {
                ViewLogNowCommandExecute(o);
            }, (o) =>
            {
                return true;
            });
            LocalSharePointsWebsite = new ObservableCollection<MSSharePointModel>();
            OnlineSharePointWebsite = new ObservableCollection<MSSharePointModel>();
            // The constructor is the only place that subscribes to this event, and ResetControls
            // removes the handler, so after a reset a server stop no longer re-enables the restore
            // button.
            TCPClientWrapper.Instance.ServerStopped += Instance_ServerStopped;
            LoadData();
        }

        public void OnHelpMSShareRestoreCommandExecute(object o)
        {
            try
            {
                if (!string.IsNullOrEmpty(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpShpRst")) &&
                        !string.IsNullOrEmpty(Util.HelpURL))
                {
                    // The help topic is read from the resource key AdvHelpShpRst and added to the
                    // end of Util.HelpURL; nothing opens if either is empty, and any exception is
                    // swallowed without logging.
                    Util.OpenHelpUrl(Util.HelpURL + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpShpRst"));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts the controls back in their idle state and clears the shared restore status when the
        /// TCP server stops, even if a restore task is still running.
        /// </summary>
        private void Instance_ServerStopped(object sender, EventArgs e)
        {
            IsRestoreButtonEnabled = true;
            IsMsSharePointServerRestoreProgressVisible = false;
            //call status update
            ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
        }

        public bool IsViewLogButtonVisible
        {
            get { return _isViewLogButtonVisible; }
            set { SetProperty(ref _isViewLogButtonVisible, value); }
        }

        public Sharepoint SharepointInstance { get; set; }

        public bool IsMsSharePointServerRestoreProgressVisible
        {
            get { return _isMsSharePointServerRestoreProgressVisible; }
            set { SetProperty(ref _isMsSharePointServerRestoreProgressVisible, value); }
        }

        public MSSharePointModel LocalSelectedSharePointWebsite
        {
            get { return _localSelectedSharePointWebsite; }
            set
            {
                if (_localSelectedSharePointWebsite != value)
                {
                    _localSelectedSharePointWebsite = value;
                    // Change notification is raised under the name
                    // MSSharePointRestoreSelectedItem1, not under this property's own name.
                    RaisePropertyChanged("MSSharePointRestoreSelectedItem1");
                }
            }
        }

        public bool IsRestoreButtonEnabled
        {
            get { return _isRestoreButtonEnabled; }
            set { SetProperty(ref _isRestoreButtonEnabled, value); }
        }

        public ObservableCollection<MSSharePointModel> LocalSharePointsWebsite
        {
            get { return _localSharePointsWebsite; }
            set
            {
                if (_localSharePointsWebsite != value)
                {
                    _localSharePointsWebsite = value;
                    RaisePropertyChanged("LocalSharePointsWebsite");
                }
            }
        }

        public ObservableCollection<MSSharePointModel> OnlineSharePointWebsite
        {
            get { return _onlineSharePointWebsite; }
            set
            {
                if (_onlineSharePointWebsite != value)
                {
                    _onlineSharePointWebsite = value;
                    RaisePropertyChanged("OnlineSharePointWebsite");
                }
            }
        }

        public MSSharePointModel OnlineSelectedSharePointWebsite
        {
            get { return _onlineSelectedSharePointWebsite; }
            set
            {
                if (_onlineSelectedSharePointWebsite != value)
                {
                    _onlineSelectedSharePointWebsite = value;
                    // Change notification is raised under the name
                    // MSSharePointRestoreSelectedItem2.
                    RaisePropertyChanged("MSSharePointRestoreSelectedItem2");
                }
            }
        }

        public string MsSharePointServerRestoreTempPath
        {
            get { return _msSharePointServerRestoreTempPath; }
            set
            {
                // Unlike the other setters, this one raises change notification on every
                // assignment, even when the value is unchanged.
                _msSharePointServerRestoreTempPath = value;
                RaisePropertyChanged("MsSharePointServerRestoreTempPath");
            }
        }
        /// <summary>
        /// Loads the SharePoint web applications of this server into the online list.
        /// </summary>
        private void LoadData()
        {
            try
            {
                List<SPNode> spWebsites = new List<SPNode>();
                spWebsites = SharepointInstance.GetWebApplications();
                // When no web applications come back, an error popup is shown and the method
                // returns before the log path is set, so the log path stays empty.
                if (spWebsites != null && spWebsites.Count > 0)
                    OnlineSharePointWebsite = MSSharePointModel.MSSharePointDataLoad(spWebsites);
                else
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_SHAREPOINT_BACKUP_LOAD_FAIL"),
                                                PopupType.Error, WindowType.Single);
                    return;
                }
                // Example: if ExePath is C:\App, the log path becomes
                // C:\App\<IBCOMMON>\IBShareptrestore.txt.
                strSharePointLogFilePath = $"{CurrentUserData.ExePath}\\{IBCOMMON}\\{SHAREPTRESTORE}";
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.MSSharePointServerRestoreViewModel" + ex.ToString());
            }
        }
        private void ViewLogNowCommandExecute(object o)
        {
            try
            {
                if (File.Exists(strSharePointLogFilePath))
                {
                    // The file path is handed straight to Process.Start; any failure is caught and
                    // written to the UI trace.
                    Process.Start(strSharePointLogFilePath);
                }   
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.ViewLogNowCommandExecute()" + ex.ToString());
            }
        }
        /// <summary>
        /// When clicked on Browse button on SharePoint Restore
        /// It asks for the SharePoint backup set folder and loads its backed-up websites
        /// </summary>
        /// <param name="o"></param>
        private void MsSharePointServerBackupFileBrowseCommandExecute(object o)
        {
            string path = string.Empty;
            string strLatestFolder = string.Empty;
            string strBrowseFolder = string.Empty;
            try
            {
                do
                {
                    TreeViewWindow pd = new TreeViewWindow(Resources.SHAREPOINT_RESTORE_LOCATION_TITLE, "", false, false, false, null, FolderSelectionType.Folder, true, null, FileSelectionType.None, true, "");
                    pd.Owner = Window.GetWindow(o as UserControl);
                    // The owner is found from the command parameter, which must be the hosting
                    // UserControl; if it is null, the call throws and the error is only logged.
                    pd.Owner.IsEnabled = false;
                    if (pd.ShowDialog() == true)
                    {
                        strBrowseFolder = pd.CustomTree.treeView.SelectedItem is DirectoryNodeViewModel ? ((DirectoryNodeViewModel)pd.CustomTree.treeView.SelectedItem).FullPath : "";
                        strLatestFolder = path = strBrowseFolder;
                    }
                    else
                    {
                        // Cancelling the dialog leaves the current path and local list unchanged.
                        return;
                    }
                    // Example: C:\Bk\SetName\ is trimmed to C:\Bk\SetName, the substring from the
                    // last backslash is \SetName, and the final trim leaves SetName. A path with
                    // no backslash, such as an empty selection or a trimmed drive root like C:,
                    // makes LastIndexOf return -1, and Substring then throws into the catch below.
                    strBrowseFolder = path.Trim('\\');
                    strBrowseFolder = strBrowseFolder.Substring(strBrowseFolder.LastIndexOf('\\'), strBrowseFolder.Length - strBrowseFolder.LastIndexOf('\\'));
                    strBrowseFolder = strBrowseFolder.Trim('\\');
                    // A wrong folder shows a warning and the loop opens the dialog again, so only
                    // a matching folder or a cancel ends it.
                    if (strBrowseFolder != IBIDSHAREPOINTBKSET)
                    {
                        BriveDorMessageBoxForm.Show(String.Format("Select SharePoint server backup folder {0}", IBIDSHAREPOINTBKSET),
                        PopupType.Warning, WindowType.Single);
                    }

                } while (strBrowseFolder != IBIDSHAREPOINTBKSET);
                if (strBrowseFolder == IBIDSHAREPOINTBKSET)
                {
                    // The loop ends normally only on a match, so this block runs then and stores
                    // the chosen folder as the restore source.
                    MsSharePointServerRestoreTempPath = strLatestFolder;
                    List<SPNode> speWebsites = SharepointInstance.ParseBackupData(strLatestFolder + "\\" + SPBKPINI);
                    // The list is cleared first, so the duplicate check below only drops entries
                    // repeated within the parsed backup itself; a null or empty parse result
                    // leaves the list empty.
                    LocalSharePointsWebsite.Clear();
                    ObservableCollection<MSSharePointModel> _localSharePointsWebsite = new ObservableCollection<MSSharePointModel>();
                    if (speWebsites != null && speWebsites.Count > 0)
                        _localSharePointsWebsite = MSSharePointModel.MSSharePointDataLoad(speWebsites);
                    foreach (var data in _localSharePointsWebsite)
                    {
                        if (!LocalSharePointsWebsite.Any(item => item.Name == data.Name && item.Tag == data.Tag && item.ImageIndex == data.ImageIndex))
                        {
                            LocalSharePointsWebsite.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.BrowseIBORACLEBackup() : " + ex.ToString());
            }
        }
        /// <summary>
        /// Executes when clicked on Restore Now button of SharePoint Restore
        /// It checks that the backup and online websites are selected and the backup path is given by user. 
        /// </summary>
        /// <param name="o"></param>
        private void MSSharePointServerRestoreNowCommandExecute(object o)
        {
            try
            {
                // Subscribers are notified each time the command runs, before any validation, so
                // they are told even when the checks below reject the restore.
                SharePointRestoreSourceTreeContent?.Invoke(this, new EventArgs());
                Sharepoint objSharePoint = new Sharepoint();
                if (string.IsNullOrEmpty(MsSharePointServerRestoreTempPath))
                {
                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SHP_SEL_BKP_DIR4RST"), IBIDSHAREPOINTBKSET),
                        PopupType.Error, WindowType.Single);
                    return;
                }

                if (LocalSelectedSharePointWebsite == null || OnlineSelectedSharePointWebsite == null)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SHP_SEL_WEBSITE"),
                                                PopupType.Error, WindowType.Single);
                    return;
                }
                // Both selected names must contain the text http; the check is case-sensitive.
                if (!LocalSelectedSharePointWebsite.Name.Contains("http") || !OnlineSelectedSharePointWebsite.Name.Contains("http"))
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SHP_SEL_WEBSITE"),
                            PopupType.Error, WindowType.Single);
                    return;
                }
                // From here the button stays disabled until the task continuation or a
                // server-stopped event turns it back on.
                IsRestoreButtonEnabled = false;
                IsMsSharePointServerRestoreProgressVisible = true;
                // Util.Delete is called on the log path before the restore starts, and the
                // continuation later shows the log button only if a file exists at that path.
                Util.Delete(false, strSharePointLogFilePath);
                string strRestSourceParent = string.Empty;
                string strXMLData = string.Empty;
                SPNode restoreSourceNode = null;
                string strRestDestination = string.Empty;
                if (LocalSelectedSharePointWebsite != null)
                {
                    // If the Tag is not an SPNode, restoreSourceNode stays null and the source
                    // parent and XML path stay empty, and RestoreSPData receives those empty
                    // values.
                    if (LocalSelectedSharePointWebsite.Tag != null && LocalSelectedSharePointWebsite.Tag is SPNode)
                    {
                        // The restore source node and its parent are taken from the backed-up
                        // selection. For a List node, the parent and an XML
                        // path are rebuilt by walking up the model.
                        restoreSourceNode = LocalSelectedSharePointWebsite.Tag as SPNode;
                        // For node types other than List, the node's own Text is used as the
                        // source parent.
                        strRestSourceParent = restoreSourceNode?.Text;
                        if (restoreSourceNode.Type == SPNodeType.List)
                        {
                            strRestSourceParent = MSSharePointModel.GetRecursiveParent(LocalSelectedSharePointWebsite);
                            strXMLData = MSSharePointModel.GetRecursivePath(LocalSelectedSharePointWebsite);
                        }
                    }
                }

                if (LocalSelectedSharePointWebsite != null)
                {
                    // The destination passed to RestoreSPData is the selected online item's name,
                    // which the check above requires to contain http.
                    strRestDestination = OnlineSelectedSharePointWebsite.Name;
                }
                // The status update and the restore run on a thread pool thread, so the UI stays
                // responsive while RestoreSPData works.
                Task.Run(() =>
                {
                    ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"),"MS SharePoint Server")));

                    objSharePoint.RestoreSPData(MsSharePointServerRestoreTempPath, strRestDestination, strRestSourceParent, restoreSourceNode, strXMLData);
                }).ContinueWith(task =>
                {
                    // When the restore throws, the error is logged and the controls are still
                    // reset below.
                    if (task.Exception != null)
                    {
                        ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.MSSharePointServerRestoreNowCommandExecute()" + task.Exception.ToString());
                    }
                    // The continuation runs whether or not the task faulted, and
                    // FromCurrentSynchronizationContext schedules it on the context captured when
                    // the command ran, so these property changes and the popup happen on the UI
                    // thread.
                    ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                    IsMsSharePointServerRestoreProgressVisible = false;
                    IsRestoreButtonEnabled = true;
                    // The log's existence is the only signal checked here; when it exists, the
                    // View Log button appears and an error-type popup points the user to it.
                    if (File.Exists(strSharePointLogFilePath))
                    {
                        IsViewLogButtonVisible = true;
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SHP_VIEW_LOG"),
                                                    PopupType.Error, WindowType.Single);
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.MSSharePointServerRestoreNowCommandExecute()" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the view to its starting state for a new restore but keeps the online list
        /// loaded by LoadData; the log path is rebuilt because LoadData may have returned before
        /// setting it.
        /// </summary>
        public void ResetControls()
        {
            try
            {
                MsSharePointServerRestoreTempPath = string.Empty;
                LocalSharePointsWebsite.Clear();
                LocalSelectedSharePointWebsite = null;
                OnlineSelectedSharePointWebsite = null;
                IsMsSharePointServerRestoreProgressVisible = false;
                IsViewLogButtonVisible = false;
                IsRestoreButtonEnabled = true;
                strSharePointLogFilePath = $"{CurrentUserData.ExePath}\\{IBCOMMON}\\{SHAREPTRESTORE}";

                // Removing the handler means that later server stops no longer reset this
                // instance's controls.
                TCPClientWrapper.Instance.ServerStopped -= Instance_ServerStopped;
                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in MSSharePointServerRestoreViewModel.MSSharePointServerRestoreNowCommandExecute()" + ex.ToString());
            }
        }
    }
}
