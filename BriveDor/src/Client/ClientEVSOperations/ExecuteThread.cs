/*
 * Runs one client operation and reports whether it succeeded, along with its error text.
 * ThreadInterface, or its async twin, picks the server port, relays the EVS object's auth-list
 * output, and calls LaunchThread. LaunchThread resets the shared volatile flags and branches on
 * OpType: Backup and Restore become a command sent to a service over TCP, whose result arrives
 * later through MessageReceived or ServerStopped; every other operation runs inline through
 * EVS_API_EXECUTE in ThreadMethod. The caller then polls THREAD_ENGINE_COMPLETE and judges the
 * outcome from THREAD_ENGINE_ERROR and sEVSErrors, logging the user off when the account is
 * reported cancelled. These results live in instance fields, so overlapping calls on one instance
 * reset each other's flags.
 */
using IDComponent;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels;
using BriveDor.ViewModels.LoginProcess;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Threading;
using System.Threading.Tasks;
using static IDComponent.Utility.GlobalType;

namespace Client.ClientEVSOperations
{
    public partial class ExecuteThread
    {
        /// <summary>
        /// Cancelling this source runs every callback added through RegisterCancellationEvents.
        /// </summary>
        public CancellationTokenSource CancelSource => _cancelSource;
        /// <summary>
        /// Volatile because the TCP event handlers set this on another thread while ThreadInterface
        /// polls it; the wait ends only once it becomes true.
        /// </summary>
        public volatile bool THREAD_ENGINE_COMPLETE;
        /// <summary>
        /// True marks a failed run. For Backup and Restore the value is copied straight from
        /// BackupRestoreResult.Result.
        /// </summary>
        private volatile bool THREAD_ENGINE_ERROR;
        private volatile bool THREAD_ENGINE_STATUS;
        /// <summary>
        /// Error text from EVS_API_EXECUTE. The operation counts as successful only if this is
        /// empty and the error flag is false.
        /// </summary>
        private string sEVSErrors = string.Empty;
        public string sOutData = "";
        public string sErrorData = "";
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;
        /// <summary>
        /// Set outside this file; when not null, ThreadInterface waits for this task to finish
        /// before building its result.
        /// </summary>
        public Task thrBackupEnum;

        /// <summary>
        /// Built in the constructor and used for profile reads and UI trace logging by every method
        /// here.
        /// </summary>
        private Util objUtil;
        /// <summary>The backup or restore sent to the service, and when, for its log once the result is in.</summary>
        private Client.Utility.GlobalOperation jobEngine;
        private DateTime jobStart;

        /// <summary>Writes the log of the job the service ran (ExecuteThread.Log.cs, apart from this file as it reaches the view models' WriteLog).</summary>
        partial void WriteJobLog(string errors);
        /// <summary>
        /// Read-only for the life of the instance, so cancelling it once affects every operation
        /// this instance runs afterward.
        /// </summary>
        private readonly CancellationTokenSource _cancelSource = new CancellationTokenSource();
        private readonly CancellationToken _cancelToken;

        /// <summary>
        /// Loads three resource strings that become the file and section arguments for
        /// ReadUserProfile, then builds objUtil from a fresh GlobalOperation's log and exe paths
        /// and the stripped profile name.
        /// </summary>
        public ExecuteThread()
        {
            this.IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            this.IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            this.ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            // A literal folder name, inserted between the base path and the user name in each
            // profile path.
            this.IBCOMMON = "IBCOMMON";
            this._cancelToken = this._cancelSource.Token;
            Client.Utility.GlobalOperation objEngine = new Client.Utility.GlobalOperation();
            this.objUtil = new IDComponent.Utility.Util(objEngine.sLogPath, objEngine.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// Runs synchronously on the caller's thread despite its name; for Backup and Restore it
        /// returns once the command has been sent, not when the job ends.
        /// </summary>
        private void LaunchThread(EVSOperations objExecute, Client.Utility.GlobalOperation objEngine, OperationTypes strucOptType, SearchMethods strucSearch, RenameDetail strucRename, bool otherRestore, object param = null)
        {
            try
            {
                // Resets the outcome before each run so the wait loop cannot see the previous
                // run's completion or errors.
                this.THREAD_ENGINE_COMPLETE = false;
                this.THREAD_ENGINE_ERROR = false;
                this.sEVSErrors = string.Empty;
                EVSGlobals EVSGlobal = new EVSGlobals();
                switch (objEngine.OpType)
                {
                    case "Backup":
                    case "Restore":
                        {
                            // Starts the TCP request only; completion is signalled later by
                            // Instance_MessageReceived or Instance_ServerStopped.
                            this.BackupThread(objEngine, otherRestore, param);
                            break;
                        }
                    default:
                        {
                            // When CancelSource is cancelled, the callback appends "3" to the
                            // terminate file at AppPath + ProfileName + sLocalTemp +
                            // sTerminateFile. A token that is already cancelled runs the callback
                            // straight away, and each call adds another registration.
                            this.RegisterCancellationEvents(() =>
                            {
                                IDComponent.Utility.SecureFile.AppendAllText(BriveDor.ViewModels.Utility.CurrentUserData.AppPath + BriveDor.ViewModels.Utility.CurrentUserData.ProfileName + objEngine.sLocalTemp + objEngine.sTerminateFile, "3");
                            });
                            this.ThreadMethod(objExecute, objEngine, strucOptType, strucSearch, strucRename, param);
                            break;
                        }
                }
                // Reads OPER_ABORT and OPER_CANCEL from a newly constructed EVSGlobals;
                // THREAD_ENGINE_STATUS is set to true only when both are false.
                if (!EVSGlobal.OPER_ABORT && !EVSGlobal.OPER_CANCEL)
                {
                    this.THREAD_ENGINE_STATUS = true;
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in ExecuteThread.LaunchThread - " + ex.ToString());
            }

        }
        /// <summary>
        /// Builds EVSAPIParameters from objEngine and the user details, runs EVS_API_EXECUTE,
        /// records the errors and always sets THREAD_ENGINE_COMPLETE before returning, including on
        /// exceptions, so the wait in ThreadInterface ends.
        /// </summary>
        private void ThreadMethod(EVSOperations objExecute, Client.Utility.GlobalOperation objEngine, OperationTypes strucOptType, SearchMethods strucSearch, RenameDetail strucRename, object param = null)
        {
            string timeStamp = "";
            string sAccountName = string.Empty;
            string sAccountPassword = string.Empty;
            string backupDestination = string.Empty;
            EVSGlobals EVSGlobal = new EVSGlobals();

            // Fills timeStamp through the ref argument; the value is later passed to
            // IntialiseEVSAPIParameters.
            Util.CreateTimeStampFile(ref timeStamp);
            this.sOutData = objEngine.sOutputLog;
            this.sErrorData = objEngine.sErrorLog;
            string m_sFlag = string.Empty;
            try
            {
                this.objUtil.ReadUserProfile(objEngine.sAppPath + this.IBCOMMON + "\\" + objEngine.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "MIRROR", ref m_sFlag);
                // Only the exact value "0" turns on bNoMirrorPath; an empty or missing MIRROR
                // entry leaves it false.
                if (m_sFlag == "0")
                    objEngine.bNoMirrorPath = true;
                else
                    objEngine.bNoMirrorPath = false;

                // Non-rsync users with a null or empty private key get "DEFAULTACCOUNT" written
                // back onto objEngine, so later calls also see the default.
                if (!Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    if (objEngine.sPvtKey == null || objEngine.sPvtKey == "")
                    {
                        objEngine.sPvtKey = "DEFAULTACCOUNT";
                    }
                }
                EVSGlobal.IDRIVEAPPLICATION = objEngine.nPortable;
                EVSGlobal.sPortablePath = objEngine.sPortablePath;

                //Here if good old ElmeRa user logs in , as the p2p path changes we need to revert that
                if (objUtil.IsSyncEnabled(objEngine.sUsername) && objEngine.nPortable == 2 && !strucOptType.getquotasize)
                {
                    sAccountName = Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername;
                    sAccountPassword = Client.Utility.UserDetails.GetUserDetailsObj().sSyncPassword;
                    EVSGlobal.sPortablePath = EVSGlobal.sPortablePath.Replace("\\" + Client.Utility.UserDetails.GetUserDetailsObj().sUsername + "\\", "\\" + Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername + "\\");
                    backupDestination = objEngine.sSourcePath.Replace("\\" + Client.Utility.UserDetails.GetUserDetailsObj().sUsername + "\\", "\\" + Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername + "\\");
                }
                else
                {
                    // In every other case the current user's credentials are used, and the source
                    // path is passed through unchanged.
                    sAccountName = BriveDor.ViewModels.Utility.CurrentUserData.Username;
                    sAccountPassword = BriveDor.ViewModels.Utility.CurrentUserData.Password;
                    backupDestination = objEngine.sSourcePath;
                }
                EVSAPIParameters evsOperations = new EVSAPIParameters();
                EVSGlobal.DeviceId = objEngine.deviceID;
                if (objEngine.bIsLocalBackup)
                    EVSGlobal.DeviceName = objEngine.deviceID;
                // Remains "0" unless app type 1 or 4 is working on trash (a trash search or
                // emptyTrash), in which case it is read from the profile; only "1" turns the
                // optimized flag on.
                string isOptimized = "0";
                // Check the new option selected for Optimize DB
                // Need to pass this to CLUEVSAPI
                if ((EVSGlobal.IDRIVEAPPLICATION == 1 || EVSGlobal.IDRIVEAPPLICATION == 4) && (strucSearch.Trash || strucOptType.emptyTrash))
                    this.objUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath() + this.IBCOMMON + "\\" + objEngine.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "IsOptimizedDB", ref isOptimized);

                evsOperations.IntialiseEVSAPIParameters(EVSGlobal, strucOptType, strucSearch, strucRename, sAccountName, sAccountPassword, objEngine.sTerminateFile, objEngine.sFilesFrom, backupDestination, objEngine.sOutputLog, objEngine.sErrorLog, objEngine.sCancelFile, objEngine.sArgsFile, objEngine.sDestPath, objEngine.sLocalTemp, "", sEVSErrors, objEngine.sPvtKey, objEngine.nTotRetryCount, objEngine.GetProxyStatus(), 0, false, timeStamp, "", objEngine.OpType, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser, objEngine.sPortNum, "", false, "0", objEngine.sSSLExeName, 0, objEngine.bIsLocalBackup, Util.CurrentUser(objEngine.sAppPath),
                    objEngine.org_loc_restore, UtilDedup.Instance.IsDedupServer, UtilDedup.Instance.IsDedupUser, objEngine.IsImpersonationRequired, false, "", false, isOptimized == "1" ? true : false, objEngine.IsLargeFileOperation);

                // On a dedup server the device name is overwritten with the device ID, after
                // initialisation has run.
                if (UtilDedup.Instance.IsDedupServer)
                    evsOperations.DeviceName = objEngine.deviceID;

                // With no device ID the plain overload is used; otherwise the device overload
                // receives both the device ID and the device name.
                if (objEngine.deviceID == string.Empty)
                {
                    // The return value maps straight onto THREAD_ENGINE_ERROR, and the call's
                    // error text is kept whichever way it goes.
                    if (objExecute.EVS_API_EXECUTE(evsOperations, false, param))
                    {
                        this.sEVSErrors = evsOperations.sErrors;
                        this.THREAD_ENGINE_ERROR = false;
                    }
                    else
                    {
                        this.sEVSErrors = evsOperations.sErrors;
                        this.THREAD_ENGINE_ERROR = true;
                    }
                    // A failed key verification, matched case-insensitively against the localized
                    // text or the fixed minimum-length message, reads StatusKey and writes a trace
                    // line; neither changes the result.
                    if (string.Equals(this.sEVSErrors, LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"), StringComparison.OrdinalIgnoreCase) || string.Equals(this.sEVSErrors, "private encryption key should have minimum 4 characters", StringComparison.OrdinalIgnoreCase))
                    {
                        string statusKey = string.Empty;
                        this.objUtil.ReadUserProfile(objEngine.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "StatusKey", ref statusKey);
                        this.objUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                    }

                    // Signals the waiting caller. STATUS is cleared here, but LaunchThread may set
                    // it again afterwards.
                    this.THREAD_ENGINE_COMPLETE = true;
                    this.THREAD_ENGINE_STATUS = false;

                }
                else
                {
                    if (objExecute.EVS_API_EXECUTE(evsOperations, string.Empty, objEngine.deviceID, string.Empty, evsOperations.DeviceName, false, param))
                    {
                        this.sEVSErrors = evsOperations.sErrors;
                        this.THREAD_ENGINE_ERROR = false;
                    }
                    else
                    {
                        this.sEVSErrors = evsOperations.sErrors;
                        this.THREAD_ENGINE_ERROR = true;
                    }
                    if (string.Equals(this.sEVSErrors, LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED"), StringComparison.OrdinalIgnoreCase) || string.Equals(this.sEVSErrors, "private encryption key should have minimum 4 characters", StringComparison.OrdinalIgnoreCase))
                    {
                        string statusKey = string.Empty;
                        this.objUtil.ReadUserProfile(objEngine.sLogPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "StatusKey", ref statusKey);
                        this.objUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                    }

                    this.THREAD_ENGINE_COMPLETE = true;
                    this.THREAD_ENGINE_STATUS = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as a failed but finished run, so the caller's wait
                // loop does not hang.
                this.objUtil.Write_UITrace("Error in ExecuteThread.ThreadMethod: " + ex.Message.ToString());
                this.THREAD_ENGINE_ERROR = true;
                this.THREAD_ENGINE_COMPLETE = true;
            }

        }
        /// <summary>
        /// Turns objEngine into a StructParams command and sends it to the service over TCP; the
        /// result arrives asynchronously through Instance_MessageReceived.
        /// </summary>
        private void BackupThread(Client.Utility.GlobalOperation objEngine, bool otherRestore, object param = null)
        {
            try
            {
                IDComponent.BackupRestore.Backup bkp = new IDComponent.BackupRestore.Backup();
                // Saved for WriteJobLog, which runs when the result message arrives.
                this.jobEngine = objEngine;
                this.jobStart = DateTime.Now;
                // The log is written from this job's output only: an earlier job's output is removed first.
                Util.DeleteFileEx(objEngine.sAppPath + objEngine.sLocalTemp + "\\" + objEngine.sOutputLog);

                new Util(objEngine.sLogPath, objEngine.sEXEPath);
                // A field-by-field copy of objEngine. Any field left out here never reaches the
                // command string built by CommandBuilder.
                GlobalType.StructParams structParams = new GlobalType.StructParams();
                structParams.deviceId = objEngine.deviceID;
                structParams.sUsername = objEngine.sUsername;
                structParams.sPassword = objEngine.sPassword;
                structParams.sPvtKey = objEngine.sPvtKey;
                structParams.sSourcePath = objEngine.sSourcePath;
                structParams.sDestination = objEngine.sDestPath;
                structParams.nRetryCnt = objEngine.nTotRetryCount;
                structParams.sCLUTempPath = objEngine.sLocalTemp;
                structParams.sOutputFile = objEngine.sOutputLog;
                structParams.sOpType = objEngine.OpType;
                structParams.OpName = objEngine.OpName;
                structParams.bProxy = objEngine.GetProxyStatus();
                structParams.sCLUCloseFile = objEngine.sTerminateFile;
                structParams.sAppDataPath = objEngine.sLogPath;
                structParams.sExePath = objEngine.sEXEPath;
                structParams.sVSSTemp = objEngine.sVSSTempPath;
                structParams.sBWFile = objEngine.sBWfile;
                // The "Id" resource is converted and then parsed as a 16-bit value; a value
                // short.Parse rejects throws, and the catch below marks the run as failed and
                // complete.
                structParams.nAppID = short.Parse(IDComponent.Utility.Util.ConvertToType("int16", IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id")));
                structParams.sPortablePath = objEngine.sPortablePath;
                structParams.sSessionFile = objEngine.sSessionFile;
                structParams.bRsync = Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser;
                structParams.sPortNum = UtilDedup.Instance.IsDedupServer ? "443" : objEngine.sPortNum;//if server is dedup then we connect to port 443 always
                structParams.sBksetFile = objEngine.sBkpsetFile;
                structParams.sCuttoffTime = "";
                structParams.sRestoreVersion = objEngine.sRestoreVersion;
                structParams.bIsLocalBackup = objEngine.bIsLocalBackup;
                structParams.bIsWimlibBackup = objEngine.bIsWimlibBackup;
                structParams.WimRestoreType = objEngine.WimRestoreType;
                structParams.Wim_Version = objEngine.Wim_Version;
                structParams.IsMappedDriveBackup = objEngine.IsMappedDriveBackup;
                structParams.IsMappedDriveRestore = objEngine.IsMappedDriveRestore;
                structParams.IsImpersonationRequired = objEngine.IsImpersonationRequired;
                structParams.sProfileUser = Util.CurrentUser(structParams.sAppDataPath);
                structParams.isTrashRestore = objEngine.isTrashRestore;
                structParams.IsSnapshotRestore = objEngine.IsSnapShotRestore;
                structParams.org_loc_restore = objEngine.org_loc_restore;
                // Worked out per user name, whereas the port choice above uses the global
                // IsDedupServer flag.
                structParams.IsDedupServer = UtilDedup.Instance.IsDedupServerUser(objEngine.sUsername);
                structParams.IsDedupUser = UtilDedup.Instance.IsDedupUser;
                structParams.DeviceName = objEngine.deviceID;
                structParams.bMultiEngine = objEngine.IsMultiEngineBackup; ;
                structParams.SystemVersionRestoreNumber = objEngine.SystemVersionRestoreNumber;
                structParams.IsNoStat = objEngine.IsNoStat;
                // For a snapshot restore, param must be a SnapshotDetail or the cast throws. Its
                // start and end dates go through DatetimeToLong and are sent as strings.
                if (param != null && structParams.IsSnapshotRestore)
                {
                    GlobalType.SnapshotDetail snapshotDetail = (GlobalType.SnapshotDetail)param;
                    structParams.StartDate = Convert.ToString(Util.DatetimeToLong(snapshotDetail.startDate));
                    structParams.EndDate = Convert.ToString(Util.DatetimeToLong(snapshotDetail.endDate));
                }

                // A fresh GlobalOperation whose sLogPath and sUsername, not objEngine's, locate
                // the profile read for ENCON below.
                Client.Utility.GlobalOperation objEngine_sub = new Client.Utility.GlobalOperation();
                string _sFlag = string.Empty;
                string sFlag = string.Empty;
                this.objUtil.ReadUserProfile(objEngine.sAppPath + this.IBCOMMON + "\\" + objEngine.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "MIRROR", ref _sFlag);
                if (_sFlag == "0")
                    structParams.bNoMirrorTrf = true;
                else
                    structParams.bNoMirrorTrf = false;

                // bRsyncEncStorage lives on the shared user-details object. It is true only for an
                // rsync user whose ENCON value is "1", and any other user resets it to false.
                if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    this.objUtil.ReadUserProfile(objEngine_sub.sLogPath + this.IBCOMMON + "\\" + objEngine_sub.sUsername + "\\", this.IBWINSERVERINI, this.ELMERAIDRIVE, "ENCON", ref sFlag);
                    if (sFlag == "1")
                        Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = true;
                    else
                        Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = false;

                    // Rsync users never run multi-engine, whatever objEngine asked for.
                    structParams.bMultiEngine = false;
                }
                else
                    Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = false;
                structParams.bRsyncEncStorage = Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage;

                // Final mirror choice: a restore to another location that is not a snapshot forces
                // true, and otherwise objEngine.bNoMirrorPath is used; a local backup then forces
                // false.
                if (otherRestore && !structParams.IsSnapshotRestore)
                    structParams.bNoMirrorTrf = true;
                else
                    structParams.bNoMirrorTrf = objEngine.bNoMirrorPath;

                if (structParams.bIsLocalBackup)
                {
                    structParams.bNoMirrorTrf = false;
                }

                structParams.sNoMirrorPath = objEngine.sNoMirrorPath;


                // Uses the same default-key rule as ThreadMethod, applied here because this path
                // does not pass through ThreadMethod.
                if (!structParams.bRsync)
                {
                    if (objEngine.sPvtKey == null || objEngine.sPvtKey == "")
                    {
                        objEngine.sPvtKey = "DEFAULTACCOUNT";
                    }
                }
                structParams.sPvtKey = objEngine.sPvtKey;
                // Looks up the set name from the user name and backup-set file; it is sent along
                // with the command.
                structParams.sBksetName = this.objUtil.GetBackupSetName(structParams.sUsername, structParams.sBksetFile);
                bkp.TotBackedupSize = 0;
                // The service answers with a BACKUP_RESTORE_RESULT (or stops); both end the wait.
                TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
                TCPClientWrapper.Instance.ServerStopped += Instance_ServerStopped;
                // Serialises the completed StructParams; it must run after every field above has
                // been set.
                CommandBuilder commandBuilder = new CommandBuilder(structParams);
                var command = commandBuilder.ToString();
                // Backup goes through TCPClientOperations, while both restore kinds go through
                // TCPClientWrapper. An OpType other than these two sends nothing.
                if (structParams.sOpType == "Backup")
                {
                    BriveDor.ViewModels.TCP.TCPClientOperations.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_BACKUP, command, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, structParams.sBksetName));
                }
                else if (structParams.sOpType == "Restore")
                {
                    if (!objEngine.IsVmRestore)
                        TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_RESTORE, command, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, structParams.sBksetName));
                    else
                        TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.VM_START_RESTORE, command, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, structParams.sBksetName));
                    // Cleared after sending, so the next restore on this objEngine is an ordinary
                    // one unless the flag is set again.
                    objEngine.IsVmRestore = false;
                }

            }
            catch (Exception ex)
            {
                // Stops the wait; the event subscriptions above may already have been added when
                // the exception occurs.
                this.objUtil.Write_UITrace("Error in ExecuteThread.BackupThread: " + ex.Message.ToString());
                this.THREAD_ENGINE_ERROR = true;
                this.THREAD_ENGINE_COMPLETE = true;
            }

        }

        /// <summary>
        /// Ends the wait when the service stops, leaving the error flag and text with their reset
        /// values, and removes itself from ServerStopped.
        /// </summary>
        private void Instance_ServerStopped(object sender, EventArgs e)
        {
            this.THREAD_ENGINE_COMPLETE = true;
            TCPClientWrapper.Instance.ServerStopped -= Instance_ServerStopped;
        }

        /// <summary>
        /// Ignores every message except a BackupRestoreResult, so the subscription stays in place
        /// until the result arrives.
        /// </summary>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            try
            {
                if (message.Type == MessageType.BACKUP_RESTORE_RESULT && message is BackupRestoreResult)
                {
                    BackupRestoreResult backupRestoreResult = message as BackupRestoreResult;
                    // A true Result is stored as an error, which makes ThreadInterface return
                    // false.
                    this.THREAD_ENGINE_ERROR = backupRestoreResult.Result;
                    // Runs before COMPLETE is set, so the job log is written before the waiting
                    // caller continues.
                    this.WriteJobLog(backupRestoreResult.Errors);
                    this.THREAD_ENGINE_COMPLETE = true;
                    TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
                    TCPServer.WriteLog("Execute Thread received backuprestoreresult");
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in ExecuteThread.Instance_MessageReceived: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Blocking entry point. sErrors is empty on success and holds the error text otherwise;
        /// after an exception it holds the full exception string.
        /// </summary>
        public bool ThreadInterface(Client.Utility.GlobalOperation objEngine, SearchMethods strucSearch, RenameDetail strucRename, ref string sErrors, bool otherRestore, object param = null)
        {
            string serverPortVal = string.Empty;
            OperationTypes strucOptType = new OperationTypes();
            // Default port for every user who is neither rsync nor private cloud.
            serverPortVal = "443";
            if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
            {
                objUtil.ReadUserProfile(objEngine.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "SSL_Enabled", ref serverPortVal);
                // Overwrites whatever was just read with "1", so the test below picks 443; 65367
                // is used only when sSSLExeName is null or empty.
                serverPortVal = "1";
                if (serverPortVal == "1" || serverPortVal == "")
                    serverPortVal = "443"; //changes for secure port
                else
                    serverPortVal = "65367";

                if (string.IsNullOrEmpty(objEngine.sSSLExeName))
                    serverPortVal = "65367";
            }
            // A private-cloud port from GetServerPortNumber replaces any value chosen above.
            if (Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud)
            {
                serverPortVal = this.objUtil.GetServerPortNumber(objEngine.sUsername);
            }

            // Stored on objEngine so ThreadMethod and BackupThread pick it up; BackupThread still
            // sends 443 on a dedup server.
            objEngine.sPortNum = serverPortVal;
            EVSOperations objExecute = new EVSOperations(objEngine.sLogPath, objEngine.sEXEPath, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser);
            // Relays the EVS object's auth-list output to this class's own AuthListOutputReceived
            // event while the operation runs.
            objExecute.AuthListOutputReceived += new EVSOperations.AuthListOutputHandler(this.objExecute_AuthListOutputReceived);
            try
            {
                // Fills strucOptType from OpType before LaunchThread passes it on.
                objExecute.InitializeOpStruct(objEngine.OpType, ref strucOptType);

                LaunchThread(objExecute, objEngine, strucOptType, strucSearch, strucRename, otherRestore, param);
                int iTimer = 0;
                // Polls the flag every 2 ms. iTimer wraps back to 0 every 20 rounds and has no
                // other effect.
                do
                {
                    iTimer++;
                    Thread.Sleep(2);
                    if (iTimer % 20 == 0)
                        iTimer = 0;
                } while (!this.THREAD_ENGINE_COMPLETE);

                // A new delegate to the same method matches the one added earlier, so this
                // unsubscribes it.
                objExecute.AuthListOutputReceived -= new EVSOperations.AuthListOutputHandler(this.objExecute_AuthListOutputReceived);

                // Waits for thrBackupEnum when it is set; the return value is not used.
                JoinBackupThread();

                // Success needs both a cleared error flag and empty error text; either one on its
                // own fails the call.
                if (this.THREAD_ENGINE_ERROR == false && this.sEVSErrors == "")
                {
                    sErrors = "";
                    return true;
                }
                else
                {
                    sErrors = this.sEVSErrors;
                    // Matches the fixed English text or the localized message, ignoring case, and
                    // logs the user off as account cancelled before returning false.
                    if (String.Compare(this.sEVSErrors, "account has been cancelled", true) == 0 || String.Compare(this.sEVSErrors, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_ACT_CANCELLED"), true) == 0)
                    {
                        Logout lgOut = new Logout();
                        lgOut.LogOffFromAccount(Logout.LogOffAccountReason.AccountCANCELLED);
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The full exception string goes back to the caller, while the trace keeps only
                // the message.
                sErrors = ex.ToString();
                this.objUtil.Write_UITrace("Error in ExecuteThread.ThreadInterface: " + ex.Message.ToString());
                return false;
            }

        }

        /// <summary>
        /// Works like ThreadInterface but waits without blocking a thread and returns a
        /// TaskResults; it does not wait on thrBackupEnum.
        /// </summary>
        public async Task<TaskResults> ThreadInterfaceAsync(Client.Utility.GlobalOperation objEngine, SearchMethods strucSearch, RenameDetail strucRename, bool otherRestore = false, object param = null)
        {
            OperationTypes strucOptType = new OperationTypes();
            string serverPortVal = "443";

            if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
            {
                // Port selection matches ThreadInterface, including the overwrite with "1" on the
                // next line.
                objUtil.ReadUserProfile(objEngine.sAppPath + this.IBCOMMON + "\\", this.IBWINIDRIVEINI, this.ELMERAIDRIVE, "SSL_Enabled", ref serverPortVal);
                serverPortVal = "1";

                if (serverPortVal == "1" || serverPortVal == "")
                    serverPortVal = "443"; //changes for secure port
                else
                    serverPortVal = "65367";

                if (string.IsNullOrEmpty(objEngine.sSSLExeName))
                    serverPortVal = "65367";
            }

            if (Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud)
            {
                serverPortVal = this.objUtil.GetServerPortNumber(objEngine.sUsername);
            }

            objEngine.sPortNum = serverPortVal;

            EVSOperations objExecute = new EVSOperations(objEngine.sLogPath, objEngine.sEXEPath, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser);
            objExecute.AuthListOutputReceived += new EVSOperations.AuthListOutputHandler(this.objExecute_AuthListOutputReceived);

            try
            {
                objExecute.InitializeOpStruct(objEngine.OpType, ref strucOptType);

                LaunchThread(objExecute, objEngine, strucOptType, strucSearch, strucRename, otherRestore, param);

                // Checks the flag every 25 ms until ThreadMethod, a TCP handler or a catch block
                // sets it.
                while (!this.THREAD_ENGINE_COMPLETE)
                {
                    await Task.Delay(25);
                }

                objExecute.AuthListOutputReceived -= new EVSOperations.AuthListOutputHandler(this.objExecute_AuthListOutputReceived);

                // On success errors is the empty string, since an empty sEVSErrors is a condition
                // for this branch.
                if (this.THREAD_ENGINE_ERROR == false && this.sEVSErrors == "")
                    return new TaskResults() { isExecuted = true, errors = this.sEVSErrors };
                else
                {
                    if (String.Compare(this.sEVSErrors, "account has been cancelled", true) == 0 || String.Compare(this.sEVSErrors, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_ACT_CANCELLED"), true) == 0)
                    {
                        Logout lgOut = new Logout();
                        lgOut.LogOffFromAccount(Logout.LogOffAccountReason.AccountCANCELLED);
                    }

                    return new TaskResults() { isExecuted = false, errors = this.sEVSErrors };
                }
            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in ExecuteThread.ThreadInterfaceAsync: " + ex.Message.ToString());
                // An exception gives isExecuted = false, with the full exception text as errors.
                return new TaskResults() { isExecuted = false, errors = ex.ToString() };
            }
        }
        public event AuthListOutputHandler AuthListOutputReceived;
        public delegate void AuthListOutputHandler(string authlist);
        /// <summary>
        /// Forwards each auth list to this class's subscribers; with none attached, the
        /// null-conditional call does nothing.
        /// </summary>
        public void objExecute_AuthListOutputReceived(string authlist)
        {
            AuthListOutputReceived?.Invoke(authlist);
        }

        /// <summary>
        /// Callbacks fire when CancelSource is cancelled, or straight away if it already has been.
        /// </summary>
        public void RegisterCancellationEvents(Action parameter)
        {
            this._cancelSource.Token.Register(parameter);
        }

        /// <summary>
        /// Returns true only after thrBackupEnum has been waited on. A null task gives false, and
        /// so does any exception from Wait, such as one for a faulted task.
        /// </summary>
        private bool JoinBackupThread()
        {
            try
            {
                if (this.thrBackupEnum != null)
                {
                    this.thrBackupEnum.Wait();
                    return true;
                }
                return false;
            }
            catch { return false; }
        }
    }
}
