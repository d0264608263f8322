using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using Client.Utility;
using IDComponent;
using System.IO;
using IDComponent.Utility;
using System.Threading;
using Microsoft.Win32;
using Client.ClientEVSOperations;
using System.Windows.Controls;
using Client.CleanupOperations;
using Resources = IDComponent.AppResource.ResourceDictionary.Resources;
using IDComponent.Types;
using Client.Storage;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Folder_Selection;
using IDUserControlLib.Views.Windows.NetworkPathBox;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using BRIVEDOR_PATCH;
using TestQuotaSize;
using TestingEVS;
using StrFolder;

namespace BriveDor.ViewModels.Backup
{
    public partial class BackupGridViewModel : BriveDor.ViewModels.BaseViewModels.BaseViewModel
    {
        /// <summary>
        /// Starts the backup operation for the current backup type.
        /// </summary>
        private async void LaunchBackup(string destinationPath, bool isScheduled)
        {
            try
            {
                // CreateTimeStampFile fills logSession through ref. The same session file is
                // attached to whichever parameter set is built below.
                string logSession = "";
                Util.CreateTimeStampFile(ref logSession);
                ExecuteThread objExecute = new ExecuteThread();
                GlobalOperation objOperation = new GlobalOperation();
                GlobalType.SearchMethods objSearch = new GlobalType.SearchMethods();
                GlobalType.RenameDetail objRename = new GlobalType.RenameDetail();
                // Uppercasing with the invariant culture makes the match independent of the user's
                // locale. A BackupType in neither pair leaves objOperation as a default
                // GlobalOperation with no session file.
                if (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "ONLINE" || (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "MAPPED"))
                {
                    objOperation = GetOnlineBackupParameters();
                    objOperation.sSessionFile = logSession;
                    if ((BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "MAPPED") && UtilDedup.Instance.IsDedupServer)
                    {
                        // Only mapped backups to a dedup server set IsNoStat; online backups never
                        // do.
                        objOperation.IsNoStat = true;
                    }
                }
                if ((BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "LOCAL") || (BackupType.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "EXPRESS"))
                {
                    objOperation = GetLocalBackupParameters();
                    objOperation.sSessionFile = logSession;
                }

                // Registered before the await, so the executor can be found under
                // OperationType.Backup while the backup is still running.
                CurrentUserData.SetDictionary(OperationType.Backup, objExecute);

                await objExecute.ThreadInterfaceAsync(objOperation, objSearch, objRename);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNow" + ex.Message);
            }
        }

        /// <summary>
        /// Backup Now button command
        /// </summary>
        private async void BackupNowCommandExecute(object sender)
        {
            try
            {
                var viewModelService = ViewModelService.Instance;
                string userName = "";
                ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userName);

                // An empty, unlocked backup set opens the selection panel first, so the user can
                // pick items before the run.
                if (Items.Count <= 0 && IsBackupContentLocked == false)
                {
                    ModifyBackupSetExecute(sender);
                }

                // Nothing starts while the selection is still empty, including when the panel was
                // closed without a choice.
                if (SelectedTreeViewItems.Count == 0)
                {
                    return;
                }
                else
                {
                    if (Util.IsServiceStopped() == true)
                    {
                        // Subscribers handle the stopped service. No backup is started either way.
                        if ((HandleServiceStopped != null))
                        {
                            HandleServiceStopped(this, new EventArgs());
                        }
                        return;
                    }

                    if (UtilDedup.Instance.IsDedupServer)
                    {
                        string deviceID, serverRoot;
                        deviceID = serverRoot = string.Empty;
                        // Reads DeviceId and ServerRoot from the server profile up to five times.
                        // Thread.Sleep blocks the calling thread, so this waits up to about five
                        // seconds when the values never appear.
                        for (int dedupCount = 0; dedupCount < 5; dedupCount++)
                        {
                            ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + userName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", ref deviceID);
                            ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + userName + @"\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", ref serverRoot);
                            if (!string.IsNullOrEmpty(deviceID) && !string.IsNullOrEmpty(serverRoot))
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                    }

                    ObjUtil.Write_UITrace("Started in BackupNowCommandExecute : " + backupSetName);

                    string sInProgressMsg = string.Empty;

                    IDComponent.Utility.Util.BackupControlType enumBackupType = this.BackupControlType;

                    sInProgressMsg = LocalizationUtility.GetLocalizedMessage("MSG_BKPUNDERWAY");

                    // A running disk image process blocks a new run only when bDiskImageRunning
                    // also reports Success.
                    if (Util.IsExeRunning(IBID_DISKIMAGEBACKUPEXE, false) && bDiskImageRunning == IDComponent.Types.Status.Success)
                    {
                        BriveDorMessageBoxForm.Show(sInProgressMsg, PopupType.Warning, WindowType.Small);
                        return;
                    }

                    if (Util.IsBackupRunning(userName))
                    {
                        string strBackType = string.Empty;

                        ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + BriveDor.ViewModels.Utility.CurrentUserData.Username + @"\", IBWINSERVERINI, ELMERAIDRIVE, "backuptype", ref strBackType);
                        // A continuous-protection backup does not block a manual one. "3" is
                        // written to the schedule termination file with abort reason "36", and
                        // execution continues instead of returning.
                        if (strBackType == "CDP_UNDERWAY")
                        {
                            ObjUtil.WriteintoUTF8file(GlobalOp.sAppPath, SCH_TERM_FILE, "3", true);
                            ObjUtil.WriteAbortReason("schbackup", "36");
                        }
                        else
                        {
                            BriveDorMessageBoxForm.Show(sInProgressMsg, PopupType.Warning, WindowType.Small);
                            return;
                        }
                    }

                    if (enumBackupType == Util.BackupControlType.ExpressHDDBackup || enumBackupType == Util.BackupControlType.ExpressNASBackup)
                    {
                        DriveDetails localdrivese;
                        if (enumBackupType == Util.BackupControlType.ExpressHDDBackup)
                        {
                            // Express HDD backups use SelectedLocalDrive; Express NAS backups use
                            // SelectedExpressDrive.
                            localdrivese = BackupViewModelService.Instance.SelectedLocalDrive;
                        }
                        else
                        {
                            localdrivese = BackupViewModelService.Instance.SelectedExpressDrive;
                        }
                        bool isNetworkDrive = false;
                        string tempPath = string.Empty;
                        string uncPath = string.Empty;

                        //mapping network drive
                        if (IDComponent.Utility.Util.IsDriveLocation(localdrivese.Path) && localdrivese.DriveConnectionType == DriveConnectionType.Network)
                        {
                            isNetworkDrive = true;
                            tempPath = localdrivese.Path;
                            uncPath = ObjUtil.GetUNCPath(tempPath);
                            if (string.IsNullOrEmpty(uncPath) || !IDUserControlLib.ViewModels.Utility.CheckMapDrive.IsNetworkDriveConnected(tempPath[0] + ":"))
                            {
                                BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_DRIVE_NOT_CONNECTED"), localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                                return;
                            }
                        }

                        if (localdrivese.DriveConnectionType == DriveConnectionType.Network)
                        {
                            if (!IDComponent.Utility.NetworkManager.NetworkManager.IsAvailable)
                            {
                                BriveDorMessageBoxForm.Show(Util.GetMsg("Connection cannot be established to unc path.", localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                                return;
                            }
                            else if (string.IsNullOrEmpty(uncPath))
                            {
                                // A path that is already UNC has no mapping to resolve, so it
                                // serves as its own UNC path.
                                uncPath = localdrivese.Path;
                            }

                            if (isNetworkDrive == true)
                            {
                                // Rewrites a mapped drive path to the bare letter form, so "Z:\"
                                // becomes "Z:". The object is the drive held by
                                // BackupViewModelService, so the change stays on it after this
                                // method returns. It is also the value copied into
                                // backupDestinationPath.
                                localdrivese.Path = localdrivese.Path.TrimEnd('\\', ':') + ":";
                            }

                            //To check path credentials
                            MapDriveUNCInfo mapDriveUNCInfo = ObjUtil.ReadMapInformation(tempPath, uncPath, isNetworkDrive, true);
                            if (mapDriveUNCInfo == null)
                            {
                                // Retries the credential lookup with only the server name, for
                                // credentials stored per server rather than per share. For
                                // example, "\\srv\share\dir" is trimmed and split to give "srv".
                                mapDriveUNCInfo = ObjUtil.ReadMapInformation(tempPath, uncPath.Trim('\\').Split('\\')[0], isNetworkDrive, true);
                            }

                            //for first time mapping network drive or proper credentials
                            if (mapDriveUNCInfo == null || (string.IsNullOrEmpty(mapDriveUNCInfo.UserName) || ((string.IsNullOrEmpty(mapDriveUNCInfo.Password)))))
                            {
                                if (isNetworkDrive == false)
                                {
                                    VerifyNetworkPathWindow verifyNetworkPathBox = new VerifyNetworkPathWindow(false, localdrivese.Path) { Topmost = true };
                                    verifyNetworkPathBox.ShowDialog();

                                    if (verifyNetworkPathBox.status == false)
                                    {
                                        ObjUtil.Write_UITrace(" Could not connect to the server: " + localdrivese.Path);
                                        return;
                                    }
                                }
                                else
                                {
                                    //Mapping network drive 
                                    MapDriveAuthWindow getNetworkCredientials = new MapDriveAuthWindow(tempPath, uncPath, false);
                                    // The dialog is owned by the window whose ToString is
                                    // "BriveDor.Shell". That window is disabled while credentials
                                    // are entered; with no such window, the dialog has no owner.
                                    foreach (Window window in System.Windows.Application.Current.Windows)
                                    {
                                        if (window.ToString().Equals("BriveDor.Shell"))
                                        {
                                            getNetworkCredientials.Owner = window;
                                            getNetworkCredientials.Owner.IsEnabled = false;
                                        }
                                    }
                                    getNetworkCredientials.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    getNetworkCredientials.ShowDialog();
                                    if (((IDUserControlLib.ViewModels.Folder_Selection.MapDriveAuthWindowViewModel)getNetworkCredientials.DataContext).Result == false)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // Network destinations must pass the folder check with the 4000 limit
                        // passed through; otherwise the backup stops here.
                        if (localdrivese.DriveConnectionType == DriveConnectionType.Network && !await ObjUtil.CheckDirectoryFoundAsync(localdrivese.Path, 4000))
                        {
                            BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_DRIVE_NOT_CONNECTED"), localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                            return;
                        }
                        else
                        {
                            // DriveInfo is built only for non-network drives. When IsReady is
                            // false, the drive is reported as not connected, with a separate
                            // message for Wifi drives.
                            if (localdrivese.DriveConnectionType != DriveConnectionType.Network)
                            {
                                DriveInfo bkupDriveInfo = new DriveInfo(localdrivese.Path);
                                if (!bkupDriveInfo.IsReady)
                                {
                                    if (localdrivese.DriveConnectionType == DriveConnectionType.Wifi)
                                    {
                                        BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_WIFI_NOT_CONNECTED"), localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                                    }
                                    else
                                    {
                                        BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_DRIVE_NOT_CONNECTED"), localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                                    }
                                    return;
                                }
                            }
                        }

                        ObjUtil.Write_UITrace("Before ChkforWriteAccess_Folder Backup Destination path: " + localdrivese.Path + "\\" + UserDetails.strPortablePath + "\\");

                        var backupPath = localdrivese.Path;
                        // UNC destinations are also checked with a net use connection, using the
                        // credentials stored for that path.
                        if (backupPath.StartsWith(@"\"))
                        {
                            string sUserName, sPassword;
                            sUserName = sPassword = string.Empty;
                            List<string> netConnList = new List<string>();
                            string netCommandOut = string.Empty;
                            ObjUtil.GetUNCPath(localdrivese.Path, ref sUserName, ref sPassword, false);
                            ObjUtil.Write_Trace("AddNetworkDrives.Unc path " + backupPath + " - " + sUserName);
                            if (!ObjUtil.CheckNetUseCommand(backupPath.TrimEnd('\\'), sUserName, sPassword, ref netConnList, ref netCommandOut, "", false))
                            {
                                BriveDorMessageBoxForm.Show(backupPath + " is not connected .Please check the network connection and try again.", PopupType.Warning, WindowType.Small);
                                return;
                            }
                        }

                        // Write access is tested on the strPortablePath folder under the drive,
                        // not on the drive root.
                        if (!await ObjUtil.ChkforWriteAccess_Folder(localdrivese.Path + "\\" + UserDetails.strPortablePath + "\\", true))
                        {
                            BriveDorMessageBoxForm.Show(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_PERMISSONDENIED"), localdrivese.DisplayName), PopupType.Warning, WindowType.Small);
                            return;
                        }

                        if (localdrivese.DriveConnectionType == DriveConnectionType.Wifi)
                        {
                            string strwifiSch = "0";
                            ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\", IBWINIDRIVEINI, ELMERAIDRIVE, "WifelmeRaSch", ref strwifiSch);
                            // With Wi-Fi scheduled backup enabled and a background or service
                            // process running, the user chooses. Yes writes "3" to the termination
                            // file and continues; No cancels this run.
                            if (strwifiSch == "1")
                            {

                                if (Util.IsExeRunning(Resources.GetResource("BackgroundExe"), false) || Util.IsExeRunning(Resources.GetResource("ServiceExe"), false))
                                {
                                    if (BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_SCH_IN_PROG"), PopupType.YESNO, WindowType.Small))
                                    {
                                        ObjUtil.WriteintoUTF8file(GlobalOp.sAppPath, SCH_TERM_FILE, "3", true);
                                    }
                                    else
                                    {
                                        return;
                                    }

                                }
                            }
                        }
                        UpdateBackupFiles(false);
                        backupDestinationPath = localdrivese.Path;
                        // Clears only the local reference. The drive object in
                        // BackupViewModelService keeps the path set above.
                        localdrivese = null;
                    }

                    if (enumBackupType == Util.BackupControlType.LocalBackup)
                    {
                        // Only LocalBackup calls UpdateBackupDestination; the express types set
                        // backupDestinationPath above.
                        UpdateBackupDestination();
                    }

                    // Not awaited. LaunchBackup is async void and logs its own exceptions, so its
                    // failures never reach the catch below.
                    LaunchBackup(backupDestinationPath, false);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNowCommandExecute" + ex.Message);
            }
        }


        /// <summary>
        /// Modify backupset panel.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="treeViewWindow"></param>
        private async void ModifyBackupSetExecute(object obj, IDUserControlLib.TreeViewWindow treeViewWindow)
        {
            try
            {
                LocalizationUtility.GetLocalizedMessage("LBLSELECTFILESFORBKP");

                UserControl userControl = obj as UserControl;
                treeViewWindow.Owner = Window.GetWindow(userControl);
                // The owner window stays disabled while the tree dialog is shown modally.
                treeViewWindow.Owner.IsEnabled = false;
                List<string> oldSelectedItems = new List<string>();
                if (SelectedTreeViewItems != null)
                {
                    // Snapshot of the selection before the dialog, without duplicates, so
                    // AddNetworkItemstoBackupset can compare the old and new selections.
                    oldSelectedItems = SelectedTreeViewItems.Distinct().ToList();
                }

                if ((bool)treeViewWindow.ShowDialog())
                {
                    List<string> selectedPath = new List<string>();
                    if (treeViewWindow.SelectedItems != null)
                    {
                        selectedPath = treeViewWindow.SelectedItems.Distinct().ToList();
                    }
                    // When AddNetworkItemstoBackupset returns false, the item list is not
                    // refreshed.
                    if (AddNetworkItemstoBackupset(oldSelectedItems, selectedPath, treeViewWindow) == false)
                    {
                        return;
                    }
                    else
                    {
                        // This comparison is case-sensitive. Only exactly "local" passes false;
                        // any other value, including "LOCAL", passes true.
                        InternalUpdateItems(BackupType != "local");
                    }

                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.ModifyBackupSetExecute " + ex.Message);
                string strException = string.Format("Location: {0}.{1}" + ". Error: " + "{2}", this.GetType().Name,
            MethodInfo.GetCurrentMethod().Name, ex.ToString());
                ObjUtil.Write_UITrace(strException);
            }
        }
    }
}
