/*
 * Works out, after sign-in, which device bucket on the account this computer belongs to.
 * GetDeviceList fetches the account's device list and branches on it. With no list or no desktop
 * bucket it hands off to LinkComputer, or, during some auto-logins, logs off instead. Otherwise it
 * checks whether the locally stored device ID is among the listed ones and, if not, starts
 * adoption: RequestForNewBucket on thin clients, or the adopt window through the static
 * LaunchAdoptPCWindow event. Its finally block then aligns the local computer nickname with the
 * server's for the matching device and signals completion.
 * ViewModelService.IsBucketCreationCompleted is false from the start of GetDeviceList until that
 * finally block ends.
 */
using IDComponent.BackupRestore;
using IDComponent.Utility;
using System;
using System.Windows;
using System.Windows.Forms;
using Client.Utility;
using IDComponent.TCP;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Utility;
using System.Linq;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IDComponent.Deduplication.Indexing;
using IDComponent.MFTEnumeration;

namespace BriveDor.ViewModels.LoginProcess
{
    public class DeviceRegistration
    {
        string AppPath = string.Empty;
        string ExePath = string.Empty;
        private string ProfileName = string.Empty;
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        /// <summary>
        /// Holds the literal folder name "IBCOMMON", used to build per-user profile paths under
        /// GlobalOp.sAppPath.
        /// </summary>
        string IBCOMMON = string.Empty;
        /// <summary>
        /// Backup set name sent with the RM command in LinkComputer before adoption.
        /// </summary>
        string DEFAULT_BKPSET = "Default BackupSet";

        Client.Utility.GlobalOperation GlobalOp;
        IDComponent.Utility.Util objUtil;
        /// <summary>
        /// Static, so a subscriber receives requests from every instance; with several subscribers,
        /// C# multicast rules make RaiseAdoptPCEvent return the last one's result.
        /// </summary>
        public delegate bool LaunchAdoptPCHandler(List<ComboBoxItemDeviceID> deviceIDs);
        public static event LaunchAdoptPCHandler LaunchAdoptPCWindow;

        public static event ShowPvtEncViewHandler ShowPvtKeyView;
        /// <summary>
        /// Raised both by RequestForNewBucket, through RaiseOnBuckeCreation, and at the end of
        /// GetDeviceList, so one pass that creates a bucket raises it twice.
        /// </summary>
        public static event ShowPvtEncViewHandler BucketCreationCompleted;

        /// <summary>
        /// Copies the user's paths, profile name and INI file and section names from shared static
        /// data once, so later changes to CurrentUserData are not seen by this instance.
        /// </summary>
        public DeviceRegistration()
        {
            AppPath = BriveDor.ViewModels.Utility.CurrentUserData.AppPath;
            ExePath = BriveDor.ViewModels.Utility.CurrentUserData.ExePath;
            ProfileName = BriveDor.ViewModels.Utility.CurrentUserData.ProfileName;
            IBWINSERVERINI = BriveDor.ViewModels.Utility.ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = BriveDor.ViewModels.Utility.ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = BriveDor.ViewModels.Utility.ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            GlobalOp = new GlobalOperation();
            // objUtil is built from the profile name returned by Util.GetCurrentProfilename with
            // special characters stripped, not from the ProfileName field set above.
            objUtil = new Util(AppPath, ExePath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }


        /// <summary>
        /// Catches subscriber exceptions because this runs in RequestForNewBucket's finally block,
        /// where a new exception would replace that method's return value or rethrown error.
        /// </summary>
        private void RaiseOnBuckeCreation()
        {
            try
            {
                BucketCreationCompleted?.Invoke();
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace(objUtil.FormatExceptionData(ex));
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the end of the whole pass is signalled
        /// only through BucketCreationCompleted and IsBucketCreationCompleted.
        /// </summary>
        public async void GetDeviceList(ReadWriteLoginDetails readWriteLogin, bool IsUserChanged, bool IsAutoLogin)
        {
            // Declared outside the try so the finally block can read it; it stays empty when the
            // fetch fails or returns null, which makes the nickname loop do nothing.
            List<ComboBoxItemDeviceID> deviceIDNodes = new List<ComboBoxItemDeviceID>();
            ViewModelService.Instance.IsBucketCreationCompleted = false;
            try
            {
                bool isDeviceAdoptionRequired = false;

                RestorePCDetails restorePCDetails = new RestorePCDetails(AuthListType.OnlineTreeview);

                string deviceId = string.Empty;
                string serverRoot = string.Empty;


                // Blocks the calling thread for 100 ms, because everything before the first await
                // runs synchronously on the caller's thread.
                System.Threading.Thread.Sleep(100);

                ObservableCollection<ComboBoxItemDeviceID> deviceIDs = await restorePCDetails.GetDeviceList();

                // With a null list, LinkComputer does nothing past its setup; the return still
                // runs the finally block, so completion is signalled.
                if (deviceIDs == null)
                {
                    LinkComputer(null);
                    return;
                }

                deviceIDNodes = deviceIDs.ToList();

                // No desktop bucket on the account. An auto-login with remember-me set to "1" and
                // stored machine details leads to a log-off; with remember-me but no machine
                // details, neither branch runs and control goes straight to LinkComputer.
                if (deviceIDNodes.Where(item => item.IsDesktopBucket).Count() == 0)
                {
                    string remMeStatus = readWriteLogin.ReadRememberMeStatus();
                    if (IsAutoLogin && !string.IsNullOrEmpty(remMeStatus) && remMeStatus == "1")
                    {
                        if (readWriteLogin.IsMachineDetailsAvailable())
                        {
                            objUtil.Write_UITrace("Auto login aborted due to bucket delete");
                            Logout logoff = new Logout();
                            // Logs off with the CloudDelete reason, tells the service to stop
                            // remote management for this user, and returns; the finally block
                            // still runs.
                            logoff.LogOffFromAccount(Logout.LogOffAccountReason.CloudDelete);

                            TCPClientWrapper.Instance.SendMessage(new RemoteManageStopCommand(GlobalOp.sUsername, GlobalOp.sprofilename, String.Empty));

                            return;
                        }
                    }
                    else
                    {
                        objUtil.WriteUserServerProfile("LASTBACKUPSTATUS_RM", String.Empty, GlobalOp.sUsername);
                    }

                    // LinkComputer contains no await, so it runs to completion here before the
                    // dedup section below.
                    LinkComputer(deviceIDNodes);
                }
                else
                {
                    // Fills deviceId and serverRoot through ref from the stored login details.
                    readWriteLogin.ReWriteDeviceId(ref deviceId, ref serverRoot);

                    // Accounts that CheckforMobileOnlyAcc reports as mobile-only never require
                    // adoption.
                    if (!objUtil.CheckforMobileOnlyAcc(BriveDor.ViewModels.Utility.CurrentUserData.Username))
                    {
                        // Adoption is needed when no device ID is stored or when it matches none
                        // of the listed IDs; for example, stored "A" against listed "B" and "C"
                        // gives true.
                        if (string.IsNullOrEmpty(deviceId) || deviceIDNodes.All(item => item.DeviceID != deviceId))
                        {
                            isDeviceAdoptionRequired = true;
                        }
                    }
                }

                #region DedupPathFinder

                string DedupFinalName = string.Empty;
                // An empty FileIndexNumber is one of the two triggers for the dedup refresh below.
                // This path uses objUtil.APPDATA_PATH and objUtil.IBCOMMON rather than this
                // class's fields.
                objUtil.ReadUserProfile(objUtil.APPDATA_PATH + objUtil.IBCOMMON + "\\" + BriveDor.ViewModels.Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "FileIndexNumber", ref DedupFinalName);

                if (UtilDedup.Instance.IsDedupServer)
                {
                    // Refreshes only on a dedup server, and only when the user changed or no index
                    // is stored. The order is fixed: broadcast, then update paths and index, then
                    // find and save the last index.
                    if (IsUserChanged || string.IsNullOrEmpty(DedupFinalName))
                    {
                        //Send Broadcast first
                        TCPClientWrapper.Instance.SendMessage(new UpdateUsersInfoCommand());
                        //Update the paths & FileIndex
                        UtilDedup.Instance.UpdateUsersInfo();

                        new LastIndexFinder().FindLastIndexAndSave(BriveDor.ViewModels.Utility.CurrentUserData.Username);
                    }
                }

                #endregion

                #region Device adoption

                // Only the desktop-bucket branch above can set this flag, so the no-desktop-bucket
                // path never reaches adoption.
                if (isDeviceAdoptionRequired)
                {
                    objUtil.WriteUserServerProfile("LASTBACKUPSTATUS_RM", String.Empty, GlobalOp.sUsername);

                    bool deviceAdoptionInitiated = false;

                    // Thin clients skip the adopt window and always get a new bucket;
                    // RequestForNewBucket rethrows on error, which lands in this method's catch.
                    if (Util.IsThinClient)
                    {
                        objUtil.Write_UITrace("Adoption for Thin Client: Requesting New bucket");
                        deviceAdoptionInitiated = true;
                        deviceId = RequestForNewBucket(deviceIDNodes, GlobalOp);
                        objUtil.Write_UITrace("Adoption for Thin Client: New bucket created");
                        isDeviceAdoptionRequired = false;
                    }
                    else
                    {
                        // False when nothing is subscribed or the window reports it did not
                        // complete, in which case the refresh below is skipped.
                        deviceAdoptionInitiated = RaiseAdoptPCEvent(deviceIDNodes);
                    }

                    if (deviceAdoptionInitiated)
                    {
                        objUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", ref deviceId);
                        objUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", ref serverRoot);

                        // After adoption, stops the online tree's loading state and refreshes the
                        // restore header so it shows the adopted device.
                        RestoreViewModelService.Instance.SetTreeLoading(AuthListType.OnlineTreeview, false);
                        RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.RefreshCommandExecute();

                        isDeviceAdoptionRequired = false;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Logs only the exception message; the finally block still runs.
                objUtil.Write_UITrace("Error in DeviceRegistration.GetDeviceList: " + ex.Message.ToString());
            }
            finally
            {
                #region MPC Name change

                // Runs on every exit, including errors and early returns. It compares the locally
                // stored device and nickname with the fetched list, which may include a bucket
                // that RequestForNewBucket appended.
                string tempDeviceID = objUtil.GetDeviceInfo(GlobalOp.sUsername).DeviceID;
                string tempNickName = objUtil.GetCompName(GlobalOp.sUsername);

                foreach (var item in deviceIDNodes)
                {
                    if (tempDeviceID == item.DeviceID)
                    {
                        // Compares case-insensitively, so a local "office-pc" against a server
                        // "Office-PC" changes nothing, while a server name "Lab" triggers the
                        // rename.
                        if (tempNickName.ToLowerInvariant() != item.NickName.ToLowerInvariant())
                        {
                            // Renames locally, notifies the service, rewrites the name in the
                            // local DB XML under the settings path, and pushes a settings update.
                            // The break stops after the first renamed match.
                            objUtil.SetCompName(GlobalOp.sUsername, item.NickName, false);
                            TCPClientWrapper.Instance.SendMessage(new UpdateNickName(GlobalOp.sUsername, item.NickName, String.Empty));

                            string serverPath = objUtil.GetPortablePath(objUtil.APPDATA_PATH, BackupSetType.Settings) + GlobalOp.sUsername + "\\";

                            objUtil.UpdateMPCNameInLocalDBXML(objUtil.GetDeviceInfo(GlobalOp.sUsername).ServerRoot, serverPath,
                                GlobalOp.sUsername, item.NickName);

                            TCPClientWrapper.Instance.SendMessage(new RemoteManageSettingsCommand(GlobalOp.sUsername, Util.GetCurrentProfilename(), String.Empty,
                                String.Empty, String.Empty, true));

                            objUtil.Write_UITrace("Changed MPCName from " + tempNickName + " to " + item.NickName + " in Settings");
                            break;
                        }
                    }
                }

                #endregion

                // The event fires before the flag is set, so a subscriber that reads
                // IsBucketCreationCompleted from its handler still sees false.
                BucketCreationCompleted?.Invoke();
                ViewModelService.Instance.IsBucketCreationCompleted = true;
            }
        }

        /// <summary>
        /// Does nothing past its setup for a null list. With no desktop bucket it requests a new
        /// one; otherwise it sends the RM command and starts adoption. GetDeviceList only calls it
        /// with null or with a list that has no desktop bucket. It uses its own GlobalOp and util,
        /// which hide the fields of the same names, but its catch logs through objUtil.
        /// </summary>
        public async void LinkComputer(List<ComboBoxItemDeviceID> details)
        {
            List<ComboBoxItemDeviceID> deviceIDNodes = new List<ComboBoxItemDeviceID>();
            GlobalOperation GlobalOp = new GlobalOperation();
            Util util = new Util(GlobalOp.sLogPath, GlobalOp.sEXEPath);

            try
            {
                string deviceId = string.Empty;
                if (details != null)
                {
                    deviceIDNodes = details.ToList();

                    if (deviceIDNodes.Where(item => item.IsDesktopBucket).Count() == 0)
                    {
                        deviceId = RequestForNewBucket(deviceIDNodes, GlobalOp);
                    }
                    else
                    {
                        // Sends the RM command for the default backup set before adoption begins.
                        TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.RM, DEFAULT_BKPSET));

                        bool deviceAdoptionInitiated = false;
                        if (IDComponent.Utility.Util.IsThinClient)
                        {
                            deviceAdoptionInitiated = true;
                            deviceId = RequestForNewBucket(deviceIDNodes, GlobalOp);
                        }
                        else
                        {
                            deviceAdoptionInitiated = RaiseAdoptPCEvent(deviceIDNodes);
                        }

                        #region Read Device ID & Server Root Path

                        util.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", ref deviceId);
                        #endregion

                        // Only a started adoption refreshes the restore header.
                        if (deviceAdoptionInitiated)
                        {
                            RestoreViewModelService.Instance.RestoreVM.RestoreCommonHeaderVM.RefreshCommandExecute();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DeviceRegistration.LinkComputer: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Creates a bucket through the API. On success it appends the new device to the caller's
        /// list and sends an auto-incremental change for the default backup set; it raises
        /// ShowPvtKeyView when private key verification failed. It returns an empty string when
        /// creation fails. Exceptions are logged and rethrown, and the finally block raises
        /// BucketCreationCompleted on every outcome.
        /// </summary>
        private string RequestForNewBucket(List<ComboBoxItemDeviceID> deviceIDNodes, GlobalOperation GlobalOp)
        {
            try
            {
                string PCName = objUtil.GetCompName(GlobalOp.sUsername);

                // BucketManagement is keyed by the Windows user name, not by the account user name
                // held in GlobalOp.
                BucketManagement obj = new BucketManagement(Environment.UserName);

                string deviceId = string.Empty;

                objUtil.Write_UITrace("DeviceRegistration.RequestForNewBucket: ");
                string OS = Util.GetOperatingSystem();

                BucketInfo bucketInfo = null;
                BucketCreationError bucketCreationError;
                if (obj.CreateNewBucket_API(GlobalOp.sUsername, PCName, OS, GlobalOp.sprofilename, out bucketInfo, out bucketCreationError))
                {
                    // Wraps the server's ID in fixed text, so a server ID "123" becomes
                    // "5c0b1234b5z".
                    deviceId = "5c0b" + bucketInfo.DeviceId + "4b5z";

                    // Adds to the caller's own list, so GetDeviceList's nickname loop also
                    // iterates the new entry.
                    deviceIDNodes.Add(new ComboBoxItemDeviceID
                    {
                        NickName = bucketInfo.NickName,
                        DeviceID = deviceId
                    });

                    TCPClient tcpClient = TCPClientWrapper.Instance;
                    BackupSetContentChanged command = new BackupSetContentChanged(GlobalOp.sUsername,
                        ViewModelUtility.DefaultBackupSetName, false, BackupSetChangeType.AutoIncremental,
                        new List<string>(), String.Empty, EnumRequestSource.BRIVEDOR);
                    command.ProfileName = Util.StripSpecialChars(Util.GetCurrentProfilename());
                    tcpClient.SendMessage(command);
                }

                // Checked whether or not creation succeeded, since the out parameter is always
                // assigned.
                if (bucketCreationError == BucketCreationError.PvtKeyVerificationFailed)
                {
                    string cRSR = string.Empty;

                    objUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                    ELMERAIDRIVE, "StatusKey", ref cRSR);

                    objUtil.Write_UITrace("CreateNewLocation: Pvt Key Verification Failed");
                    RaiseShowPvtKeyView();
                }

                return deviceId;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in DeviceRegistration.RequestForNewBucket: " + ex.Message);
                // Rethrows after logging; both callers catch and log it again.
                throw;
            }
            finally
            {
                RaiseOnBuckeCreation();
            }
        }

        private void RaiseShowPvtKeyView()
        {
            ShowPvtKeyView?.Invoke();
        }

        /// <summary>
        /// Returns false when nothing is subscribed, so on non-thin clients without an adopt window
        /// the device never counts as adopted.
        /// </summary>
        bool RaiseAdoptPCEvent(List<ComboBoxItemDeviceID> deviceIDs)
        {
            if (LaunchAdoptPCWindow != null)
            {
                bool completed = LaunchAdoptPCWindow(deviceIDs);
                return completed;
            }
            return false;
        }
    }
}
