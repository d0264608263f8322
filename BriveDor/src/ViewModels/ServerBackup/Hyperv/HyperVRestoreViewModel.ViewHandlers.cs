/*
 * Fetches the account's online device list and starts a Hyper-V restore for the restore view
 * model, each by filling a new GlobalOperation and awaiting ExecuteThread.ThreadInterfaceAsync.
 * The device-list path runs a "getdevicelist" command, reads its UTF-8 output file, and turns each
 * self-closing tag line into a ComboBoxItemDeviceID. The restore path copies the current user's
 * credentials, the chosen restore mode, the version and the destination into the operation before
 * launching it. State shared with the rest of the UI goes through ViewModelService.Instance and
 * RestoreViewModelService.Instance, for example IsRestoreInProgress, the selected device and the
 * snapshot date.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using BriveDor.ViewModels.Utility;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using BriveDor.ViewModels.EVSOperations;
using System.Linq;
using Client;
using Client.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using BriveDor.ViewModels.TCP;
using IDComponent.TCP;
using TreeControls.Tree;
using BriveDor.ViewModels.ServerBackup;
using System.Data.SqlClient;
using System.Data;
using Client.ClientEVSOperations;

using System.Xml.Serialization;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using System.ServiceProcess;
namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVRestoreViewModel : BaseViewModel, ITreeModel
    {
        /// <summary>
        /// Callback signatures for tree-load completion, whether any tree item is checked, the
        /// snapshot view, column width per TreeNode, and grid reset.
        /// </summary>
        public delegate void IsRestoreTreeLoadComplete(bool IsRestoreCompleted);
        public delegate void IsRestoreTreeAnyItemIsChecked(bool anyItemChecked);
        public delegate void SnapShotViewHandler();
        public delegate void GridViewColumnWidthHandler(TreeNode t);
        public delegate void GridViewResetHandler();

        private enum RestoreSourceMode
        {
            Cloud,
            Local
        }
        public enum PowerAction
        {
            PowerOffAndRestore,
            IgnoreAndContinue
        }

        /// <summary>
        /// Returns an empty collection at once on non-dedup servers. Returns null when the command
        /// fails or its output file cannot be read. On an exception it returns the collection as it
        /// stood when the exception was thrown.
        /// </summary>
        private async Task<ObservableCollection<ComboBoxItemDeviceID>> GetOnlineDevicelist()
        {
            ObservableCollection<ComboBoxItemDeviceID> objDeviceListNames = new ObservableCollection<ComboBoxItemDeviceID>();
            if (!UtilDedup.Instance.IsDedupServer)
            {
                return objDeviceListNames;
            }
            GlobalOperation GlobalOp = new GlobalOperation();
            ExecuteThread executeThread = new ExecuteThread();
            GlobalType.SearchMethods strucSearch = new GlobalType.SearchMethods();
            GlobalType.RenameDetail strucRename = new GlobalType.RenameDetail();
            try
            {
                GlobalOp.sUsername = CurrentUserData.Username;
                GlobalOp.sPassword = CurrentUserData.Password;
                    GlobalOp.sPvtKey = CurrentUserData.PrivateKey;
                    GlobalOp.sAppPath = CurrentUserData.AppPath;
                    GlobalOp.sEXEPath = CurrentUserData.ExePath;
                    GlobalOp.OpType = "getdevicelist";
                    // One GUID is shared by the args, output and error file names, so the files of
                    // one call belong together and separate calls do not collide. The terminate
                    // file is keyed by the current user instead.
                    string guidGen = Guid.NewGuid().ToString();
                    string strTemp = "";
                    objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "DeviceList_Args_" + guidGen, ".txt", out strTemp);
                    GlobalOp.sArgsFile = strTemp;

                    objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "Outfile_DeviceList_" + guidGen, ".txt", out strTemp);
                    GlobalOp.sOutputLog = strTemp;

                    // strTemp is cleared before each reuse as an out target for the next generated
                    // path.
                    strTemp = "";
                    objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "ErrorFile_Devicelist_" + guidGen, ".txt", out strTemp);
                    GlobalOp.sErrorLog = strTemp;

                    strTemp = "";
                    objUtil.VerifyAndReassignFileName(GlobalOp.sAppPath, "devicelist_term_" + Util.CurrentUser(GlobalOp.sAppPath), ".txt", out strTemp);
                    GlobalOp.sTerminateFile = strTemp;

                    GlobalOp.nTotRetryCount = 4;
                    GlobalOp.pWinProcess = System.Diagnostics.Process.GetCurrentProcess();
                    GlobalOp.sLocalTemp = Util.CurrentUser(AppPath) + "\\IDTEMP";
                    GlobalOp.nPortable = Client.Utility.UserDetails.IDRIVEAPPLICATION;

                    // The per-user terminate file is set to "0" before the command is launched.
                    WriteTerminateFile(GlobalOp.sTerminateFile, "0");

                    GlobalOp.bIsLocalBackup = false;
                    GlobalOp.nTotRetryCount = 4;

                    string searchvalue = string.Empty;
                    // Starts as a success and is set to false only in the failure branch. It is
                    // released once the result has been handled.
                    CallBackResult callBackResult = new CallBackResult(GlobalOp, searchvalue)
                    {
                        IsSuccess = true
                    };

                    // The helper call is awaited, so the UI stays
                    // responsive.
                    TaskResults taskResult = await executeThread.ThreadInterfaceAsync(GlobalOp, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), false);
                    // Both conditions are needed: the helper must report that it ran, and it must
                    // return no error text.
                    if (taskResult.isExecuted & string.IsNullOrEmpty(taskResult.errors))
                    {
                        string strContents = string.Empty;
                        // The output file lives under sAppPath plus sLocalTemp, named by
                        // executeThread.sOutData. If the read fails, strContents stays empty, no
                        // lines are parsed, and the null result passes through the checks below.
                        if (!(objUtil.ReadUTF8file(GlobalOp.sAppPath + GlobalOp.sLocalTemp + "\\", executeThread.sOutData, ref strContents, 0)))
                        {
                            objDeviceListNames = null;
                        }
                    // Splitting on CR and LF separately with RemoveEmptyEntries means CRLF endings
                    // produce no blank entries.
                    string[] lines = strContents.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string line in lines)
                    {
                        // Only lines shaped like a self-closing tag, such as <... />, are treated
                        // as device records; everything else is ignored.
                        if (line.ToString().StartsWith("<") && line.ToString().EndsWith("/>"))
                        {
                            string server_root = Util.GetAttributeValue("server_root=\"", line.ToString());
                            // The raw device_id is wrapped between the fixed "5c0b" prefix and
                            // "4b5z" suffix, the same form compared with CurrentUserData.DeviceId
                            // below. Because of the added text, sDeviceID is never empty, so in
                            // effect the check below requires server_root and nick_name.
                            string sDeviceID = "5c0b" + Util.GetAttributeValue("device_id=\"", line.ToString()) + "4b5z";
                            string device_name = Util.GetAttributeValue("nick_name=\"", line.ToString());
                            string bucketType = Util.GetAttributeValue("bucket_type=\"", line.ToString());
                            if (!string.IsNullOrEmpty(server_root) && !string.IsNullOrEmpty(sDeviceID) && !string.IsNullOrEmpty(device_name))
                            {
                                // Attributes are read again from the line for the item.
                                // IsDesktopBucket is true only when bucket_type is exactly "D".
                                objDeviceListNames.Add(new ComboBoxItemDeviceID()
                                {
                                    ServerRoot = Util.GetAttributeValue("server_root=\"", line),
                                    DeviceID = "5c0b" + Util.GetAttributeValue("device_id=\"", line) + "4b5z",
                                    NickName = Util.GetAttributeValue("nick_name=\"", line),
                                    OperatingSystem = Util.GetAttributeValue("os=\"", line),
                                    BucketCreationTime = Util.GetAttributeValue("bucket_ctime=\"", line),
                                    IpAddress = Util.GetAttributeValue("ip=\"", line),
                                    Location = Util.GetAttributeValue("loc=\"", line),
                                    UID = Util.GetAttributeValue("uid=\"", line),
                                    IsDesktopBucket = bucketType == "D"
                                });
                            }
                        }
                    }
                    if (objDeviceListNames != null && objDeviceListNames.Any())
                    {
                        // Rebuilds the collection sorted by nickname in ascending order.
                        objDeviceListNames = new ObservableCollection<ComboBoxItemDeviceID>(
                        objDeviceListNames.OrderBy(x => x.NickName));
                    // This is a deferred query, so it runs again against objDeviceListNames each
                    // time it is enumerated below.
                    IEnumerable<ComboBoxItemDeviceID> currentDevice =
                        objDeviceListNames.Where(x => x.DeviceID == CurrentUserData.DeviceId);

                    if (currentDevice.Any())
                    {
                        ComboBoxItemDeviceID cdevice = currentDevice.FirstOrDefault();
                        objDeviceListNames.Remove(cdevice);
                        // The matching device is tagged with the thisPC suffix and moved to the
                        // front. For example, a sorted list [A, B, C] with B current becomes [B +
                        // thisPC, A, C]. Since B is reinserted, currentDevice still finds it
                        // afterward.
                        cdevice.NickName = cdevice.NickName + thisPC;
                        objDeviceListNames.Insert(0, cdevice);
                    }
                    if (ObjUtil.CheckforMobileOnlyAcc(CurrentUserData.Username) && !currentDevice.Any())
                    {
                    }
                }
            }
            else
            {
                objUtil.WriteTrace("[DeviceList] DeviceList command failure");
                callBackResult.IsSuccess = false;
                // The error text is compared case-insensitively. An encryption verification
                // failure raises the service-wide private-key authentication flag.
                if(taskResult.errors.ToLowerInvariant() == "encryption verification failed")
                {
                        ViewModelService.Instance.IsPrivateKeyAuthenticationFailed = true;
                }
                objDeviceListNames = null;
            }
                callBackResult = null;
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, so callers see the collection's
                // state at the moment of failure.
                objUtil.WriteTrace(@"Error in RestorePCDetails.GetOnlineDevicelist: " + ex.Message.ToString());
            }

            return objDeviceListNames;
        }

        /// <summary>
        /// Marks a restore as in progress and disables the grid before building the operation. Only
        /// the exception path re-enables the grid and clears the in-progress flag.
        /// </summary>
        private async Task RestoreNow()
        {
            try
            {
                string fileName = "HyperVStreamingRestoresetData";
                string backupsetFile = string.Empty;
                // Fills backupsetFile with a timestamped session file path, which is later
                // assigned to sSessionFile.
                Util.CreateTimeStampFile(ref backupsetFile);
                bool isTreeviewSelected = false;

                ExecuteThread executeThread = new ExecuteThread();
                GlobalOperation GlobalOp = new GlobalOperation();
                GlobalType.SearchMethods restoreSearch = new GlobalType.SearchMethods();
                GlobalType.RenameDetail renameDetail = new GlobalType.RenameDetail();
                GlobalOp.sUsername = CurrentUserData.Username;

                ViewModelService.Instance.IsTreeLoading = false;
                ViewModelService.Instance.IsRestoreInProgress = true;
                IsRestoreGridEnabled = false;
                // A device ID is taken only for online and snapshot tree views that have a
                // selected device. Non-dedup servers then clear it again.
                if (this.RestoreType.Equals(AuthListType.OnlineTreeview) ||
                    this.RestoreType.Equals(AuthListType.SnaphotTreeview))
                {
                    if (ViewModelService.Instance.SelectedDeviceInRestore != null)
                    {
                        GlobalOp.deviceID = ViewModelService.Instance.SelectedDeviceInRestore.DeviceID;
                    }
                }
                if (!UtilDedup.Instance.IsDedupServer)
                    GlobalOp.deviceID = null;
                // The version string is passed only on non-dedup servers; otherwise it is "0". For
                // example, NonDedupVersionNum "3" gives "3" on a non-dedup server but "0" on a
                // dedup server, while SystemVersionRestoreNumber is 3 in both cases.
                if (!string.IsNullOrEmpty(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum) && !UtilDedup.Instance.IsDedupServer)
                    GlobalOp.sRestoreVersion = RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum;
                else
                    GlobalOp.sRestoreVersion = "0";

                int systemVersionNumber = 0;
                // A non-numeric version makes Convert.ToInt32 throw, and the catch then restores
                // the UI flags.
                if (!string.IsNullOrEmpty(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum))
                    systemVersionNumber = Convert.ToInt32(RestoreViewModelService.Instance.RestoreVM.NonDedupVersionNum);
                GlobalOp.SystemVersionRestoreNumber = systemVersionNumber;
                GlobalOp.sPassword = CurrentUserData.Password;
                GlobalOp.sPvtKey = CurrentUserData.PrivateKey;
                GlobalOp.sSourcePath = "/";
                // A destination path is set only for a virtual disk restore; other restores pass
                // an empty string.
                GlobalOp.sDestPath = this.IsVirtualDiskRestoreSelected ? this.RestoreDiskPath : string.Empty;
                GlobalOp.nTotRetryCount = 100;
                GlobalOp.OpName = "restore";
                GlobalOp.OpType = "Restore";
                GlobalOp.sVSSTempPath = CurrentUserData.AppPath;
                GlobalOp.sLocalTemp = CurrentUserData.ProfileName + "\\RestoreTemp";
                // Version restores use the "ListViewRestoreSet" restore-set data file; all others
                // use the Hyper-V streaming file name.
                GlobalOp.sBkpsetFile = ViewModelUtility.GetRestoreSetDataFileName(ViewModelService.Instance.IsVersionRestore ? "ListViewRestoreSet" : fileName);
                GlobalOp.sPortablePath = "";
                GlobalOp.sSessionFile = backupsetFile;
                GlobalOp.sPortNum = "443";
                GlobalOp.bIsLocalBackup = false;
                GlobalOp.IsMappedDriveBackup = false;
                GlobalOp.IsImpersonationRequired = false;

                // The trash and snapshot flags are set independently. isTreeviewSelected ends up
                // true only for the snapshot tree view.
                if (this.RestoreType.Equals(AuthListType.TrashTreeview))
                {
                    isTreeviewSelected = false;
                    GlobalOp.isTrashRestore = true;
                }
                else
                {
                    GlobalOp.isTrashRestore = false;
                }

                if (this.RestoreType.Equals(AuthListType.SnaphotTreeview))
                {
                    GlobalOp.IsSnapShotRestore = true;
                    isTreeviewSelected = true;
                }
                else
                {
                    GlobalOp.IsSnapShotRestore = false;
                }

                if (this.IsHyperManagerRestoreSelected)
                {
                    GlobalOp.IsVmRestore = true;
                }
                else
                {
                    GlobalOp.IsVmRestore = false;
                }
                GlobalOp.IsMultiEngineBackup = true;
                GlobalOp.sTerminateFile = "restore_term_" + GlobalOp.sUsername + ".txt";
                GlobalOp.bNoMirrorPath = true;
                EVSDBStatus evsDBStatus = new EVSDBStatus();
                // Before launching, this updates the fast-restore status, sends a stop command
                // over TCP for this user, and registers executeThread under OperationType.Restore.
                evsDBStatus.UpdateFastRestoreStatus();
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(GlobalOp.sUsername, false, "0"));
                CurrentUserData.SetDictionary(OperationType.Restore, executeThread);
                if (GlobalOp.IsSnapShotRestore)
                {
                    // Snapshot restores pass a date range from the header's start date to the
                    // snapshot date selected in the restore service.
                    await executeThread.ThreadInterfaceAsync(GlobalOp, restoreSearch, renameDetail, isTreeviewSelected, new GlobalType.SnapshotDetail() { startDate = RestoreSnapShotHeaderVM.startDate.Value, endDate = RestoreViewModelService.Instance.SnapshotSelectedDate.Value });
                }
                else
                {
                    await executeThread.ThreadInterfaceAsync(GlobalOp, restoreSearch, renameDetail, isTreeviewSelected, null);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RestoreNow: " + ex.Message.ToString());
                IsRestoreGridEnabled = true;
                ViewModelService.Instance.IsRestoreInProgress = false;
            }
        }
    }
}
