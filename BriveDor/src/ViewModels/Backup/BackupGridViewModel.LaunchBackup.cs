/*
 * Prepares and launches backups from the backup grid. Two builders fill a GlobalOperation with
 * file names, paths, retry counts and engine flags, one for online runs and one for local or
 * express runs. BackupNowCommandExecute checks the encryption setting, verifies the license on a
 * worker thread and, when backup sets are scheduled together, handles the task limit first;
 * otherwise it calls LaunchBackup. LaunchBackup confirms the account and the destination with the
 * user, calls StartBackup to switch the grid to its progress view, then BackupNow or
 * StartLocalBackup to run. Runs are coordinated through per-user termination and interactive flag
 * files and INI keys, which StopBackupTransfer and UpdateBackupFiles write.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Client.Utility;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDComponent.LogManager;
using IDComponent.TCP;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Backup
{
    public partial class BackupGridViewModel : BaseViewModel
    {
        /// <summary>
        /// GetOnlineBackupParameters
        /// </summary>
        /// <returns></returns>
        private GlobalOperation GetOnlineBackupParameters()
        {
            // The session id is filled by CreateTimeStampFile through the ref parameter and stored
            // in sSessionFile. Here that call sits outside the try, so an exception from it
            // reaches the caller instead of being logged.
            string sessionId = string.Empty;
            string vssTempPath;
            Util.CreateTimeStampFile(ref sessionId);
            // Fields such as sUsername, sAppPath, sLogPath and bNoMirrorPath are read straight
            // after construction, so they come from GlobalOperation's own initialization and must
            // be ready before the names below are built from them.
            var gOP = new GlobalOperation();
            try
            {
                gOP.sArgsFile = "BackupArgs.txt";
                gOP.OpType = "Backup";
                gOP.OpName = "backup";
                gOP.sOutputLog = "OutputFile_Backup.txt";
                gOP.sErrorLog = "ErrorFile_Backup.txt";
                gOP.sSourcePath = "/";
                gOP.nTotRetryCount = 100;
                // The comparison ignores case, so "mapped" and "MAPPED" both mark a mapped-drive
                // backup. A null BackupType simply gives false.
                gOP.IsMappedDriveBackup = string.Equals(BackupType, "MAPPED", StringComparison.OrdinalIgnoreCase) ? true : false;              
                // The termination and bandwidth file names carry the user name, e.g. user "u"
                // gives "backup_term_u.txt". StopBackupTransfer writes to the same name to control
                // the run.
                gOP.sTerminateFile = "backup_term_" + gOP.sUsername + ".txt";
                gOP.sBWfile = "Backup_BW_" + gOP.sUsername + ".txt";
                gOP.sLocalTemp = Util.CurrentUser(gOP.sLogPath) + "\\BackupTemp";
                gOP.pWinProcess = Process.GetCurrentProcess();
                gOP.sSessionFile = sessionId;
                gOP.sBkpsetFile = gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\" + ObjUtil.GetBackupsetFilename(BackupSetName, gOP.sUsername, false) + ".txt";
                // With bNoMirrorPath set, the online destination root is "/". Otherwise it is
                // empty and BuildBackupDestination gets no extra root.
                gOP.sNoMirrorPath = gOP.bNoMirrorPath ? "/" : "";
                vssTempPath = ViewModelUtility.GetVSSTempPath(ObjUtil, gOP);
                // When no VSS temp path is configured, the application folder is used instead, so
                // sVSSTempPath is never left empty.
                if (string.IsNullOrEmpty(vssTempPath))
                {
                    vssTempPath = gOP.sAppPath;
                }
                gOP.sVSSTempPath = vssTempPath;
                gOP.deviceID = ObjUtil.GetDeviceInfo(gOP.sUsername).DeviceID;
                var compName = ObjUtil.GetCompName(gOP.sUsername);
                var multiEngine = string.Empty;
                ObjUtil.ReadUserProfile(gOP.sAppPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI,
                    ClientConstants.ELMERAIDRIVE, "MULTIENGINE", ref multiEngine);
                // An absent or empty MULTIENGINE key counts as enabled, like "1". Any other value,
                // e.g. "0", turns multi-engine backup off.
                gOP.IsMultiEngineBackup = (string.IsNullOrEmpty(multiEngine) || multiEngine == "1") ? true : false;
                var encon = "";
                ObjUtil.ReadUserProfile(gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\",
                    ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref encon);
                // encon is passed by ref, so BuildBackupDestination can change the ENCON value it
                // was given. The key is therefore read again from the INI below rather than
                // reused.
                gOP.sDestPath = ObjUtil.BuildBackupDestination(CurrentUserData.Username, UserDetails.GetUserDetailsObj().bIsRsyncUser, ref encon, compName, gOP.sNoMirrorPath);
                // The extra encryption handling applies only when the application value is 4 and
                // the user is an rsync user. All other combinations keep the destination as built
                // above.
                if (UserDetails.IDRIVEAPPLICATION == 4 && UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    var encrypt = string.Empty;
                    ObjUtil.ReadUserProfile(gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\",
                        ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref encrypt);
                    if (encrypt == "1")
                    {

                        // With ENCON "1", the presence of ibwtemptxt decides the outcome. If it
                        // exists and ibwtempenctxt is missing under the log path, EVSEncode runs
                        // once. If ibwtemptxt is missing, ENCON is reset to "0" in the user's
                        // server INI.
                        if (File.Exists(gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\ibwtemptxt"))
                        {
                            if (!File.Exists(gOP.sLogPath + "IBCOMMON\\" + gOP.sUsername + "\\ibwtempenctxt"))
                            {
                                EVSEncode objEVSEncode = new EVSEncode(gOP.sUsername, "stringencodekey", ObjUtil, UserDetails.IDRIVEAPPLICATION, true);
                                objEVSEncode.cont_EVSEncode();
                            }
                        }
                        else
                        {
                            ObjUtil.WriteUserProfile(gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", "0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the partly filled object is still returned, so callers may get
                // a GlobalOperation with some fields left at their defaults.
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.GetOnlineBackupParameters" + ex.Message);
            }
            return gOP;
        }

        /// <summary>
        /// GetLocalBackupParameters
        /// </summary>  
        private GlobalOperation GetLocalBackupParameters()
        {
            string sessionId = string.Empty;
            string vssTempPath;
            var gOP = new GlobalOperation();
            try
            {
                // Unlike the online builder, the timestamp file is created inside the try, so a
                // failure there is logged and the partial object is returned.
                Util.CreateTimeStampFile(ref sessionId);
                // The args file name carries the current user, e.g. "LocalBackupArgs_" + user +
                // ".txt". Two users therefore never share one local args file.
                gOP.sArgsFile = "LocalBackupArgs_" + Util.CurrentUser(gOP.sLogPath) + ".txt";
                gOP.OpType = "Backup";
                gOP.OpName = "backup";
                gOP.sOutputLog = "OutputFile_LocalBackup.txt";
                gOP.sErrorLog = "ErrorFile_LocalBackup.txt";
                gOP.sSourcePath = "/";
                // depath is the folder appended under the destination root. The LOCAL type adds a
                // "Local\\" level, keeping local and express data apart on the same destination.
                string depath = "\\BriveDorLocal\\";
                // BackupType picks the engine and the destination. EXPRESS sets bIsLocalBackup,
                // LOCAL sets bIsWimlibBackup, and any other value changes neither flag and leaves
                // localBackupDestination as it was. A null BackupType throws here and ends in the
                // catch.
                if (BackupType.ToUpper(CultureInfo.InvariantCulture) == "EXPRESS")
                {
                    gOP.bIsLocalBackup = true;
                    gOP.bIsWimlibBackup = false;
                    // localBackupDestination is class-level state, set here from the shared
                    // service. It feeds sNoMirrorPath, sDestPath and sPortablePath below.
                    localBackupDestination = BackupViewModelService.Instance.ExpressBackupDestination;
                }
                else if (BackupType.ToUpper(CultureInfo.InvariantCulture) == "LOCAL")
                {
                    gOP.bIsLocalBackup = false;
                    gOP.bIsWimlibBackup = true;
                    localBackupDestination = BackupViewModelService.Instance.LocalBackupDestination;
                    depath = depath + "Local\\";
                }

                // The local retry count is 26, against 100 for online runs.
                gOP.nTotRetryCount = 26;
                gOP.sTerminateFile = "Localbackup_term_" + gOP.sUsername + ".txt";
                gOP.sBWfile = "LocalBackup_BW_" + gOP.sUsername + ".txt";
                gOP.sLocalTemp = Util.CurrentUser(gOP.sLogPath) + "\\LocalBackupTemp";
                gOP.pWinProcess = Process.GetCurrentProcess();
                gOP.sSessionFile = sessionId;
                gOP.sBkpsetFile = gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\" + ObjUtil.GetBackupsetFilename(BackupSetName, gOP.sUsername, false) + ".txt";
                // With bNoMirrorPath the local destination itself becomes the no-mirror root,
                // where the online builder uses "/".
                gOP.sNoMirrorPath = gOP.bNoMirrorPath ? localBackupDestination : "";
                vssTempPath = ViewModelUtility.GetVSSTempPath(ObjUtil, gOP);
                if (string.IsNullOrEmpty(vssTempPath))
                {
                    vssTempPath = gOP.sAppPath;
                }               
                gOP.sVSSTempPath = vssTempPath;
                var compName = ObjUtil.GetCompName(gOP.sUsername);
                var multiEngine = string.Empty;
                ObjUtil.ReadUserProfile(gOP.sAppPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI,
                    ClientConstants.ELMERAIDRIVE, "MULTIENGINE", ref multiEngine);
                // The same rule as for online runs: an empty MULTIENGINE key or "1" enables
                // multi-engine backup.
                gOP.IsMultiEngineBackup = (string.IsNullOrEmpty(multiEngine) || multiEngine == "1") ? true : false;
                var encon = "";
                ObjUtil.ReadUserProfile(gOP.sAppPath + "IBCOMMON\\" + gOP.sUsername + "\\",
                    ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref encon);
                // On non-dedup servers the last path level is the computer name; on dedup servers
                // it is the device's ServerRoot. Example: destination "E" counted as a drive
                // location, type LOCAL, user "u" and computer "PC" give "E" + ":" + depath +
                // "u\\PC\\".
                if (!UtilDedup.Instance.IsDedupServer)
                {
                    gOP.sDestPath = localBackupDestination + (Util.IsDriveLocation(localBackupDestination) ? ":" + depath : depath) + gOP.sUsername + "\\" + compName + "\\";
                }
                else
                {
                    gOP.sDestPath = localBackupDestination + (Util.IsDriveLocation(localBackupDestination) ? ":" + depath : depath) + gOP.sUsername + "\\" + ObjUtil.GetDeviceInfo(gOP.sUsername).ServerRoot + "\\";
                }
                //sPortablePath is full path of the device id on that drive
                //if drive selected is Z:\drive_x then :sPortablePath = \drive_x\BriveDorLocal\Username\
                //if path selected is Z:\drive_x\device_y then :sPortablePath = \drive_x\device_y\BriveDorLocal\Username
                gOP.sPortablePath = localBackupDestination.Trim(new[] { ':', '\\' }) + (Util.IsDriveLocation(localBackupDestination) ? ":" + "\\BriveDorLocal\\" : "\\BriveDorLocal\\") + gOP.sUsername + "\\";
                // Only for express targets that are not drive locations is a leading backslash
                // added, so such a path starts with "\\" + the trimmed destination. Trim drops ':'
                // and '\\' from both ends, e.g. "E:\\" becomes "E".
                if (!Util.IsDriveLocation(localBackupDestination) && string.Equals(BackupType, "EXPRESS", StringComparison.OrdinalIgnoreCase))
                    gOP.sPortablePath = "\\" + gOP.sPortablePath;
                // The application value is copied into nPortable unchanged.
                gOP.nPortable = UserDetails.IDRIVEAPPLICATION;

                // deviceID is set only on dedup servers: express runs use ServerRoot and wimlib
                // runs use DeviceID. On other servers it keeps the value GlobalOperation starts
                // with.
                if (UtilDedup.Instance.IsDedupServer)
                {
                    if (gOP.bIsLocalBackup)
                        gOP.deviceID = ObjUtil.GetDeviceInfo(gOP.sUsername).ServerRoot;
                    else
                        gOP.deviceID = ObjUtil.GetDeviceInfo(gOP.sUsername).DeviceID;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.GetLocalBackupParameters" + ex.Message);
            }
            return gOP;
        }

        /// <summary>
        /// BackupNowCommandExecute
        /// </summary>
        /// <param name="o"></param>
        private async void BackupNowCommandExecute(object o)
        {
            // encrypt starts as "0", so if the ENCON key cannot be read, key management is
            // launched before the backup.
            string encrypt = "0", getLicCode = "";
            try
            {
                // The menu-lock marker holds a timestamp for the whole run. Because the worker
                // task is awaited, the finally block clears it only after the task finishes or
                // fails.
                Global.DisableActionMenu = " BackupNowCommandExecute " + DateTime.Now.ToString();
                var parm = o as Tuple<object, object>;
                // The command parameter may be a Tuple whose Item2 is the title shown by
                // encryption key management. Any other parameter gives an empty title.
                string encryptTitle = (parm != null && parm.Item2 != null) ? parm.Item2.ToString() : "";
                BriveDorTaskService.Instance.Role = RoleType.BC_INIT;
                SetBackupHomeConfiguration();
                ObjUtil.ReadUserProfile(UserDetails.GetUserDetailsObj().sAppPath + ClientConstants.IBCOMMON + "\\" + CurrentUserData.Username + "\\",
                       ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref encrypt);
                ObjUtil.ReadUserProfile(UserDetails.GetUserDetailsObj().sAppPath + ClientConstants.IBCOMMON + "\\" + CurrentUserData.Username + "\\",
                        ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCPROCEED", ref getLicCode);
                // Encryption key management is launched on the calling thread, before the worker
                // starts, whenever ENCON is not "1".
                if (encrypt != "1")
                {
                    ObjUtil.LaunchEncryptionKeymanagement(getLicCode, encryptTitle);
                }
                // The worker's bool result is not used here. Every exception inside it is caught
                // and logged and yields false, so none reaches this async void method.
                await Task.Run(() =>
                {
                    try
                    {
                        if (BackupViewModelService.Instance.IsBkpVerificationRequired)
                        {
                            BackupViewModelService.Instance.IsBkpVerificationRequired = false;
                        }
                        // The license check is recorded as a CommandLog, with an end time and a
                        // FAILED or SUCCESS status written to the file log.
                        CommandLog verifyLicense = new CommandLog()
                        {
                            StartTime = DateTime.Now,
                            AccountUsername = AccountSettingsViewModel.Instance.CurrentLoginData,
                            DeviceId = AccountSettingsViewModel.Instance.DeviceId,
                            UserName = GlobalOp.sUsername,
                            CommandId = "VERIFYLICENSE",
                            ProcessId = BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.ProcessID,
                        };
                        // A failed license check stops the run before any backup set or task-limit
                        // logic runs.
                        if (BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.VerifyLicense() != true)
                        {
                            verifyLicense.EndTime = DateTime.Now;
                            verifyLicense.Status = "FAILED";
                            verifyLicense.ErrorDescription = "Failed to verify license.";
                            IDComponent.Utility.FileLogger.LogToFile(verifyLicense);
                            return false;
                        }

                        verifyLicense.EndTime = DateTime.Now;
                        verifyLicense.Status = "SUCCESS";
                        IDComponent.Utility.FileLogger.LogToFile(verifyLicense);

                        bool isRunningMultipleBackupSets = IsRunningMultipleBackupSets();
                        var isBacklogScheduledAtSameTime = IsRequiredScheduledTimeBackup();
                        // A direct launch happens when only one backup set runs, or when several
                        // run but are not scheduled at the same time. Both helpers are still
                        // called first.
                        if (!isRunningMultipleBackupSets)
                        {
                            var status = LaunchBackup(BackupSetName);
                            return status;
                        }
                        if (!isBacklogScheduledAtSameTime)
                        {
                            var status = LaunchBackup(BackupSetName);
                            return status;
                        }
                        var deviceId = ObjUtil.GetDeviceInfo(GlobalOp.sUsername).DeviceID;
                        // The limit check runs only when several backup sets are scheduled
                        // together. PingWSWithBackupsetTaskLimit is called whatever the response
                        // is.
                        var respAccViewModel = Client.Utility.TaskManager.Instance.IsSchBackupsetTaskLimitReached(deviceId, AccountSettingsViewModel.Instance.CurrentLoginData);
                        AccountSettingsViewModel.Instance.PingWSWithBackupsetTaskLimit();
                        // A Success status from the limit check means the user must choose. A null
                        // or other response falls through to a normal LaunchBackup.
                        if (respAccViewModel != null && respAccViewModel.StatusCode == (int)ResponseStatus.Success)
                        {
                            // Choosing Proceed starts the max-limit task and logs its start, but
                            // no backup is launched and false is returned.
                            if (BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_TASKMANAGER_BKPSETTASK_MAXLIMIT_REACHED"), PopupType.Question, WindowType.BackupControl, false, " Proceed ", " Cancel "))
                            {
                                TaskManagerTaskInitiator.Instance.InitiateMaxTaskLimitReachedTask(respAccViewModel);
                                SAMLog.Instance.LogStart();
                                return false;
                            }
                            // On Cancel, ENCON is read again while reindexing is complete and
                            // ENCONLOCAL while it is not. Key management opens if that value is
                            // not "1", and the worker then returns false without launching.
                            if (BriveDor.ViewModels.ViewModelServices.ViewModelService.GetOperationStatus.IsReindexingComplete)
                            {
                                ObjUtil.ReadUserProfile(UserDetails.GetUserDetailsObj().sAppPath + ClientConstants.IBCOMMON + "\\" + CurrentUserData.Username + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCON", ref encrypt);
                            }
                            else
                            {
                                ObjUtil.ReadUserProfile(UserDetails.GetUserDetailsObj().sAppPath + ClientConstants.IBCOMMON + "\\" + CurrentUserData.Username + "\\", ClientConstants.IBWINSERVERINI, ClientConstants.ELMERAIDRIVE, "ENCONLOCAL", ref encrypt);
                            }
                            if (encrypt != "1")
                            {
                                ObjUtil.LaunchEncryptionKeymanagement(getLicCode, encryptTitle);
                            }
                        }
                        else
                        {
                            var status = LaunchBackup(BackupSetName);
                            return status;
                        }
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNowCommandExecute" + ex.Message);
                    }
                    return false;
                });
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNowCommandExecute" + ex.Message);
            }
            finally
            {
                Global.DisableActionMenu = string.Empty;
            }
        }
        /// <summary>
        /// LaunchBackup
        /// </summary>
        /// <returns></returns>
        private bool LaunchBackup(string backupsetname, bool isForcerestart = false)
        {
            // This fresh GlobalOperation is used only for the user name and the INI paths below.
            // It is not the object the builders fill.
            var gOP = new GlobalOperation();
            string prompt = string.Empty;
            try
            {
                #region check for mobile only account

                // Mobile-only accounts never start a backup. Answering yes to the prompt only sets
                // IsUpgradeRequired, and both answers return false.
                if (ObjUtil.CheckforMobileOnlyAcc(gOP.sUsername))
                {
                    if (BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY"), PopupType.Question, WindowType.BackupControl, false))
                    {
                        BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.IsUpgradeRequired = true;
                        return false;
                    }
                    return false;
                }

                #endregion check for mobile only account

                //updating the value as no for feedback to prompt
                ObjUtil.WriteUserProfile(gOP.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ABORT_REASON_backup", "0");


                // Online and Favorites tabs run the same sequence: StartBackup switches the grid
                // to its progress view, then BackupNow performs its own reindexing check.
                if (BackupControlType == Util.BackupControlType.OnlineBackupTab)
                {
                    StartBackup();
                    BackupNow();
                }
                else if (BackupControlType == Util.BackupControlType.FavoritesTab)
                {
                    StartBackup();
                    BackupNow();
                }
                else
                {
                    // Every other tab (local or express) is refused while reindexing is underway,
                    // before any progress state is changed.
                    if (!ViewModelService.GetOperationStatus.IsReindexingComplete)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REINDEXINGUNDERWAY"), PopupType.Information, WindowType.BackupControl, false);
                        return false;
                    }

                    ObjUtil.ReadUserProfile(gOP.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BkpDriveDstnMsgShow", ref prompt);
                    // The destination warning is shown only while BkpDriveDstnMsgShow is "0" or
                    // missing, and never on a forced restart. Otherwise the flow goes straight to
                    // StartBackup and StartLocalBackup.
                    if (prompt == "0" || string.IsNullOrEmpty(prompt))
                    {
                        if (!isForcerestart)
                        {

                            string istoSkip = "";
                            string driveFormat = ObjUtil.GetDriveFormat(backupsetname);
                            // Network destinations get the Wi-Fi warning, with the FAT32 text
                            // added when the drive format is fat32. Declining the dialog cancels
                            // the launch.
                            if (ObjUtil.PortableDriveType == DriveConnectionType.Network)
                            {
                                if (driveFormat.ToLowerInvariant() == "fat32")
                                {
                                    if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_BKP_WARNING") + LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFORLOCALBKP_FAT32"), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(LocalizationUtility.GetLocalizedMessage("MSG_WIFI_BKP_WARNING"), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                    {
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                // Removable drives get the express or local wording, chosen by the
                                // current tab, with backupsetname filled in by Util.GetMsg. The
                                // FAT32 text is again appended for fat32 drives.
                                if (ObjUtil.IsRemovableDrive(backupsetname))
                                {                                   
                                    if (driveFormat.ToLowerInvariant() == "fat32")
                                    {
                                        if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(Util.GetMsg((BackupControlType == Util.BackupControlType.ExpressBackupTab ? LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFOREXPRESSBKP") : LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFORLOCALBKP")) + LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFORLOCALBKP_FAT32"), backupsetname), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(Util.GetMsg(BackupControlType == Util.BackupControlType.ExpressBackupTab ? LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFOREXPRESSBKP") : LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFORLOCALBKP"), backupsetname), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Fixed, non-network drives show a warning only on the express
                                    // tab. On the local tab no dialog appears and istoSkip stays
                                    // empty.
                                    if (BackupControlType == Util.BackupControlType.ExpressBackupTab)
                                    {
                                        if (driveFormat.ToLowerInvariant() == "fat32")
                                        {
                                            if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFOREXPRESSBKP_WARNING") + LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFORLOCALBKP_FAT32"), backupsetname), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                            {
                                                return false;
                                            }
                                        }
                                        else if (!BriveDorMessageBoxForm.ShowYesNoCheckBoxDialog(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_SELECTEDFOREXPRESSBKP_WARNING"), backupsetname), PopupType.Question, WindowType.BackupControl, ref istoSkip))
                                        {
                                            return false;
                                        }
                                    }
                                }
                                //resetting the value for displaying message
                                ObjUtil.WriteUserProfile(gOP.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BkpDriveDstnMsgShow", istoSkip);
                            }
                        }
                    }
                    // Local and express runs switch the UI first, then reset the flag files and
                    // start through StartLocalBackup.
                    StartBackup();
                    StartLocalBackup();
                }
                // true means a backup was started. Refusals, cancelled dialogs and exceptions all
                // return false.
                return true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.LaunchBackup" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// BackupNow
        /// </summary>
        private void BackupNow()
        {
            try
            {
                //Send the termination message to restore so that it may abort its execution if any.
                TCPClientWrapper.Instance.SendMessage(new BkpRestStopCommand(GlobalOp.sUsername, true, "0"));
                // The online run is marked as running in CurrentBackupInformation before the flag
                // files are cleared and the named set is started. While reindexing is underway
                // only a message is shown.
                if (BriveDor.ViewModels.ViewModelServices.ViewModelService.GetOperationStatus.IsReindexingComplete)
                {
                    CurrentBackupInformation.Instance.BackupsetType = BackupSetType.Online;
                    CurrentBackupInformation.Instance.UserName = GlobalOp.sUsername;
                    CurrentBackupInformation.Instance.IsOnlineBackupIsRunning = true;
                    // Passing false writes the "0" termination values and the "1" interactive
                    // value, clearing earlier stop requests so the new run is not stopped at once.
                    StopBackupTransfer(false);
                    BackupNow(BackupSetName);
                }
                else
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_REINDEXINGUNDERWAY"), PopupType.Information, WindowType.BackupControl, false);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.BackupNow" + ex.Message);
            }
        }
        private void StartLocalBackup()
        {
            try
            {
                // The local-complete flag is cleared before the flag files are reset and the set
                // is started. This matches the online path, minus the reindexing check and the
                // stop message.
                BriveDor.ViewModels.ViewModelServices.ViewModelService.GetOperationStatus.IsLocalBackupComplete = false;
                StopBackupTransfer(false);
                BackupNow(BackupSetName);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.StartLocalBackup" + ex.Message);
            }
        }
        /// <summary>
        /// StopBackupTransfer
        /// </summary>
        private void StopBackupTransfer(bool stop, string prevUser = "")
        {
            // The user comes from the UserName key in the shared INI unless prevUser is given. An
            // empty prevUser counts as not given.
            GlobalOperation gOP = new GlobalOperation();
            string userName = "";
            if (string.IsNullOrEmpty(prevUser))
            {
                ObjUtil.ReadUserProfile(gOP.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userName);
            }
            else
            {
                userName = prevUser;
            }
            // Each termination file gets "3" when stop is true and "0" otherwise. The interactive
            // file is the reverse: "0" on stop and "1" on start. Example: for user "u", stopping
            // writes "3" to backup_term_u.txt, Localbackup_term_u.txt and index_term_u.txt.
            ObjUtil.WriteintoUTF8file(gOP.sAppPath, "backup_term_" + userName + ".txt", stop ? "3" : "0", true);
            // ChangeSchFileData("0", "") is called on every stop and every start.
            ObjUtil.ChangeSchFileData("0", "");
            ObjUtil.WriteintoUTF8file(gOP.sAppPath, "Localbackup_term_" + userName + ".txt", stop ? "3" : "0", true);
            ObjUtil.WriteintoUTF8file(gOP.sAppPath, "index_term_" + userName + ".txt", stop ? "3" : "0", true);

            ObjUtil.WriteintoUTF8file(gOP.sAppPath, "InteractiveBackup_" + IDComponent.Utility.Util.CurrentUser(gOP.sAppPath) + ".txt", stop ? "0" : "1", true);
            ObjUtil.WriteintoUTF8file(gOP.sLogPath, "sch_term_diskimg.txt", stop ? "3" : "0", true);
            // The scheduled-backup termination file and PAUSEBACKUP_SCH are touched only while a
            // scheduled backup is running.
            if (ViewModelService.Instance.SchBackupIsRunning)
            {
                ObjUtil.WriteintoUTF8file(gOP.sLogPath, SCH_TERM_FILE, stop ? "3" : "0", true);
                ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                     ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
            }
            // The pause and interrupt keys are reset to "0" on both stop and start. This method
            // has no try/catch, so INI or file errors reach the caller, whose catch logs them.
            ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI,
                        ELMERAIDRIVE, "PAUSEBACKUP", "0");
            ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                  ELMERAIDRIVE, "WifelmeRaInt", "0");
            ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\" + gOP.sUsername + "\\", IBWINSERVERINI,
                       ELMERAIDRIVE, "BackupInt", "0");
        }
        private void UpdateBackupDestination()
        {
            var isMirrorPath = string.Empty;
            var gOP = new GlobalOperation();
            ObjUtil.ReadUserProfile(gOP.sAppPath + IBCOMMON + "\\" + gOP.sUsername + "\\",
                IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref isMirrorPath);
            // Any MIRROR value other than "0", including an empty one, makes the computer name the
            // displayed destination.
            if (isMirrorPath != "0")
            {
                backupDestinationPath = ObjUtil.GetCompName(gOP.sUsername);
                return;
            }
            // With MIRROR "0", the destination is read from the user's folder under the key given
            // by the BackupLocation resource.
            var resourceKey = ResourceDictionary.Resources.GetResource("BackupLocation");
            var resourceValue = string.Empty;
            ObjUtil.Read_File(UserDetails.GetUserDetailsObj().sAppPath + IBCOMMON + "\\" + UserDetails.GetUserDetailsObj().sUsername + "\\", resourceKey, ref resourceValue);
            backupDestinationPath = resourceValue;
        }
        private void UpdateBackupFiles(bool bstop)
        {
            GlobalOperation gOP = new GlobalOperation();
            string userName = "";
            try
            {
                // The user name is read from the INI under the log path, where StopBackupTransfer
                // reads under the application path. The files below are written under the
                // application path.
                ObjUtil.ReadUserProfile(gOP.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userName);
                // These values follow StopBackupTransfer: "3" for the termination files and "0"
                // for the interactive files when bstop is true, otherwise "0" and "1".
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "Localbackup_term_" + userName + ".txt", bstop ? "3" : "0", true);
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "InteractiveBackup.txt", bstop ? "0" : "1", true);
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "backup_term_" + userName + ".txt", bstop ? "3" : "0", true);
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "Localbackup_term_" + userName + ".txt", bstop ? "3" : "0", true);
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "InteractiveBackup_" + IDComponent.Utility.Util.CurrentUser(gOP.sAppPath) + ".txt", bstop ? "0" : "1", true);
                ObjUtil.WriteintoUTF8file(gOP.sAppPath, "index_term_" + userName + ".txt", bstop ? "3" : "0", true);
                ObjUtil.ReadUserProfile(gOP.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref userName);
                ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI,
                         ELMERAIDRIVE, "PAUSEBACKUP", "0");
                // PAUSEBACKUP_SCH is reset every time here, not only when a scheduled backup is
                // running.
                ObjUtil.WriteUserProfile(gOP.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                     ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.UpdateBackupFiles" + ex.Message);
            }
        }

        /// <summary>
        /// StartBackup
        /// </summary>
        private void StartBackup()
        {
            try
            {
                // Backup events are registered and the progress timer starts before the grid is
                // hidden, so updates arriving during the switch are handled.
                RegisterBackupEvents();
                ProgressViewModel.Instance.StartTimer();
                var viewService = BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance;
                IsDataBackingUp = true;
                IsBackupGridVisible = false;
                UpdateProgressType();
                BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.IsProgressMainGridVisible = true;
                // The progress bar starts hidden and is shown only when a percentage is already
                // present.
                ProgressViewModel.Instance.IsProgressBarVisible = false;
                BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.RaiseEditableDesktopLocation(true);
                // An empty progress percentage means a fresh run. The summary flag is set and the
                // shared service records the backup type as running. A non-empty percentage means
                // an existing run, and only the bar is shown again.
                if (string.IsNullOrEmpty(ProgressViewModel.Instance.ProgressPercentage))
                {
                    //Added to display the Progress summary
                    displayBackupSummary = true;
                    viewService.OnGoingBackupProcess = BackupType;
                    viewService.IsBackupInProgress = true;
                }
                else
                {
                    ProgressViewModel.Instance.IsProgressBarVisible = true;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.StartBackup" + ex.Message);
            }
        }

        /// <summary>
        /// UpdateProgressType
        /// </summary>
        private void UpdateProgressType()
        {
            try
            {
                // The tab type sets the progress view: Online and Favorites share the online view.
                // Any other tab type leaves the current value unchanged.
                if (BackupControlType == Util.BackupControlType.OnlineBackupTab || BackupControlType == Util.BackupControlType.FavoritesTab)
                {
                    BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.ProgressTypeVisibility = ProgressVisibility.Online;
                }
                if (BackupControlType == Util.BackupControlType.LocalBackupTab)
                {
                    BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.ProgressTypeVisibility = ProgressVisibility.Local;
                }
                if (BackupControlType == Util.BackupControlType.ExpressBackupTab)
                {
                    BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.ProgressTypeVisibility = ProgressVisibility.Express;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BackupGridViewModel.UpdateProgressType" + ex.Message);
            }
        }
    }
}
