/*
 * Runs one backup, restore or other EVS operation and reports success or failure to a caller that
 * waits for it. ThreadInterface and ThreadInterfaceAsync choose the port, create an EVSOperations
 * object and call LaunchThread, which branches on objEngine.OpType. Backup and Restore go to
 * BackupThread, which sends a command over TCP and returns at once; the TCP event handlers later
 * set the completion flag. Every other operation goes to ThreadMethod, which runs the EVS call on
 * the same thread and sets the flag itself. The volatile flags and sEVSErrors are the state these
 * paths share, and the callers poll the completion flag until it becomes true.
 */
using System;
using System.Threading;

namespace Client.ClientEVSOperations
{
    using Utility;

    /// <summary>
    /// LaunchThread resets the flags and the error text on each run, and both interface methods
    /// read them afterwards, so calls on one instance must not overlap or they will overwrite each
    /// other's result.
    /// </summary>
    public class ExecuteThread
    {

        /// <summary>
        /// When a caller sets this task, ThreadInterface waits on it through JoinBackupThread after
        /// the completion flag is raised. ThreadInterfaceAsync does not wait on it.
        /// </summary>
        public System.Threading.Tasks.Task thrBackupEnum;
        /// <summary>
        /// This is volatile because the TCP event handlers write it on other threads while
        /// ThreadInterface polls it. It is set to true at the end of ThreadMethod, in the catch
        /// blocks, when a BackupRestoreResult arrives, or when the TCP server stops.
        /// </summary>
        public volatile bool THREAD_ENGINE_COMPLETE;
        /// <summary>
        /// A value of true means the operation failed. For backup and restore it is copied from
        /// BackupRestoreResult.Result; for other operations it comes from the return value of
        /// EVS_API_EXECUTE.
        /// </summary>
        volatile bool THREAD_ENGINE_ERROR;
        /// <summary>
        /// LaunchThread sets this to true only when the operation was neither aborted nor
        /// cancelled, and ThreadMethod sets it back to false when it finishes.
        /// </summary>
        volatile bool THREAD_ENGINE_STATUS;
        /// <summary>
        /// The operation counts as a success only when this text is empty and THREAD_ENGINE_ERROR
        /// is false. Any non-empty text makes both interface methods report failure.
        /// </summary>
        string sEVSErrors = string.Empty;
        /// <summary>
        /// ThreadMethod copies the output and error log paths from objEngine into these fields. The
        /// backup and restore path leaves them unchanged.
        /// </summary>
        public string sOutData = "";
        public string sErrorData = "";
        /// <summary>
        /// Writes the UI trace and reads profile INI values. It is built once per instance from the
        /// default GlobalOperation paths and the current profile name.
        /// </summary>
        IDComponent.Utility.Util objUtil;

        /// <summary>
        /// This copy of the token is taken in the constructor. Registrations do not use it; they go
        /// through _cancelSource.Token directly.
        /// </summary>
        CancellationToken _cancelToken;

        /// <summary>
        /// Cancellation source for the operations started by this instance.
        /// </summary>
        public CancellationTokenSource CancelSource { get { return _cancelSource; } }
        /// <summary>
        /// Created once per instance. Cancelling it runs every callback added through
        /// RegisterCancellationEvents.
        /// </summary>
        CancellationTokenSource _cancelSource = new CancellationTokenSource();

        /// <summary>
        /// These hold the INI file names and section name looked up from resources. IBCOMMON is a
        /// fixed folder name that is joined into profile paths.
        /// </summary>
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        string IBCOMMON = string.Empty;

        public ExecuteThread()
        {
            // The resource lookups run before any operation, so later ReadUserProfile calls can
            // use these file and section names.
            IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = "IBCOMMON";

            _cancelToken = _cancelSource.Token;

            // A fresh GlobalOperation is created here only to supply the default log path and exe
            // path for the Util instance.
            GlobalOperation Instance = new GlobalOperation();
            
            // The profile name has its special characters stripped before it becomes part of the
            // Util instance.
            objUtil = new IDComponent.Utility.Util(Instance.sLogPath, Instance.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));
        }

        /// <summary>
        /// This runs on the caller's thread despite its name. It resets the shared state and then
        /// hands off either to BackupThread, which returns as soon as the request is sent, or to
        /// ThreadMethod, which returns only after the operation is done.
        /// </summary>
        private void LaunchThread(IDComponent.BackupRestore.EVSOperations objExecute, GlobalOperation objEngine,IDComponent.Utility.GlobalType.OperationTypes strucOptType,
                                IDComponent.Utility.GlobalType.SearchMethods strucSearch,
                                IDComponent.Utility.GlobalType.RenameDetail strucRename, bool otherRestore, object param = null)
        {
            try
            {
                // The reset has to come before the dispatch. Without it, a reused instance would
                // still hold the previous run's true completion flag, and the wait loop would end
                // at once.
                THREAD_ENGINE_COMPLETE = false;
                THREAD_ENGINE_ERROR = false;
                sEVSErrors = string.Empty;

                IDComponent.Utility.EVSGlobals Instance = new IDComponent.Utility.EVSGlobals();

                string OpType = objEngine.OpType;

                switch(OpType)
                {
                    // For backup and restore, completion is reported later by the TCP event
                    // handlers, not by this call.
                    case "Backup":
                    case "Restore":
                        BackupThread(objEngine,otherRestore, param);
                        break;
                    default:
                        // If CancelSource is cancelled, "3" is appended to the terminate file. Its
                        // path is built by plain string joining of app path, profile name, local
                        // temp and file name, so each part must already carry its separators.
                        RegisterCancellationEvents(() =>
                        {
                            IDComponent.Utility.SecureFile.AppendAllText(BriveDor.ViewModels.Utility.CurrentUserData.AppPath + BriveDor.ViewModels.Utility.CurrentUserData.ProfileName + objEngine.sLocalTemp + objEngine.sTerminateFile, "3");
                        });
                        ThreadMethod(objExecute,objEngine, strucOptType, strucSearch, strucRename, param);
                        break;
                }


                // The EVSGlobals instance created above supplies the abort and cancel flags.
                // THREAD_ENGINE_STATUS becomes true only when neither flag is set.
                if ((!Instance.OPER_ABORT) && (!Instance.OPER_CANCEL))
                {
                    THREAD_ENGINE_STATUS = true;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only traced here. The flags keep whatever values the callee left
                // in them.
                objUtil.Write_UITrace("Error in ExecuteThread.LaunchThread - " + ex.ToString());
            }
        }
        /// <summary>
        /// This runs a non-backup EVS operation to completion. It resolves credentials and paths,
        /// fills EVSAPIParameters, calls EVS_API_EXECUTE with or without a device ID, copies the
        /// error text into sEVSErrors and raises the completion flag on every path, including the
        /// catch block.
        /// </summary>
        private void ThreadMethod(IDComponent.BackupRestore.EVSOperations objExecute,GlobalOperation objEngine,IDComponent.Utility.GlobalType.OperationTypes strucOptType,
                                IDComponent.Utility.GlobalType.SearchMethods strucSearch,
                                IDComponent.Utility.GlobalType.RenameDetail strucRename, object param = null)
        {
            string maxThreadCount = "";

            string sUsername = string.Empty;
            string sPassword = string.Empty; 
            string sSource = string.Empty;
            string sAccIsEncrypted = string.Empty;
            IDComponent.Utility.EVSGlobals Instance = new IDComponent.Utility.EVSGlobals();

            // CreateTimeStampFile fills maxThreadCount through ref, and the value is passed on to
            // the EVS parameters below.
            IDComponent.Utility.Util.CreateTimeStampFile(ref maxThreadCount);

            sOutData = objEngine.sOutputLog;
            sErrorData = objEngine.sErrorLog;

            try
            {
                // The MIRROR value is read from the user's server INI. Only "0" sets
                // bNoMirrorPath; any other value, including an empty one, clears it.
                objUtil.ReadUserProfile(objEngine.sAppPath + IBCOMMON + "\\" + objEngine.sUsername + "\\",IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref sAccIsEncrypted);

                if (sAccIsEncrypted == "0")
                {
                    objEngine.bNoMirrorPath = true;
                }
                else
                {
                    objEngine.bNoMirrorPath = false;
                }


                /* IS RSYNC USER */
                if (!Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    // Users who are not rsync users and have a null or empty private key are given
                    // the literal key "DEFAULTACCOUNT". Rsync users keep their key as it is.
                    if ((objEngine.sPvtKey == null) || (objEngine.sPvtKey == ""))
                    {
                        objEngine.sPvtKey = "DEFAULTACCOUNT";
                    }
                }

                Instance.IDRIVEAPPLICATION = objEngine.nPortable;
                Instance.sPortablePath = objEngine.sPortablePath;

                if (objUtil.IsSyncEnabled(objEngine.sUsername) && objEngine.nPortable == 2)
                {
                    if(strucOptType.getquotasize == false)
                    {
                        sUsername = Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername;
                        sPassword = Client.Utility.UserDetails.GetUserDetailsObj().sSyncPassword;
                        Instance.sPortablePath = Instance.sPortablePath.Replace("\\" + Client.Utility.UserDetails.GetUserDetailsObj().sUsername + "\\", "\\" + Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername + "\\");
                        sSource = objEngine.sSourcePath.Replace("\\" + Client.Utility.UserDetails.GetUserDetailsObj().sUsername + "\\", "\\" + Client.Utility.UserDetails.GetUserDetailsObj().sSyncUsername + "\\");
                    }
                    else
                    {
                        // Quota-size queries keep the current user's credentials and the original
                        // source path, even when sync is enabled.
                        sUsername = BriveDor.ViewModels.Utility.CurrentUserData.Username;
                        sPassword = BriveDor.ViewModels.Utility.CurrentUserData.Password;
                        sSource = objEngine.sSourcePath;
                    }
                }
                else
                {
                    sUsername = BriveDor.ViewModels.Utility.CurrentUserData.Username;
                    sPassword = BriveDor.ViewModels.Utility.CurrentUserData.Password;
                    sSource = objEngine.sSourcePath;
                }
                IDComponent.Utility.EVSAPIParameters parameters = new IDComponent.Utility.EVSAPIParameters();

                Instance.DeviceId = objEngine.deviceID;
                // For a local backup, the device ID also serves as the device name.
                if(objEngine.bIsLocalBackup)
                  Instance.DeviceName = objEngine.deviceID;

                // The default is "0". The IsOptimizedDB value is read only when IDRIVEAPPLICATION
                // is 1 or 4 and the operation is a trash search or an empty-trash request. This
                // read uses GetLocalPath rather than sAppPath as its base folder.
                string isDBOptimized = "0";
                if (Instance.IDRIVEAPPLICATION == 1 || Instance.IDRIVEAPPLICATION == 4)
                {
                    if (strucSearch.Trash || strucOptType.emptyTrash)
                    {
                        objUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath() + IBCOMMON + "\\" + objEngine.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IsOptimizedDB", ref isDBOptimized);
                    }
                }

                // The arguments are positional, so their order must match the
                // IntialiseEVSAPIParameters signature exactly. Inserting or moving an argument
                // shifts every value after it.
                parameters.IntialiseEVSAPIParameters(Instance, strucOptType, strucSearch, strucRename,
                                                     sUsername, sPassword, objEngine.sTerminateFile,
                                                     objEngine.sFilesFrom, sSource,
                                                     objEngine.sOutputLog, objEngine.sErrorLog, objEngine.sCancelFile,
                                                     objEngine.sArgsFile, objEngine.sDestPath, objEngine.sLocalTemp,
                                                                    "", sEVSErrors, objEngine.sPvtKey, objEngine.nTotRetryCount, objEngine.GetProxyStatus(),
                                                                0, false, maxThreadCount, "", objEngine.OpType, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser, objEngine.sPortNum, "", false, "0", objEngine.sSSLExeName, 0, objEngine.bIsLocalBackup, 
                                                                IDComponent.Utility.Util.CurrentUser(objEngine.sAppPath), objEngine.org_loc_restore, IDComponent.Utility.UtilDedup.Instance.IsDedupServer, IDComponent.Utility.UtilDedup.Instance.IsDedupUser, objEngine.IsImpersonationRequired,
                                                                false,"",false, isDBOptimized == "1" ? true: false, objEngine.IsLargeFileOperation);

                // On a dedup server, the device name set by the initialiser is replaced by the
                // device ID.
                if (IDComponent.Utility.UtilDedup.Instance.IsDedupServer)
                {
                    parameters.DeviceName = objEngine.deviceID;
                }

                // An empty device ID selects the overload that takes no device. Otherwise the
                // device overload receives both the ID and parameters.DeviceName. Either way, the
                // error text is taken from parameters.sErrors after the call.
                if (objEngine.deviceID == string.Empty)
                {
                    if (objExecute.EVS_API_EXECUTE(parameters, false, param))
                    {
                        sEVSErrors = parameters.sErrors;

                        THREAD_ENGINE_ERROR = false;
                    }
                    else
                    {
                        sEVSErrors = parameters.sErrors;
                        THREAD_ENGINE_ERROR = true;
                    }

                    // When the error text matches the encryption-key verification failure or the
                    // minimum-length key message, StatusKey is read from the common INI and a
                    // trace line is written.
                    if (sEVSErrors.ToLower() == IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED") || sEVSErrors.ToLower() == "private encryption key should have minimum 4 characters")
                    {
                        string sStatusKey = string.Empty;

                        objUtil.ReadUserProfile(objEngine.sLogPath + IBCOMMON + "\\" ,IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref sStatusKey);
                       
                        objUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                    }

                    // Completion is raised only after sEVSErrors and the error flag are set,
                    // because the polling loop reads both as soon as it sees this flag.
                    THREAD_ENGINE_COMPLETE = true;
                    THREAD_ENGINE_STATUS = false;
                    return;
                }
                else
                {
                    if (objExecute.EVS_API_EXECUTE(parameters, string.Empty, objEngine.deviceID, string.Empty, parameters.DeviceName, false, param))
                    {
                        sEVSErrors = parameters.sErrors;

                        THREAD_ENGINE_ERROR = false;
                    }
                    else
                    {
                        sEVSErrors = parameters.sErrors;
                        THREAD_ENGINE_ERROR = true;
                    }

                    if (sEVSErrors.ToLower() == IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("EVS_LOGIN_ERR_ENC_V_FAILED") || sEVSErrors.ToLower() == "private encryption key should have minimum 4 characters")
                    {
                        string sStatusKey = string.Empty;

                        objUtil.ReadUserProfile(objEngine.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref sStatusKey);
                        
                        objUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                    }

                    THREAD_ENGINE_COMPLETE = true;
                    THREAD_ENGINE_STATUS = false;
                    return;

                }


            }
            catch (Exception execp)
            {
                // Both flags are set here so that the caller's wait loop ends and reports failure
                // instead of waiting forever.
                objUtil.Write_UITrace("Error in ExecuteThread.ThreadMethod: " + execp.Message.ToString());
                THREAD_ENGINE_ERROR = true;
                THREAD_ENGINE_COMPLETE = true;

            }
        }

        /// <summary>
        /// This copies objEngine settings into StructParams, serialises them with CommandBuilder
        /// and sends the resulting command over TCP. It returns without waiting; the result arrives
        /// later through Instance_MessageReceived or Instance_ServerStopped.
        /// </summary>
        private void BackupThread(GlobalOperation objEngine, bool otherRestore, object param = null)
        {
            try
            {
                IDComponent.BackupRestore.Backup objBackup = new IDComponent.BackupRestore.Backup();
                new IDComponent.Utility.Util(objEngine.sLogPath, objEngine.sEXEPath);
                IDComponent.Utility.GlobalType.StructParams objParams;
                objParams = new IDComponent.Utility.GlobalType.StructParams();
                objParams.deviceId = objEngine.deviceID;

                objParams.sUsername = objEngine.sUsername;
                objParams.sPassword = objEngine.sPassword;
                objParams.sPvtKey = objEngine.sPvtKey;
                objParams.sSourcePath = objEngine.sSourcePath;

                objParams.sDestination = objEngine.sDestPath;
                objParams.nRetryCnt = objEngine.nTotRetryCount;
                objParams.sCLUTempPath = objEngine.sLocalTemp;
                objParams.sOpType = objEngine.OpType;
                objParams.OpName = objEngine.OpName;
                objParams.bProxy = objEngine.GetProxyStatus();
                objParams.sCLUCloseFile = objEngine.sTerminateFile;
                objParams.sAppDataPath = objEngine.sLogPath;
                objParams.sExePath = objEngine.sEXEPath;
                objParams.sVSSTemp = objEngine.sVSSTempPath;
                objParams.sBWFile = objEngine.sBWfile;
                // The resource "Id" is converted and parsed as Int16. A non-numeric value throws
                // here, and the catch below then marks the run as complete with an error.
                objParams.nAppID = Int16.Parse(IDComponent.Utility.Util.ConvertToType("int16", IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id")));
                objParams.sPortablePath = objEngine.sPortablePath;
                objParams.sSessionFile = objEngine.sSessionFile;
                objParams.bRsync = Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser;
                // Dedup servers always use port "443". Everyone else uses the port chosen earlier
                // in ThreadInterface.
                objParams.sPortNum = IDComponent.Utility.UtilDedup.Instance.IsDedupServer ? "443" : objEngine.sPortNum;
                objParams.sBksetFile = objEngine.sBkpsetFile;
                objParams.sCuttoffTime = "";

                objParams.sRestoreVersion = objEngine.sRestoreVersion;
                objParams.bIsLocalBackup = objEngine.bIsLocalBackup;
                objParams.bIsWimlibBackup = objEngine.bIsWimlibBackup;
                objParams.WimRestoreType = objEngine.WimRestoreType;
                objParams.Wim_Version = objEngine.Wim_Version;
                objParams.IsMappedDriveBackup = objEngine.IsMappedDriveBackup;
                objParams.IsMappedDriveRestore = objEngine.IsMappedDriveRestore;
                objParams.IsImpersonationRequired = objEngine.IsImpersonationRequired;
                objParams.sProfileUser = IDComponent.Utility.Util.CurrentUser(objParams.sAppDataPath);
                objParams.isTrashRestore = objEngine.isTrashRestore;
                objParams.IsSnapshotRestore = objEngine.IsSnapShotRestore;
                objParams.org_loc_restore = objEngine.org_loc_restore;
                // This flag uses the per-user dedup server check, whereas ThreadMethod uses the
                // global IsDedupServer flag.
                objParams.IsDedupServer = IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(objEngine.sUsername);
                objParams.IsDedupUser = IDComponent.Utility.UtilDedup.Instance.IsDedupUser;
                objParams.DeviceName = objEngine.deviceID;
                objParams.bMultiEngine = objEngine.IsMultiEngineBackup;
                objParams.SystemVersionRestoreNumber = objEngine.SystemVersionRestoreNumber;
                objParams.IsNoStat = objEngine.IsNoStat;

                // For a snapshot restore, param must be a SnapshotDetail; any other type throws an
                // InvalidCastException, which the catch handles. Its start and end dates are sent
                // as long values in string form.
                if (param != null && objParams.IsSnapshotRestore)
                {
                    IDComponent.Utility.GlobalType.SnapshotDetail objSnap = (IDComponent.Utility.GlobalType.SnapshotDetail)param;
                    objParams.StartDate = Convert.ToString(IDComponent.Utility.Util.DatetimeToLong(objSnap.startDate));
                    objParams.EndDate = Convert.ToString(IDComponent.Utility.Util.DatetimeToLong(objSnap.endDate));
                }

                // A fresh GlobalOperation supplies the default log path and user name for the
                // ENCON read below.
                GlobalOperation objEngineIns = new GlobalOperation();

                string sInProgress = string.Empty;
                string sAccIsEncrypted = string.Empty;
                string sIsWorkSpace = string.Empty;

                objUtil.ReadUserProfile(objEngine.sAppPath + IBCOMMON + "\\" + objEngine.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref sAccIsEncrypted);

                if (sAccIsEncrypted == "0")
                {
                    objParams.bNoMirrorTrf = true;
                }
                else
                {
                    objParams.bNoMirrorTrf = false;
                }
                // For rsync users, ENCON "1" sets bRsyncEncStorage on the shared user details
                // object and any other value clears it; multi-engine is also turned off for them.
                // Other users always have the flag cleared. The value is then copied into
                // objParams.
                if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
                {
                    objUtil.ReadUserProfile(objEngineIns.sLogPath + IBCOMMON + "\\" + objEngineIns.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ENCON", ref sIsWorkSpace);
                    if (sIsWorkSpace == "1")
                    {
                        Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = true;
                    }
                    else
                    {
                        Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = false;
                    }
                    objParams.bMultiEngine = false;
                }
                else
                {
                    Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage = false;
                }
                objParams.bRsyncEncStorage = Client.Utility.UserDetails.GetUserDetailsObj().bRsyncEncStorage;

                // The final bNoMirrorTrf is set here. A restore to another location that is not a
                // snapshot restore gives true; otherwise it takes objEngine.bNoMirrorPath. A local
                // backup then forces it to false. For example, otherRestore = true with
                // bIsLocalBackup = true ends as false.
                if (otherRestore && !objParams.IsSnapshotRestore)
                {
                    objParams.bNoMirrorTrf = true;

                }
                else
                {
                    objParams.bNoMirrorTrf = objEngine.bNoMirrorPath;
                }
                if (objParams.bIsLocalBackup)
                {
                    objParams.bNoMirrorTrf = false;
                }
                objParams.sNoMirrorPath = objEngine.sNoMirrorPath;

                /* IS RSYNC USER */
                if (!objParams.bRsync)
                {
                    if ((objEngine.sPvtKey == null) || (objEngine.sPvtKey == ""))
                    {
                        objEngine.sPvtKey = "DEFAULTACCOUNT";
                    }
                }

                objParams.sPvtKey = objEngine.sPvtKey;
                objParams.sBksetName = objUtil.GetBackupSetName(objParams.sUsername, objParams.sBksetFile);

                objBackup.TotBackedupSize = 0;
                // The command text built from objParams is the whole payload of the TCP message
                // sent below.
                sInProgress = (new IDComponent.Utility.CommandBuilder(objParams)).ToString();
                // The handlers are subscribed before sending, so a reply that arrives quickly is
                // not missed.
                IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
                IDComponent.TCP.TCPClientWrapper.Instance.ServerStopped += Instance_ServerStopped;

                // A backup is sent through TCPClientOperations, while a restore goes straight to
                // TCPClientWrapper. VM restores send VMBrowse instead of RestoreFromLocation, and
                // IsVmRestore is cleared afterwards, so the next restore on the same objEngine is
                // a normal one unless the flag is set again.
                if (objParams.sOpType == "Backup")
                {
                    BriveDor.ViewModels.TCP.TCPClientOperations.Instance.SendMessage(new IDComponent.TCP.ApplicationCommand("MAINUI", IDComponent.TCP.ApplicationCommands.Backup, sInProgress, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, objParams.sBksetName));
                }
                else if (objParams.sOpType == "Restore")
                {
                    if (objEngine.IsVmRestore == false)
                    {
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.ApplicationCommand("MAINUI", IDComponent.TCP.ApplicationCommands.RestoreFromLocation, sInProgress, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, objParams.sBksetName));
                    }
                    else
                    {
                        IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.ApplicationCommand("MAINUI", IDComponent.TCP.ApplicationCommands.VMBrowse, sInProgress, System.Diagnostics.Process.GetCurrentProcess().Id, Environment.UserName, objParams.sBksetName));
                    }

                    objEngine.IsVmRestore = false;
                }
            }
            catch (Exception execp)
            {
                objUtil.Write_UITrace("Error in ExecuteThread.BackupThread: " + execp.Message.ToString());
                // Both flags are set so the waiting caller stops and reports failure.
                THREAD_ENGINE_ERROR = true;
                THREAD_ENGINE_COMPLETE = true;
            }

        }
        /// <summary>
        /// THREAD_ENGINE_ERROR and sEVSErrors are left as they are, so after the reset in
        /// LaunchThread a stop alone ends the wait with a success result. The handler removes
        /// itself.
        /// </summary>
        void Instance_ServerStopped(object sender, EventArgs e)
        {
            THREAD_ENGINE_COMPLETE = true;
            IDComponent.TCP.TCPClientWrapper.Instance.ServerStopped -= Instance_ServerStopped;
        }

        /// <summary>
        /// Only a Response that is a BackupRestoreResult ends the wait. Any other message is
        /// ignored, and the handler stays subscribed.
        /// </summary>
        void Instance_MessageReceived(object sender, IDComponent.TCP.TCPMessage message)
        {
            try
            {
                if ((message.Type == IDComponent.TCP.MessageType.Response) && (message is IDComponent.TCP.BackupRestoreResult))
                {
                    IDComponent.TCP.BackupRestoreResult e = (message as IDComponent.TCP.BackupRestoreResult);
                    // Result is copied straight into the error flag, so a Result of true is
                    // reported as a failure.
                    THREAD_ENGINE_ERROR = e.Result;
                    THREAD_ENGINE_COMPLETE = true;
                    // The handler unsubscribes itself, so later results from the shared TCP
                    // wrapper do not change this instance.
                    IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
                    IDComponent.TCP.TCPServer.WriteLog("Execute Thread received backuprestoreresult");
                }
            }
            catch (Exception e)
            {
                objUtil.Write_UITrace("Error in ExecuteThread.Instance_MessageReceived: " + e.Message.ToString());
            }
            
        }

        /// <summary>
        /// This is the blocking entry point. It chooses the port, runs the operation through
        /// LaunchThread and polls every 2 ms until the completion flag is set, which blocks the
        /// calling thread. It returns true with an empty sErrors only when the error flag is false
        /// and no error text was collected; otherwise it returns false with the error text.
        /// </summary>
        public bool ThreadInterface(GlobalOperation objEngine, IDComponent.Utility.GlobalType.SearchMethods strucSearch, IDComponent.Utility.GlobalType.RenameDetail strucRename, ref string sErrors, bool otherRestore, object param = null)
        {
            IDComponent.Utility.GlobalType.OperationTypes strucOptType;
            strucOptType = new IDComponent.Utility.GlobalType.OperationTypes();


            // The default port is "443". With the current assignments, rsync users also end on
            // "443", unless sSSLExeName is null or empty, which selects "65367". Private cloud
            // users take the per-user port from GetServerPortNumber instead. The result is stored
            // in objEngine.sPortNum, where ThreadMethod and BackupThread read it.
            string sPort = string.Empty;
            sPort = "443";
            if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
            {
                objUtil.ReadUserProfile(objEngine.sAppPath + IBCOMMON + "\\" , IBWINIDRIVEINI, ELMERAIDRIVE, "SSL_Enabled", ref sPort);
                sPort = "1";
                if (sPort == "1" || sPort == "")
                {
                    sPort = "443";
                }
                else
                {
                    sPort = "65367";

                }

                if (objEngine.sSSLExeName == "" || objEngine.sSSLExeName == null)
                {
                    sPort = "65367";
                }
            }

            if (Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud)
            {
                sPort = objUtil.GetServerPortNumber(objEngine.sUsername);
            }
            objEngine.sPortNum = sPort;

            IDComponent.BackupRestore.EVSOperations objExecute = new IDComponent.BackupRestore.EVSOperations(objEngine.sLogPath, objEngine.sEXEPath, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser);

            // Auth list output from this EVSOperations object is forwarded to this instance's
            // subscribers until the operation finishes.
            objExecute.AuthListOutputReceived += objExecute_AuthListOutputReceived;

            try
            {
                objExecute.InitializeOpStruct(objEngine.OpType, ref strucOptType);
                LaunchThread(objExecute,objEngine, strucOptType, strucSearch, strucRename, otherRestore, param);
                int nCount = 0;
                // The loop ends only when some path sets THREAD_ENGINE_COMPLETE, either a catch
                // block, the end of ThreadMethod or a TCP event.
                do
                {
                    nCount++;
                    Thread.Sleep(2);
                    if (nCount % 20 == 0)
                    {
                        nCount = 0;
                    }
                } while (THREAD_ENGINE_COMPLETE == false);

                objExecute.AuthListOutputReceived -= objExecute_AuthListOutputReceived;

                // The wait on thrBackupEnum happens only after completion, so a background task
                // set by the caller is finished before the result is read.
                JoinBackupThread();

                if (THREAD_ENGINE_ERROR == false && sEVSErrors == "")
                {
                    sErrors = "";
                    return true;
                }
                else
                {
                    sErrors = sEVSErrors;
                    // When the error matches the account-cancelled text, compared
                    // case-insensitively against the literal and the localized message, the user
                    // is logged off. The method still returns false.
                    if (String.Compare(sEVSErrors,"account has been cancelled",true) == 0 || String.Compare(sEVSErrors, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_ACT_CANCELLED"),true) == 0)
                    {
                        var Logout = new BriveDor.ViewModels.LoginProcess.Logout();
                        Logout.LogOffFromAccount(BriveDor.ViewModels.LoginProcess.Logout.LogOffAccountReason.AccountCANCELLED);
                    }
                    return false;
                }
            }
            catch (Exception evsExcp)
            {
                // For an exception, the full exception text is returned through sErrors, while
                // only the message goes to the trace.
                sErrors = evsExcp.ToString();
                objUtil.Write_UITrace("Error in ExecuteThread.ThreadInterface: " + evsExcp.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// This is the non-blocking form of ThreadInterface. It uses the same port choice and
        /// result rules, but awaits 25 ms delays between checks and does not wait on thrBackupEnum.
        /// LaunchThread runs before the first await, so a non-backup operation completes on the
        /// caller's thread before this method yields.
        /// </summary>
        public async System.Threading.Tasks.Task<TaskResults> ThreadInterfaceAsync(GlobalOperation objEngine, IDComponent.Utility.GlobalType.SearchMethods strucSearch, IDComponent.Utility.GlobalType.RenameDetail strucRename, bool otherRestore, object param = null)
        {
            TaskResults returnType;

            IDComponent.Utility.GlobalType.OperationTypes strucOptType;
            strucOptType = new IDComponent.Utility.GlobalType.OperationTypes();


            string sPort = string.Empty;
            sPort = "443";
            if (Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser)
            {
                
                objUtil.ReadUserProfile(objEngine.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SSL_Enabled", ref sPort);
                sPort = "1";
                if (sPort == "1" || sPort == "")
                {
                    sPort = "443";
                }
                else
                {
                    sPort = "65367";

                }

                if (objEngine.sSSLExeName == "" || objEngine.sSSLExeName == null)
                {
                    sPort = "65367";
                }
            }

            if (Client.Utility.UserDetails.GetUserDetailsObj().bPrivateCloud)
            {
                sPort = objUtil.GetServerPortNumber(objEngine.sUsername);
            }
            objEngine.sPortNum = sPort;

            IDComponent.BackupRestore.EVSOperations objExecute = new IDComponent.BackupRestore.EVSOperations(objEngine.sLogPath, objEngine.sEXEPath, Client.Utility.UserDetails.GetUserDetailsObj().bIsRsyncUser);

            objExecute.AuthListOutputReceived += objExecute_AuthListOutputReceived;

            try
            {
                objExecute.InitializeOpStruct(objEngine.OpType, ref strucOptType);
                LaunchThread(objExecute, objEngine, strucOptType, strucSearch, strucRename, otherRestore, param);

                while (THREAD_ENGINE_COMPLETE == false)
                {
                    await System.Threading.Tasks.Task.Delay(25);
                }
                objExecute.AuthListOutputReceived -= objExecute_AuthListOutputReceived;


                if (THREAD_ENGINE_ERROR == false && sEVSErrors == "")
                {
                    // On success the error text is empty, since success requires sEVSErrors to be
                    // "".
                    returnType.isExecuted = true;
                    returnType.errors = sEVSErrors;
                    return returnType;
                }
                else
                {
                    returnType.isExecuted = false;
                    returnType.errors = sEVSErrors;
                    // The account-cancelled check and logoff work the same way as in
                    // ThreadInterface.
                    if (String.Compare(sEVSErrors, "account has been cancelled", true) == 0 || String.Compare(sEVSErrors, IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_ACT_CANCELLED"), true) == 0)
                    {
                        var Logout = new BriveDor.ViewModels.LoginProcess.Logout();
                        Logout.LogOffFromAccount(BriveDor.ViewModels.LoginProcess.Logout.LogOffAccountReason.AccountCANCELLED);
                    }
                    return returnType;
                }
            }
            catch (Exception evsExcp)
            {
                returnType.isExecuted = false;
                // For an exception, the errors field carries the full exception text.
                returnType.errors = evsExcp.ToString();
                objUtil.Write_UITrace("Error in ExecuteThread.ThreadInterfaceAsync: " + evsExcp.Message.ToString());
                return returnType;
            }
        }

        #region EventHandlers

        /// <summary>
        /// Subscribers receive the auth list text forwarded from the current EVSOperations object.
        /// </summary>
        public event AuthListOutputHandler AuthListOutputReceived;
        public delegate void AuthListOutputHandler(string authlist);

        /// <summary>
        /// The null-conditional invoke makes forwarding a no-op when nothing is subscribed.
        /// </summary>
        public void objExecute_AuthListOutputReceived(string authlist)
        {
            AuthListOutputReceived?.Invoke(authlist);
        }

        #endregion

        /// <summary>
        /// If the source is already cancelled, the callback runs at once on this thread. Each call
        /// adds another registration that is never removed, so one cancellation runs every callback
        /// registered on this instance.
        /// </summary>
        public void RegisterCancellationEvents(Action parameter)
        {
            _cancelSource.Token.Register(parameter);
        }

        /// <summary>
        /// This returns true after waiting for a non-null thrBackupEnum. It returns false when
        /// there is no task, or when Wait throws because the task faulted or was cancelled.
        /// </summary>
        private bool JoinBackupThread()
        {
            try
            {
                if (thrBackupEnum != null)
                {
                    thrBackupEnum.Wait();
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
