/*
 * Hosts the background Windows service: Main guards a single instance with a global mutex and
 * hands control to the service runtime, the constructor loads resources and arms a trace-size
 * timer, and OnStart resolves the shared static paths before starting each worker. Each worker,
 * such as database replication, reset checks, TCP messaging, CDP, enumeration, scheduled backup
 * and auto-update, runs only when its Disable flag in the common INI is not "1", mostly on its own
 * thread. The scheduler loop waits on schCheckNow, which a client's CHECKSCHTIME command sets.
 * OnStop and OnShutdown record whether a backup was running before messaging stops.
 */
using IDComponent.Deduplication.DBReplication;
using IDComponent.Impersonation;
using IDComponent.Scheduler;
using IDComponent.Utility;
using BrimeRel.RemoteManage;
using RemoteManagement;
using RemoteManageUtil = RemoteManagement.RemoteManageUtil;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppResource = IDComponent.AppResource;
using Connect = IDComponent.Connect;
using Deduplication = IDComponent.Deduplication;
using MFTEnumeration = IDComponent.MFTEnumeration;
using TCP = IDComponent.TCP;
using Utility = IDComponent.Utility;

namespace BrimeRel
{
    /// <summary>
    /// A ServiceBase subclass; per-run state lives in static fields filled by Main and OnStart, so
    /// the helper threads started there all read the same paths.
    /// </summary>
    class IDBgLauncher : ServiceBase
    {
        /// <summary>
        /// Used by Main with command 0, which hides the process's main window when it has one.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Exe folder and data folder, set in OnStart from GetExePath and GetAppDataPath and read
        /// by every worker and timer; until then they are null.
        /// </summary>
        private static string ExePath;
        private static string localPath;
        private static string guid = String.Empty;
        /// <summary>
        /// Read from the "Id" resource in Main and appended to the instance mutex name and to the
        /// background-program mutex prefix in StartBackup.
        /// </summary>
        private static string APPLICATIONID = String.Empty;
        /// <summary>
        /// Created in OnStart; StartBackup returns at once while it is still null.
        /// </summary>
        private static SchBackup objScheduler = null;
        /// <summary>
        /// Filled only by the Instance getter; Main constructs its own object directly.
        /// </summary>
        private static IDBgLauncher instance = null;

        /// <summary>
        /// Resource names read in the constructor; INI paths below are built from localPath +
        /// IBCOMMON + "\" with IBWINIDRIVEINI for common settings or IBWINSERVERINI in a user's
        /// folder.
        /// </summary>
        private string IBCOMMON = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private ServiceUtil objSerUtil;
        private IDComponent.NamedPipes.FileWriterPipeServer fwServer;
        /// <summary>
        /// Created in OnStart before the CDP threads that use it.
        /// </summary>
        private CDPUtil objCdpUtil;
        /// <summary>
        /// Kept in fields so the timers stay referenced and keep firing.
        /// </summary>
        private System.Threading.Timer timer_ServiceLog;
        private System.Threading.Timer timer_TraceFileSizeMonitor;
        private System.Threading.Timer timerAutoUpdateCheck;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Runs before OnStart; resources must be loaded first because every GetResource call below
        /// depends on them.
        /// </summary>
        private IDBgLauncher()
        {
            AppResource.ResourceDictionary.Resources.LoadResources(1);
            var role = Connect.ProcessRole.Service;
            bool signatureValidationEnabled = true;
            Utility.Util apiTrustUtil = new Utility.Util(Utility.Util.GetAppDataPath(), string.Empty);
            // The trust cache is set up for the service role with signature validation on before
            // anything else uses the API.
            Connect.ApiTrustCache.Initialize(role, signatureValidationEnabled, null, apiTrustUtil);
            // InitializeComponent sets a fixed ServiceName, which the next line replaces with the
            // "ServiceName" resource.
            this.InitializeComponent();
            this.ServiceName = AppResource.ResourceDictionary.Resources.GetResource("ServiceName");
            objSerUtil = new ServiceUtil();
            // Without this flag the runtime never calls OnSessionChange.
            CanHandleSessionChangeEvent = true;
            CanStop = true;
            CanShutdown = true;
            IBCOMMON = (String)AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            ELMERAIDRIVE = (String)AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINIDRIVEINI = (String)AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            IBWINSERVERINI = (String)AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");

            AutoResetEvent autoEvent = new AutoResetEvent(false);
            // First tick and period are both 900000 ms (15 minutes).
            timer_TraceFileSizeMonitor = new System.Threading.Timer(new TimerCallback(timer_TraceFileSizeMonitor_Elapsed), autoEvent, 900000, 900000);
        }

        /// <summary>
        /// Removes oversized per-profile trace files; localPath is set by OnStart, which normally
        /// runs long before the first tick.
        /// </summary>
        private void timer_TraceFileSizeMonitor_Elapsed(Object state)
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                // Keys are profile names; each profile's Tracefile.txt sits in its own folder
                // under IBCOMMON.
                Dictionary<string, string> objLoggedInUserProfileDict = objUtil.GetLoggedInProfileUsers();
                string strNames = "Active ProfileNames : " + System.Environment.NewLine;
                foreach (string sprofile in objLoggedInUserProfileDict.Keys)
                {
                    string strFilePath = localPath + IBCOMMON +"\\"+ sprofile + "\\Tracefile.txt";
                    if (File.Exists(strFilePath))
                    {
                        FileInfo info = new FileInfo(strFilePath);
                        long size = info.Length;
                        string KeepTrace = string.Empty;
                        // KeepTrace is read per file from the common INI; "1" keeps every trace
                        // file regardless of size.
                        objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "KeepTrace", ref KeepTrace);
                        // The limit is 5 × 1024 × 1000 = 5,120,000 bytes; a 6,000,000-byte file is
                        // deleted unless KeepTrace is "1".
                        if (size > 5 * 1024 * 1000) //5MB
                        {
                            if (KeepTrace != "1")
                                Utility.Util.DeleteFileEx(localPath + IBCOMMON + "\\" + sprofile + "\\Tracefile.txt");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Timer callback every 10800000 ms (3 hours) that writes a "Serv_on" marker to the service
        /// trace; failures are ignored.
        /// </summary>
        private void WriteServiceStatus(Object StateObj)
        {
            try
            {
                new Utility.Util(localPath, ExePath).WriteServiceTrace("Serv_on");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a marker to the service trace on logoff and logon; other session events only
        /// reach the base class.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try 
            {

                base.OnSessionChange(changeDescription);
                Utility.Util objUtil = new Utility.Util(localPath, ExePath);
                if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
                {
                    objUtil.Write_Trace("If your machine is windows 10 & Fast startup is enabled in power settins,your backups will run when you turnon your machine");
                    objUtil.WriteServiceTrace("Ses_logoff");
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogon)
                    objUtil.WriteServiceTrace("Ses_logoon");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Before the machine stops, records in the user's server profile whether a backup for the
        /// configured user and profile was running, as "1" or "0".
        /// </summary>
        protected override void OnShutdown()
        {
            try
            {
                Utility.Util objUtil = new Utility.Util(localPath, ExePath);
                string strUserName = "";
                string sAppUser = "";
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sAppUser);
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
                if (TCP.ServerOperationsManager.Instance.IsBackupRunning(strUserName, sAppUser, "backup"))
                    objUtil.WriteUserServerProfile("ISBACKUPRUNNING", "1", strUserName);
                else
                    objUtil.WriteUserServerProfile("ISBACKUPRUNNING", "0", strUserName);
                objUtil.Write_Trace("Machine ShuttingDown.");
                // Status 501 is passed to the operations manager before the shutdown marker is
                // written.
                TCP.ServerOperationsManager.Instance.ChangeBackupStatus(501);
                //New info to mark that ,service is stopped due to the machine shutdown
                objUtil.WriteServiceTrace("Sys_shutdn");
                // Gives the writes and status change above five seconds before the base shutdown
                // runs.
                Thread.Sleep(5000);
                base.OnShutdown();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on its own thread from OnStart; handlers are attached before Start, so no message
        /// arrives unhandled. Handlers run in the order attached, with OnClientCommand last.
        /// </summary>
        private void CreateClient()
        {
            try
            {
                // Commands go to one ApplicationCommandRunner; a second, separate instance handles
                // the message event.
                IDComponent.TCPIP.Instance.ApplicationCommandProcessor = new ApplicationCommandRunner(localPath, ExePath).Run;
                IDComponent.TCPIP.Instance.MessageReceived += new AdvMonitor(localPath, ExePath).OnClientRequest;
                IDComponent.TCPIP.Instance.MessageReceived += new ApplicationCommandRunner(localPath, ExePath).OnClientRequest;
                IDComponent.TCPIP.Instance.MessageReceived += OnClientCommand;
                IDComponent.TCPIP.Instance.Start();
            }
            catch (Exception Ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in CreateClient->" + Ex.ToString());
            }
        }

        /// <summary>Wakes the scheduler loop (StartBackup) to read the schedule now.</summary>
        private static readonly AutoResetEvent schCheckNow = new AutoResetEvent(false);

        /// <summary>
        /// A tray's "Check for latest version" (updateManager CHECK) runs the update check; a saved
        /// schedule (CHECKSCHTIME) has the scheduler loop read the schedule now.
        /// </summary>
        private void OnClientCommand(object sender, TCP.TCPMessage message)
        {
            // Anything that is not a TCPCommand is ignored. The update check is queued on the
            // thread pool so the TCP thread is not held, and is dropped when autoUpdateManager is
            // null. Several CHECKSCHTIME sets before the loop waits count as one wake-up of the
            // AutoResetEvent.
            TCP.TCPCommand command = message as TCP.TCPCommand;
            if (command != null && command.Command == TCP.Commands.updateManager && command.Contents == "CHECK" && autoUpdateManager != null)
                ThreadPool.QueueUserWorkItem(_ => autoUpdateManager.CheckNow());
            else if (command != null && command.Command == TCP.Commands.CHECKSCHTIME)
                schCheckNow.Set();
        }

        /// <summary>
        /// On OS major version 6 or later this is the common application data folder plus
        /// ELMERAIDRIVE and a trailing backslash; on older systems the exe folder. An exception
        /// gives an empty string.
        /// </summary>
        private String GetAppDataPath()
        {
            string sAppPath = "";
            try
            {
                if (Environment.OSVersion.Version.Major > 5)
                {
                    sAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ELMERAIDRIVE + "\\";
                }
                else
                {
                    sAppPath = GetExePath();
                }
                return sAppPath;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Folder of the running module with a trailing backslash, e.g. a module at C:\App\svc.exe
        /// gives C:\App\. When no backslash is found after the first character the result is a
        /// single backslash; an exception leaves the value built so far.
        /// </summary>
        private string GetExePath()
        {
            string sExePath = string.Empty;
            try
            {
                string sServiceExeName = objSerUtil.GetWindowModuleFileName();
                if (sServiceExeName.LastIndexOf("\\") > 0)
                    sExePath = sServiceExeName.Substring(0, sServiceExeName.LastIndexOf("\\"));
                if (!sExePath.EndsWith("\\"))
                    sExePath += "\\";
            }
            catch (Exception ex)
            {
            }
            return sExePath;
        }

        /// <summary>
        /// Service entry point; steps run in order on the service-control thread, and most workers
        /// start on their own threads so this method can return. An exception not caught by an
        /// inner block ends start-up at that point and is written to the trace and the event log.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Set first so every Util call made below runs in service context.
            Utility.Util.IsElevatedServiceContext = true;
            try
            {
                bool isCleanUidFromRegistry = false;
                guid = "BrimeRel";
                // Paths are resolved before any Util or worker is created, since they all read
                // these statics; the replication manager gets ExePath before any replication
                // thread runs.
                ExePath = GetExePath();
                DbReplicationManager.ManagerObj.ExePath = ExePath;
                localPath = GetAppDataPath();
                Utility.Util objUtil = new Utility.Util(localPath, ExePath);
                // The named pipe server starts early, before the workers below.
                StartNamedPipeServers();
                // Assistant providers are registered here, before StartAICDPBackup reads the
                // registered provider names.
                Utility.AiAssistantProviderBootstrapper.RegisterAll();
                Utility.Util.SyncBackwardCompatibility(objUtil);

                // An argument containing "cleanuidfromregistry" in any case, e.g.
                // "/CleanUidFromRegistry", sets the flag later passed to StartWebManagement;
                // arguments that are empty after trimming slashes are skipped.
                if (args != null && args.Length > 0 && args[0] != null)
                {
                    try
                    {
                        objUtil.Write_Trace("Args Received : " + args[0].ToString());
                        foreach (var val in args) 
                        {
                            if (val != null && !string.IsNullOrEmpty(val.Trim('/')))
                            {
                                if (val.ToLowerInvariant().Contains("cleanuidfromregistry")) 
                                {
                                    objUtil.Write_Trace("CleanUidFromRegistry Received");
                                    isCleanUidFromRegistry = true;  
                                }                            
                            }
                        }  
                    }
                    catch(Exception ex)
                    {

                    }
                }
                // The data folder path is stored in two files in the exe folder, one in Unicode
                // and one in ASCII.
                objUtil.File_WriteAppend(ExePath, "IBLocalAppPath.txt", localPath, false, false, 0, Encoding.Unicode, false);
                objUtil.File_WriteAppend(ExePath, "IBLocalService.txt", localPath, false, false, 0, Encoding.ASCII, false);
                try 
                {
                    // Registers the BriveDor4974 URL protocol so its links open id_win.exe with
                    // /WebLaunch; it runs as a task, so OnStart does not wait for it and the catch
                    // below sees only errors from starting the task.
                    Task.Run(() =>
                    {
                        Utility.Util.WriteIntoRegistry("HKEY_CLASSES_ROOT", "BriveDor4974", "", "URL:BriveDor Protocol", "string");
                        Utility.Util.WriteIntoRegistry("HKEY_CLASSES_ROOT", "BriveDor4974", "URL Protocol", "", "string");
                        Utility.Util.WriteIntoRegistry("HKEY_CLASSES_ROOT", "BriveDor4974\\DefaultIcon", "", Path.Combine(ExePath , "id_win.exe"), "string");
                        Utility.Util.WriteIntoRegistry("HKEY_CLASSES_ROOT", "BriveDor4974\\shell\\open\\command", "", Path.Combine(ExePath, "id_win.exe /WebLaunch"), "string");
                    });
                }
                catch(Exception ex)
                {
                    objUtil.Write_Trace("Error in writing BriveDor4974 to registry:"+ex.Message);
                }
                // Both objects must exist before the scheduler and CDP threads below are started.
                objScheduler = new SchBackup(localPath, ExePath);
                objCdpUtil = new CDPUtil(localPath, ExePath);

                string sDisableDBReplication = string.Empty;
                // Each Disable value is read from the common INI, traced, and the worker starts
                // only when it is not exactly "1"; an empty or missing value leaves the worker on.
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableDBReplicationThread", ref sDisableDBReplication);
                objUtil.Write_Trace("DisableDBReplicationThread: " + sDisableDBReplication);
                if (sDisableDBReplication != "1")
                {
                    string sResetDb = string.Empty;
                    string sDbUserName = string.Empty;
                    objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sDbUserName);
                    // ResetDb is read from the server INI in the configured user's folder; "1"
                    // resets the database once and is set back to "0" right after the reset thread
                    // starts, otherwise a sync check runs.
                    objUtil.ReadUserProfile(localPath + IBCOMMON + "\\" + sDbUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ResetDb", ref sResetDb);
                    if (sResetDb == "1")
                    {
                        new Thread(() => DbReplicationManager.ManagerObj.PerformOperation(ServerDbOperations.DBReset)).Start();
                        objUtil.WriteUserProfile(localPath + IBCOMMON + "\\" + sDbUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ResetDb", "0");
                    }
                    else 
                    {
                        new Thread(() => DbReplicationManager.ManagerObj.PerformOperation(ServerDbOperations.CheckSync)).Start();
                    }
                }
                string sCheckForDbReset = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableCheckForDbResetThread", ref sCheckForDbReset);
                objUtil.Write_Trace("DisableCheckForDbResetThread: " + sCheckForDbReset);
                if (sCheckForDbReset != "1")
                {
                    // Runs the reset-date loop on its own thread; CheckForDbReset never returns on
                    // its own.
                    Thread objCheckSyncThread = new Thread(() => CheckForDbReset(objUtil));
                    objCheckSyncThread.Start();
                }
                string sDisableServer = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableTCPThread", ref sDisableServer);
                objUtil.Write_Trace("DisableTCPThread: " + sDisableServer);
                if (sDisableServer != "1")
                {
                    // TCP messaging starts on its own thread so OnStart does not wait for the
                    // server to come up.
                    Thread objCreateClientThrd = new Thread(CreateClient);
                    objCreateClientThrd.Start();
                }
                string sDisableCDP = string.Empty;
                try
                {
                    objUtil.WriteServiceTrace("Ser_started");
                    objUtil.Write_Trace("On Service Start calling RefreshCDPDictionary");
                    // RefreshCDPDictionary runs only when CDP is not disabled; the flag is read
                    // again further down before the CDP threads start.
                    objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableCDPThread", ref sDisableCDP);
                    objUtil.Write_Trace("DisableCDPThread: " + sDisableCDP);
                    if (sDisableCDP != "1")
                        Utility.CDP.CDPBkpsetUtil.Instance.RefreshCDPDictionary();
                    System.Threading.TimerCallback tcb = this.WriteServiceStatus;
                    // Heartbeat timer: first tick and period are 10800000 ms (3 hours).
                    timer_ServiceLog = new System.Threading.Timer(tcb, string.Empty, 10800000, 10800000);
                }
                catch
                {
                }

                // Starts the STOPEXE helper; errors are swallowed so start-up continues.
                StartKillSystemProcess();

                string sMaxSizeLimit = string.Empty;
                string sMinSizeLimit = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MAXSIZELIMIT", ref sMaxSizeLimit);
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MINSIZELIMIT", ref sMinSizeLimit);
                // MAXSIZELIMIT and MINSIZELIMIT get defaults only when empty, so values already
                // set are kept.
                if (string.IsNullOrEmpty(sMaxSizeLimit))
                {
                    objUtil.WriteUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MAXSIZELIMIT", "4294967296");
                }
                if (string.IsNullOrEmpty(sMinSizeLimit))
                {
                    objUtil.WriteUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MINSIZELIMIT", "1000000");
                }
                string sDisableEnum = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableEnumThread", ref sDisableEnum);
                objUtil.Write_Trace("DisableEnumThread: " + sDisableEnum);
                if (sDisableEnum != "1")
                {
                    // Enumeration of all backup sets runs on its own thread.
                    Thread STartEnumThread = new Thread(StartEnumeration);
                    STartEnumThread.Start();
                }
                string sDisableInFinder = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableLastIndexFinderThread", ref sDisableInFinder);
                objUtil.Write_Trace("DisableLastIndexFinderThread: " + sDisableInFinder);
                if (sDisableInFinder != "1")
                {
                    // Compares the server's last index time with the stored one on its own thread.
                    Thread StartgetLastIndexnum = new Thread(GetLastIndexAndSave);
                    StartgetLastIndexnum.Start();
                }
                string sDisableVerifyThread = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableBackupsetVerifyThread", ref sDisableVerifyThread);
                objUtil.Write_Trace("DisableBackupsetVerifyThread: " + sDisableVerifyThread);
                if (sDisableVerifyThread != "1")
                {
                    // Verifies default-set selections for dedup-server users on its own thread.
                    Thread verifyThread = new Thread(VerifySelectionForAllUsersThreadProc);
                    verifyThread.Start();
                }
                string sDisableBackup = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableBackupThread", ref sDisableBackup);
                objUtil.Write_Trace("DisableBackupThread: " + sDisableBackup);
                if (sDisableBackup != "1")
                {
                    // Starts the scheduler loop, StartBackup, with the guid set above.
                    StartBackUpThread(guid);
                }
                string sDisableOpenFileBackup = string.Empty;
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableOpenFileBackupThread", ref sDisableOpenFileBackup);
                objUtil.Write_Trace("DisableOpenFileBackupThread: " + sDisableOpenFileBackup);
                if (sDisableOpenFileBackup != "1")
                {
                    // StartOpenFileBackupThread runs StartVSS on this thread, so OnStart waits for
                    // it to return.
                    StartOpenFileBackupThread();
                }
                // Re-reads DisableCDPThread so a value changed since the first read is honoured.
                objUtil.ReadUserProfile(localPath + IBCOMMON+"\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableCDPThread", ref sDisableCDP);
                objUtil.Write_Trace("DisableCDPThread: " + sDisableCDP);
                if (sDisableCDP != "1")
                {
                    // The watcher setup runs on this thread and also sets the CDP interval, which
                    // must be in place before the polling threads start. A dedup server gets
                    // watchers but no backup loops.
                    StartCDPWatcherThread();
                    if (!Utility.UtilDedup.Instance.IsDedupServer)
                        StartCDPThread(guid, objScheduler);
                }
                string sDisableAppbkp = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableUtilityBackupThread", ref sDisableAppbkp);
                objUtil.Write_Trace("DisableUtilityBackupThread: " + sDisableAppbkp);
                if (sDisableAppbkp != "1")
                {
                    // Utility backup runs on its own thread.
                    StartUtiltiyBackupThread(guid);
                }
                string sDisableThumbBkp = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableThumbBackupThread", ref sDisableThumbBkp);
                objUtil.Write_Trace("DisableThumbBackupThread: " + sDisableThumbBkp);
                if (sDisableThumbBkp != "1")
                {
                    StartThumbBackupThread(guid);
                }
                string sDisableAutoSync = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAutoSyncThread", ref sDisableAutoSync);
                objUtil.Write_Trace("DisableAutoSyncThread: " + sDisableAutoSync);
                if (sDisableAutoSync != "1")
                {
                    // The auto-sync flag starts StartAutoCleanup on its own thread.
                    StartAutoSyncThread(guid);
                }
                string sAdvBkpThread = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAdvanceBackupThread", ref sAdvBkpThread);
                objUtil.Write_Trace("DisableAdvanceBackupThread: " + sAdvBkpThread);
                if (sAdvBkpThread != "1")
                {
                    // AdvMonitor.StartMonitorAdv runs on this thread.
                    StartAdvanceBackupMonitorThread();
                }
                string sDisableWebManagement = string.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableWebManagementThread", ref sDisableWebManagement);
                objUtil.Write_Trace("DisableWebManagementThread: " + sDisableWebManagement);
                if (sDisableWebManagement != "1")
                {
                    // Sets the device UUID, cleaning it from the registry when the start argument
                    // asked for it, starts cloud management and launches user programs.
                    StartWebManagement(isCleanUidFromRegistry);
                }
                try 
                {
                    // The VerifySSLCertificates value is written as 0 only when it does not exist
                    // yet, so an existing value is never changed; registry errors are ignored.
                    if (Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Wow6432Node\\VMware, Inc.\\VMware Virtual Disk Development Kit", "VerifySSLCertificates") == null)
                    {
                        Utility.Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Wow6432Node\\VMware, Inc.\\VMware Virtual Disk Development Kit", "VerifySSLCertificates", "0", "DWORD");
                    }
                }
                catch
                {
                    
                }

                try
                {
                    // The PowerShell execution policy is set to RemoteSigned only when no policy
                    // value exists; registry errors are ignored.
                    if (Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\PowerShell\\1\\ShellIds\\Microsoft.PowerShell", "ExecutionPolicy") == null)
                    {
                        Utility.Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\PowerShell\\1\\ShellIds\\Microsoft.PowerShell", "ExecutionPolicy", "RemoteSigned", "string");
                    }
                }
                catch 
                {

                }

                // Throttling applies only when the OS major version is at least 6 and the minor
                // version at least 2.
                if (Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor >= 2)
                {
                    string sCPUThrottle = "";
                    objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CPUTHROTTLE", ref sCPUThrottle);
                    // A set CPUTHROTTLE value is applied to this process (empty name) and to
                    // id_lutil; an empty value is replaced with "100" and nothing is throttled
                    // this run. A non-numeric value makes Convert.ToInt32 throw into the outer
                    // catch, which skips every later start-up step.
                    if (!String.IsNullOrEmpty(sCPUThrottle))
                    {
                        ThrottleCPUUsage.ThrottleProcessCPU(Convert.ToInt32(sCPUThrottle), "");
                        ThrottleCPUUsage.ThrottleProcessCPU(Convert.ToInt32(sCPUThrottle), "id_lutil");
                    }
                    else
                    {
                        objUtil.WriteUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CPUTHROTTLE", "100");
                    }
                }
                try 
                {
                    // Launches a helper to delete the auto-update scheduled task; its errors are
                    // logged here and start-up continues.
                    DeleteAutoUpdateTaskScheduler(objUtil);                
                }
                catch(Exception ex)
                {
                    objUtil.Write_Trace("Error while calling DeleteAutoUpdateTaskScheduler: " + ex.Message);
                }
                string _isAutoUpdateEnabled = String.Empty;
                objUtil.ReadUserProfile(localPath + "IBCOMMON\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAutoUpdateThread", ref _isAutoUpdateEnabled);
                objUtil.Write_Trace("DisableAutoUpdateThread: " + _isAutoUpdateEnabled);
                // The manager is created only when auto-update is enabled; otherwise the field
                // stays null, which OnClientCommand and OnStop check.
                if (_isAutoUpdateEnabled != "1")
                {
                    autoUpdateManager = new AutoUpdateManager(localPath, ExePath);
                    autoUpdateManager.Start();
                }
                // IsVirtualMachine is written as "1" only on a virtual machine and is not reset
                // here otherwise.
                if (objUtil.IsVirtualMachine())
                {
                    objUtil.Write_Trace("Application is running on a Virtual Machine");
                    objUtil.WriteUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "IsVirtualMachine", "1");
                }
                else
                {
                    objUtil.Write_Trace("Application is running on a non Virtual Machine");
                }
                try
                {
                    // Runs last: turns a log left "In Progress" by an interrupted session into
                    // failure records in the daily log.
                    CheckTheOperationStatusAndUpdateTheFile(objUtil);
                }
                catch(Exception ex)
                {
                    objUtil.Write_Trace("Error while calling CheckAndDelete: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions the inner blocks did not catch; the remaining steps
                // are skipped.
                IDLogger.WriteTrace(ex.ToString());
                objSerUtil.WriteEntryToEventLog(ex.ToString());
            }

        }

        /// <summary>
        /// A failure to start the pipe server is logged and OnStart continues without it.
        /// </summary>
        private void StartNamedPipeServers()
        {
            try
            {
                fwServer = new IDComponent.NamedPipes.FileWriterPipeServer(localPath, ExePath);
                fwServer.Start();
            }
            catch (Exception ex)
            {
                IDComponent.Utility.IDLogger.WriteTrace("Error in StartNamedPipeServers: " + ex.Message);
            }
        }
        /// <summary>
        /// Looks at the newest file in the current user's Session\LOGXML folder and continues only
        /// when it is CurrIntBackup.xml, CurrIntRestore.xml or CurrSchBackup.xml. Its "In Progress"
        /// status values become "Failure", then the records are appended to the daily file named
        /// month-day-year.xml, or the document is saved as that daily file, and the source is
        /// deleted either way.
        /// </summary>
        private void CheckTheOperationStatusAndUpdateTheFile(Utility.Util objUtil)
        {
            try
            {
                string sCurrUser = Utility.Util.CurrentUser(localPath);
                
                
                string folderPath = localPath + IBCOMMON + "\\" + sCurrUser + "\\Session\\LOGXML\\";

                
                // An empty folder leaves latestFile null and a missing one makes GetFiles throw;
                // both end in the catch below with a trace line.
                FileInfo latestFile = Directory.GetFiles(folderPath)
                                .Select(f => new FileInfo(f))
                                .OrderByDescending(f => f.LastWriteTime) 
                                .FirstOrDefault();

                string sourceFilePath = "";

                string destinationFile = System.DateTime.Now.ToString("MM-dd-yyyy") + ".xml";

                string destinationFilePath = Path.Combine(folderPath, destinationFile);


                // Any other newest file leaves sourceFilePath empty, so the File.Exists check
                // returns early.
                if (latestFile.Name == "CurrIntBackup.xml" ||
                    latestFile.Name == "CurrIntRestore.xml" ||
                    latestFile.Name == "CurrSchBackup.xml")
                {
                    sourceFilePath = latestFile.FullName;
                }

                if (!File.Exists(sourceFilePath))
                {
                    objUtil.Write_Trace("Source file not found.");
                    return;
                }

                XDocument xmlDoc;

                // Read with FileShare.Read, and the stream is closed before the file is deleted
                // further down.
                using (var fs = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    xmlDoc = XDocument.Load(fs);
                }

                List<XElement> recordsToAppend = xmlDoc.Root
                   ?.Elements("record")
                   .ToList();

                if (recordsToAppend != null)
                {
                    foreach (var record in recordsToAppend)
                    {
                        var statusNode = record.Element("status");

                        // The compare ignores case and surrounding spaces, so " in progress " also
                        // becomes "Failure".
                        if (statusNode != null && statusNode.Value.Trim()
                            .Equals("In Progress", StringComparison.OrdinalIgnoreCase))
                        {
                            statusNode.Value = "Failure";
                        }
                    }
                }

                if (File.Exists(destinationFilePath))
                {
                    objUtil.Write_Trace("Daily file exists. Appending updated records...");

                    XDocument daily;

                    using (var fs = new FileStream(destinationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        daily = XDocument.Load(fs);
                    }                   

                    // Records that already have a parent in xmlDoc are copied into the daily
                    // document, which is then rewritten whole with FileMode.Create.
                    daily.Root?.Add(recordsToAppend);

                    using (var fs = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        daily.Save(fs);
                    }                 
                    // The source is deleted only after the daily file has been written.
                    File.Delete(sourceFilePath);
                }
                else
                {
                    using (var fs = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        xmlDoc.Save(fs);
                    }

                    File.Delete(sourceFilePath);

                    objUtil.Write_Trace("File renamed to: " + destinationFile + " with updated status.");
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in CheckTheOperationStatusAndUpdateTheFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts id_healthcheck.exe from the exe folder with delete_scheduleforautoupdate and does
        /// not wait for it to exit; start errors are logged.
        /// </summary>
        private void DeleteAutoUpdateTaskScheduler(Utility.Util objUtil)
        {
            try
            {
                Process healthcheckprocess = new Process();
                ProcessStartInfo healthcheckprocessinfo = new ProcessStartInfo();
                healthcheckprocessinfo.FileName = Utility.Util.FixPath(ExePath + "id_healthcheck.exe");
                string exearg = "delete_scheduleforautoupdate";
                healthcheckprocessinfo.Arguments = exearg;
                healthcheckprocess.StartInfo = healthcheckprocessinfo;
                try
                {
                    healthcheckprocess.Start();                
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error while starting id_healthCheck process: " + ex.Message);
                }
            }
            catch(Exception ex)
            {
                objUtil.Write_Trace("Error in DeleteAutoUpdateTaskScheduler: " + ex.Message);
            }
        }

        /// <summary>
        /// Each pass reads the configured user's DbResetTime, sleeps until that date, resets the
        /// database and writes the next date a week ahead. An exception inside a pass is logged and
        /// followed by a ten-minute wait, and the loop goes on.
        /// </summary>
        private void CheckForDbReset(Utility.Util objUtil)
        {
            try
            {
                string UserName = string.Empty;
                string sProfileName = string.Empty;
                string dbResetTimeVal = string.Empty;
                while (true)
                {
                    UserName = string.Empty;
                    sProfileName = string.Empty;
                    dbResetTimeVal = String.Empty;
                    try
                    {
                        // The user is read on every pass, so a change of configured user is seen
                        // on the next one.
                        objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sProfileName);
                        objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref UserName);
                        objUtil.ReadUserProfile(localPath + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DbResetTime", ref dbResetTimeVal);
                        objUtil.Write_Trace("CheckForDbReset Info: DbResetTimeKey: " + dbResetTimeVal);
                        long outVal;
                        // DbResetTime may hold a number, which LongtoDatetime turns into a date
                        // and ToFormattedString back into text for the parse below; a number that
                        // gives no date becomes empty and fails the parse.
                        if (Int64.TryParse(dbResetTimeVal, out outVal))
                        {
                            DateTime? RetDatetTime = Utility.Util.LongtoDatetime(dbResetTimeVal);
                            dbResetTimeVal = RetDatetTime == null ? string.Empty : Convert.ToDateTime(RetDatetTime).ToFormattedString();
                        }
                        DateTime dbResetDateTime;
                        if (DateTime.TryParse(dbResetTimeVal, out dbResetDateTime))
                        {
                            // The wait is counted from today's midnight, not from now: a reset
                            // date two days after today gives 2 × 86,400,000 = 172,800,000 ms. A
                            // date of today or earlier gives no wait, so the reset runs at once.
                            int millisecDiff = (int)(dbResetDateTime - DateTime.Now.Date).TotalMilliseconds;
                            if (millisecDiff > 0)
                            {
                                Thread.Sleep(millisecDiff);
                            }
                            DbReplicationManager.ManagerObj.PerformOperation(ServerDbOperations.DBReset);
                        }
                        else
                        {
                            // An unreadable date waits ten minutes (600000 ms), and the next line
                            // then writes a fresh date, so the following pass can parse it.
                            objUtil.Write_Trace("CheckForDbReset Error: Failed to read date/time. Waiting for 10 mins.");
                            Thread.Sleep(600000);
                        }
                        // Called after every pass that does not throw, whether or not a reset ran.
                        SetResetDbTimeInIni(objUtil, localPath + IBCOMMON + "\\" + UserName + "\\");
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_Trace("CheckForDbReset Exception:  " + ex.Message);
                        Thread.Sleep(600000);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("CheckForDbReset Error:  " + ex.Message);
            }
        }

        /// <summary>
        /// The localPath parameter is the user's folder and hides the static field. The next reset
        /// is set to midnight seven days from now and stored in numeric form through
        /// DatetimeToLong.
        /// </summary>
        private void SetResetDbTimeInIni(IDComponent.Utility.Util objUtil, string localPath)
        {
            DateTime sDbResetDate;
            var dt = DateTime.Now;
            var newdate = dt.AddDays(7);
            sDbResetDate = newdate.Date;
            objUtil.WriteUserProfile(localPath, IBWINSERVERINI, ELMERAIDRIVE, "DbResetTime", IDComponent.Utility.Util.DatetimeToLong(sDbResetDate).ToString());
        }

        /// <summary>
        /// Starts enumeration of all backup sets only when the TCP operations manager exists;
        /// errors are traced.
        /// </summary>
        private void StartEnumeration()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                if (TCP.ServerOperationsManager.Instance != null)
                {
                    objUtil.StartEnumerationForAllBkpSets();
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }

        /// <summary>
        /// For each signed-in profile whose user has a device ID, runs the last-index command,
        /// reads the index number and time from its output file under the profile folder, and
        /// resets the database when that time differs from the stored ServerDBRecreationTime.
        /// </summary>
        private void GetLastIndexAndSave()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            Deduplication.Indexing.LastIndexFinder objLastIndexFinder;
            try
            {
                objLastIndexFinder = new Deduplication.Indexing.LastIndexFinder { ExePath = ExePath };
                Dictionary<string, string> objLoggedInUserProfileDict = objUtil.GetLoggedInProfileUsers();
                bool bdiscoveryrun = false;
                foreach (KeyValuePair<string, string> user in objLoggedInUserProfileDict)
                {
                    if (!string.IsNullOrEmpty(objUtil.GetDeviceId(user.Value, false, out bdiscoveryrun)))
                    {
                        // A profile-specific Util replaces the shared one, so the profile reads
                        // and writes below, and the catch trace, use this profile.
                        objUtil = new Utility.Util(localPath, ExePath, user.Key);
                        objLastIndexFinder.ExecuteLastIndexCommand(user.Value, user.Key);
                        string indexnum = string.Empty;
                        string datetime = string.Empty;
                        objLastIndexFinder.GetLastIndexNumber(Utility.Util.GetAppDataPath() + user.Key + Path.DirectorySeparatorChar + objLastIndexFinder.FilePath, ref indexnum, ref datetime);
                        if (!string.IsNullOrEmpty(datetime))
                        {
                            string sLastRecordTime = string.Empty;
                            objUtil.ReadUserServerProfile(user.Value, "ServerDBRecreationTime", ref sLastRecordTime);
                            // When no time is stored yet, any non-empty time differs and triggers
                            // a reset; the new time is stored either way.
                            if (!datetime.Equals(sLastRecordTime))
                            {
                                DbReplicationManager.ManagerObj.PerformOperation(ServerDbOperations.DBReset);
                            }
                            objUtil.WriteUserServerProfile("ServerDBRecreationTime", datetime, user.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }

        /// <summary>
        /// Runs selection verification of each profile's default backup set, only for users that
        /// IsDedupServerUser accepts, with false as the second argument.
        /// </summary>
        private void VerifySelectionForAllUsersThreadProc()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                Dictionary<string, string> objLoggedInUserProfileDict = objUtil.GetLoggedInProfileUsers();
                var verifier = MFTEnumeration.BackupSetVerifier.Instance;
                foreach (KeyValuePair<string, string> user in objLoggedInUserProfileDict)
                {
                    if (Utility.UtilDedup.Instance.IsDedupServerUser(user.Value))
                    {
                        MFTEnumeration.EnumReqeuestData objData = new MFTEnumeration.EnumReqeuestData();
                        objData.UserName = user.Value;
                        objData.ProfileName = user.Key;
                        objData.BackupSetName = "Default BackupSet_" + user.Key;
                        MFTEnumeration.BackupSetVerifier.Instance.VerifySelection(objData, false);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }

        /// <summary>
        /// Runs only after a remote install (REMOTEINSTALL "1"): the flag is reset to "0" first, so
        /// this happens once, and the install date is recorded.
        /// </summary>
        private void LaunchExes()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                string _remoteInstall = string.Empty;
                string trayexe = AppResource.ResourceDictionary.Resources.GetResource("StrTrayExeName");
                string guiexe = AppResource.ResourceDictionary.Resources.GetResource("GUI_EXE_NAME");
                string bglaunchexe = AppResource.ResourceDictionary.Resources.GetResource("BackgroundExe");
                objUtil.ReadUserProfile(localPath + IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE, "REMOTEINSTALL", ref _remoteInstall);
                if (_remoteInstall == "1")
                {
                    string _singleProfile = string.Empty;
                    objUtil.WriteUserProfile(localPath + IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE, "REMOTEINSTALL", "0");
                    objUtil.WriteUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "INSTALLEDDATE", objUtil.FormatDate());
                    objUtil.Write_Trace("[DATEPATH] : " + localPath + IBCOMMON + "\\" + IBWINIDRIVEINI);
                    objUtil.ReadUserProfile(localPath + IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE, "SingleProfile", ref _singleProfile);
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (!String.IsNullOrEmpty(_singleProfile))
                    {
                        // SingleProfile looks like "N>>user" and is split at the first ">>" only.
                        // When N is a positive integer the tray, GUI and background programs are
                        // launched for that user alone; a value like "1" with no ">>" makes index
                        // 1 throw into the outer catch.
                        string[] profileWithUser = _singleProfile.Split(new string[] { ">>" }, 2, StringSplitOptions.None);
                        int intVal;
                        if (int.TryParse(profileWithUser[0], out intVal) && intVal > 0)
                        {
                            ImpersonationUtil.LaunchAsUser(profileWithUser[1], path + "\\" + trayexe + " mininstall");
                            ImpersonationUtil.LaunchAsUser(profileWithUser[1], path + "\\" + guiexe);
                            ImpersonationUtil.LaunchAsUser(profileWithUser[1], path + "\\" + bglaunchexe + " mininstall");
                        }
                        else
                        {
                            // Otherwise the tray and background programs are launched for each
                            // distinct user that owns an explorer process; the HashSet ignores
                            // case, so each user gets one launch.
                            HashSet<string> launchedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            Process.GetProcessesByName("explorer").ToList().ForEach(proc =>
                            {
                                try
                                {
                                    var usernameWithDomain = ProcessExtensions.WindowsIdentity(proc).Name;
                                    var username = usernameWithDomain.Substring(usernameWithDomain.LastIndexOf("\\") + 1);
                                    if (launchedUsers.Add(username))
                                    {
                                        objUtil.Write_Trace("UserName install: " + username);
                                        ImpersonationUtil.LaunchAsUser(username, path + "\\" + trayexe + " mininstall");
                                        ImpersonationUtil.LaunchAsUser(username, path + "\\" + bglaunchexe + " mininstall");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A process whose owner cannot be read is logged and skipped;
                                    // the others still launch.
                                    objUtil.Write_Trace("Explorer process error: " + ex.Message);
                                }
                            });
                        }
                    }
                    else
                    {
                        // Same launch as the branch above, used when SingleProfile is empty.
                        HashSet<string> launchedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        Process.GetProcessesByName("explorer").ToList().ForEach(proc =>
                        {
                            try
                            {
                                var usernameWithDomain = ProcessExtensions.WindowsIdentity(proc).Name;
                                var username = usernameWithDomain.Substring(usernameWithDomain.LastIndexOf("\\") + 1);
                                if (launchedUsers.Add(username))
                                {
                                    objUtil.Write_Trace("UserName install: " + username);
                                    ImpersonationUtil.LaunchAsUser(username, path + "\\" + trayexe + " mininstall");
                                    ImpersonationUtil.LaunchAsUser(username, path + "\\" + bglaunchexe + " mininstall");
                                }
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_Trace("Explorer process error: " + ex.Message);
                            }
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                objUtil.Write_Trace("LaunchExes: " + exc.ToString());
            }
        }

        /// <summary>
        /// SetUUID runs first so cloud management, started on its own thread, sees the UUID;
        /// LaunchExes then runs on this thread.
        /// </summary>
        private void StartWebManagement(bool cleanUidFromRegistry = false)
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                objUtil.SetUUID(cleanUidFromRegistry);
                Thread WMThread = new Thread(new ThreadStart(BrimeRel.RemoteManage.CloudManagement.Instance.StartWebManagement));
                WMThread.Start();                
                LaunchExes();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }

        private void connectedchannel_DataReceived(RemoteManageUtil.WebManageDataDetails datadetails)
        {

        }

        /// <summary>
        /// Wrapper that keeps any exception from the helper launch out of OnStart.
        /// </summary>
        private void StartKillSystemProcess()
        {
            try
            {
                KillAllSysProcess();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Starts the STOPEXE resource program from the exe folder with ELMERAIDRIVE and "1" as
        /// arguments, hidden and without waiting for it.
        /// </summary>
        private void KillAllSysProcess()
        {
            try
            {
                ProcessStartInfo objPSI = new ProcessStartInfo();
                objPSI.FileName = ExePath + AppResource.ResourceDictionary.Resources.GetResource("STOPEXE");
                objPSI.Arguments = ELMERAIDRIVE + " 1";
                objPSI.CreateNoWindow = true;
                objPSI.UseShellExecute = false;
                objPSI.WindowStyle = ProcessWindowStyle.Hidden;
                objPSI.RedirectStandardOutput = true;
                Process.Start(objPSI);
            }
            catch { }
        }
        /// <summary>
        /// Records whether a backup was running for the configured user, tells clients the service
        /// stopped and asks the main app to minimize, waits two seconds so those messages can go
        /// out, and only then stops TCP and the pipe server.
        /// </summary>
        protected override void OnStop()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                // Pending auto-update state is flushed first; the null check covers auto-update
                // being disabled.
                autoUpdateManager?.Flush();
                string strUserName = "";
                string sAppUser = "";
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sAppUser);
                objUtil.ReadUserProfile(localPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
                if (TCP.ServerOperationsManager.Instance.IsBackupRunning(strUserName, sAppUser, "backup"))
                    objUtil.WriteUserServerProfile("ISBACKUPRUNNING", "1", strUserName);
                else
                    objUtil.WriteUserServerProfile("ISBACKUPRUNNING", "0", strUserName);
                IDComponent.TCPIP.Instance.SendMessage(new TCP.TCPCommand(TCP.Commands.GuiSessionChange, "Stopped"));
                IDComponent.TCPIP.Instance.SendMessage(new TCP.TCPCommand(TCP.Commands.ExecCommand, "MainAppMin"));
                Thread.Sleep(2000);
                IDComponent.TCPIP.Instance.Stop();
                fwServer.Stop();
                objUtil.WriteServiceTrace("Ser_stopped");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace(objUtil.FormatExceptionData(ex));
            }
        }
        /// <summary>
        /// Lazily creates one object on first read.
        /// </summary>
        public static IDBgLauncher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IDBgLauncher();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each Start...Thread helper below starts one worker on its own thread and traces only
        /// errors from creating or starting it; the worker handles its own errors.
        /// </summary>
        public void StartBackUpThread(string guid)
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                // The lambda captures the guid argument, which StartBackup compares with
                // "brimerel".
                System.Threading.Thread objBackupThrd = new System.Threading.Thread(() => this.StartBackup(guid));
                objBackupThrd.Start();
                objUtil.Write_Trace("Schbackup started->");
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartBackUpThread->" + ex.ToString());
            }
        }
        public void StartAutoSyncThread(string guid)
        {
            try
            {
                Thread obAutoCleanThread = new System.Threading.Thread(() => this.StartAutoCleanup(guid));
                obAutoCleanThread.Start();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartAutoSyncThread->" + ex.ToString());
            }
        }
        /// <summary>
        /// Starts MonitorLDB's merge monitor on its own thread.
        /// </summary>
        public void StartLDBMergeThread(string guid)
        {
            try
            {
                Thread objLDBMergeThread = new System.Threading.Thread(() => this.StartLDBMerge(guid));
                objLDBMergeThread.Start();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartLDBMergeThread->" + ex.ToString());
            }
        }

        

        /// <summary>
        /// Runs AutoSync's cleanup on the calling thread; an error ends it with a trace line.
        /// </summary>
        public void StartAutoCleanup(string guid)
        {
            try
            {
                AutoSync objSync = new AutoSync(localPath, ExePath);
                objSync.StartAutoCleanup(guid);
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartAutoCleanup->" + ex.ToString());
            }
        }

        public void StartLDBMerge(string guid)
        {
            try
            {
                MonitorLDB objMLDB = new MonitorLDB(localPath, ExePath);
                objMLDB.MonitorForLDBMerge(guid);
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartLDBMerge->" + ex.ToString());
            }
        }

        /// <summary>
        /// Scheduler loop: wakes every 50 seconds or when schCheckNow is set, loads the schedule,
        /// reports scheduler status to clients and runs the due backup for each profile. An
        /// exception anywhere ends the loop for the rest of the service's life after one trace
        /// line.
        /// </summary>
        private void StartBackup(string guid)
        {
            StringBuilder sbBackgroundExe = new StringBuilder(1024);
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            string sMutexId = string.Empty;
            sMutexId = "B0A4A961E2D04df5AEFEACC8909F8321";
            // Global\ names the mutex across all sessions; a profile name appended to this prefix
            // tests whether that profile's background program is running.
            string sBgMutexPrefix = "Global\\" + sMutexId + APPLICATIONID + "_";
            try
            {
                sbBackgroundExe.Append(AppResource.ResourceDictionary.Resources.GetResource("BackgroundExe"));
                if (objScheduler == null)
                    return;
                // Kept across passes: when a pass loads a schedule with no set name, the type from
                // the last pass that had one is used.
                BackupSetType? bkpSetType = null;
                string sLastImmediateSchKey = string.Empty;
                while (true)
                {
                    // The return value is not checked, so a timeout and a wake-up are handled the
                    // same way.
                    schCheckNow.WaitOne(50000);
                    if (guid.ToLowerInvariant() == "brimerel")
                    {
                        // Backups are considered only while the scheduler mutex check for the
                        // service allows it.
                        if (objUtil.IsSchBackupMutexAvailable(APPLICATIONID, "service"))
                        {
                            List<string> lstProfileNames = new List<string>();
                            objUtil.ReadProfileNames(ref lstProfileNames);
                            Utility.GlobalType.Scheduledval objSchVal = default(Utility.GlobalType.Scheduledval);
                            int iSchStatus = 0;
                            bool bScheduled = objScheduler.LoadSchData(ref objSchVal, false, false, false, ref iSchStatus);
                            if (!string.IsNullOrEmpty(objSchVal.BackupsetName))
                                bkpSetType = objUtil.GetBackupsetType(objSchVal.BackupsetName, objSchVal.username);
                            objScheduler.CreateTimerObject();
                            if (lstProfileNames.Count > 0)
                            {
                                // Status 2 sends "0" and status 3 sends "1" to all clients, not
                                // profile-specific; other values send nothing.
                                if (iSchStatus == 2)
                                    IDComponent.TCPIP.Instance.SendMessage(new TCP.TCPCommand(TCP.Commands.SchedulerStatus, "0") { IsProfileSpecific = false });
                                else if (iSchStatus == 3)
                                    IDComponent.TCPIP.Instance.SendMessage(new TCP.TCPCommand(TCP.Commands.SchedulerStatus, "1") { IsProfileSpecific = false });
                                if (bScheduled)
                                {
                                    // An "Immediate" schedule, matched ignoring case and spaces,
                                    // runs once: its key joins user, profile user, set, record
                                    // number and next transfer, so when the same key shows up
                                    // again after a completed run the entry is removed with
                                    // WriteSchData instead of run twice.
                                    bool bImmediate = !string.IsNullOrEmpty(objSchVal.ScheduledForDay) && objSchVal.ScheduledForDay.Trim().ToLowerInvariant() == "immediate";
                                    string sSchKey = objSchVal.username + "|" + objSchVal.ProfileUser + "|" + objSchVal.BackupsetName + "|" + objSchVal.recordno + "|" + objSchVal.Nexttransfer;
                                    if (bImmediate && sSchKey == sLastImmediateSchKey)
                                    {
                                        objUtil.Write_Scheduler_Trace("[Schedule Backup]: " + objSchVal.BackupsetName + " Immediate schedule already completed, skipping repeat run and removing the stale schedule entry. Key: " + sSchKey);
                                        objScheduler.WriteSchData(objSchVal, objSchVal.username, true, true, false);
                                    }
                                    else
                                    {
                                        // The last run is remembered so a different Backup object
                                        // afterwards shows a run took place during this pass.
                                        IDComponent.BackupRestore.Backup objPrevBackup = objScheduler.LastBackup;
                                        foreach (string sProfile in lstProfileNames)
                                        {
                                            // Server-type sets are always run by the service, even
                                            // when a profile's background program is running.
                                            if (bkpSetType == BackupSetType.MySQL || bkpSetType == BackupSetType.ExchangeDatabase || bkpSetType == BackupSetType.SharePointOnline
                                                || bkpSetType == BackupSetType.VMware || bkpSetType == BackupSetType.HyperV || bkpSetType == BackupSetType.DiskImage
                                                || bkpSetType == BackupSetType.SharePoint || bkpSetType == BackupSetType.Exchange || bkpSetType == BackupSetType.MSSQL
                                                || bkpSetType == BackupSetType.Oracle || bkpSetType == BackupSetType.Office365 || bkpSetType == BackupSetType.SystemState)
                                            {
                                                objUtil.Write_Trace("[Schedule Backup]: " + objSchVal.BackupsetName + " backupset picked by service.");
                                                objScheduler.ExecuteSchBackup("Service", sProfile, "backup", 100, false);
                                            }
                                            else
                                            {
                                                // When the profile's background program is running,
                                                // the service still runs a named Normal, Cloud,
                                                // Local or Express set but skips other types and
                                                // schedules without a set name; with no background
                                                // program it always runs.
                                                if (objUtil.IsBackGroundRunning(sBgMutexPrefix + sProfile))
                                                {
                                                    if (string.IsNullOrEmpty(objSchVal.BackupsetName))
                                                        continue;
                                                    if (bkpSetType != BackupSetType.Normal && bkpSetType != BackupSetType.Cloud
                                                        && bkpSetType != BackupSetType.Local && bkpSetType != BackupSetType.Express)
                                                        continue;
                                                }
                                                objUtil.Write_Trace("[Schedule Backup]: " + objSchVal.BackupsetName + " backupset picked by service.");
                                                objScheduler.ExecuteSchBackup("Service", sProfile, "backup", 100, false);
                                            }
                                        }
                                        // The key is remembered only when the run went to the end,
                                        // so an interrupted immediate run is tried again.
                                        if (bImmediate && objScheduler.LastSchBackupRanToEnd)
                                        {
                                            sLastImmediateSchKey = sSchKey;
                                        }
                                        // A run that took place tells the clients its result (true = failed).
                                        IDComponent.BackupRestore.Backup objRun = objScheduler.LastBackup;
                                        // The failure flag is true when sErrors is non-empty; the
                                        // message carries the session file and the schedule's user
                                        // and set.
                                        if (objRun != null && !ReferenceEquals(objRun, objPrevBackup))
                                            IDComponent.TCPIP.Instance.SendMessage(new TCP.BackupRestoreResult(!string.IsNullOrEmpty(objRun.sErrors), objRun.sErrors, objScheduler.LastSessionFile, "Backup", true, false, objSchVal.username, false) { BackupSetName = objSchVal.BackupsetName });
                                    }
                                }
                            }
                            else
                            {
                                // With no profile names on record, they are written now and the
                                // schedule waits for the next pass.
                                objUtil.WriteProfileNames();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartBackup->" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the caller: the interval read here must be in place before StartCDPThread starts
        /// the loops that sleep on it.
        /// </summary>
        private void StartCDPWatcherThread()
        {
            try
            {
                objCdpUtil.InitializeCDPTimer();
                objCdpUtil.StartCDPWatcher();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartCDPWatcherThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Two endless loops share objCdpUtil and its change queues: one backs up profile sets, the
        /// other first watches assistant folders and then backs up their sets.
        /// </summary>
        private void StartCDPThread(string sGuid, SchBackup objSch)
        {
            try
            {
                Thread objCDPThread = new Thread(() => objCdpUtil.StartCDPBackup(sGuid, objSch));
                objCDPThread.Start();
                Thread objAICDPThread = new Thread(() => objCdpUtil.StartAICDPBackup(sGuid, objSch));
                objAICDPThread.Start();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartCDPThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts the utility backup loop of a new UtilityLogThumbBackup on its own thread.
        /// </summary>
        private void StartUtiltiyBackupThread(string sGuid)
        {
            UtilityLogThumbBackup objThumbLogBkp;
            try
            {
                objThumbLogBkp = new UtilityLogThumbBackup(localPath, ExePath);
                Thread objUtilityThread = new Thread(() => objThumbLogBkp.StartUtilityBackup(sGuid));
                objUtilityThread.Start();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartUtiltiyBackupThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs StartVSS on the calling thread, not a new one.
        /// </summary>
        private void StartOpenFileBackupThread()
        {
            try
            {
                OpenFile objOpenFile = new OpenFile(localPath, ExePath);
                objOpenFile.StartVSS();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartOpenFileBackupThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts the snapshot-from-API worker on its own thread; VSSAPIThread traces its own
        /// errors.
        /// </summary>
        private void StartVSSAPIThread()
        {
            try
            {
                Thread objVSSThread = new Thread(() => VSSAPIThread());
                objVSSThread.Start();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartVSSAPIThread->" + ex.ToString());
            }
        }

        private void VSSAPIThread()
        {
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                VSSAPISnapshot objSnapshot = new VSSAPISnapshot(localPath, ExePath);
                objSnapshot.StartVSSFromAPI();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in VSSAPIThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs StartMonitorAdv on the calling thread.
        /// </summary>
        private void StartAdvanceBackupMonitorThread()
        {
            try
            {
                AdvMonitor objAdvMonitor = new AdvMonitor(localPath, ExePath);
                objAdvMonitor.StartMonitorAdv();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartAdvanceBackupMonitorThread->" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts the thumb backup of a new UtilityLogThumbBackup on its own thread; only start
        /// errors are traced here, by message.
        /// </summary>
        private void StartThumbBackupThread(string guid)
        {
            UtilityLogThumbBackup objThumbLogBkp;
            Utility.Util objUtil = new Utility.Util(localPath, ExePath);
            try
            {
                objThumbLogBkp = new UtilityLogThumbBackup(localPath, ExePath);
                Thread objThumbThread = new Thread(() => objThumbLogBkp.StartThumbBackup(guid));
                objThumbThread.Start();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in StartThumbBackupThread. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the RsyncLDB recreation on the calling thread.
        /// </summary>
        private void StartRsyncLDBRecreation(string sGuid)
        {
            try
            {
                RsyncLDB objRsyncLDB = new RsyncLDB(sGuid, localPath, ExePath);
                objRsyncLDB.StartRsyncLDB();
            }
            catch (Exception ex)
            {
                new Utility.Util(localPath, ExePath).Write_Trace("Error in StartRsyncLDBRecreation->" + ex.ToString());
            }
        }

        /// <summary>
        /// Process entry: hides any main window, handles install commands when run interactively,
        /// and otherwise holds a global single-instance mutex and runs the service until it stops.
        /// Any exception is swallowed.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    ShowWindow(handle, 0);
                }
                // Arguments are joined without spaces before matching, so only "--install" or
                // "--uninstall" as a whole does anything; any interactive run with arguments
                // returns without starting the service.
                if (Environment.UserInteractive && args != null && args.Length > 0) 
                {
                    switch (String.Concat(args)) 
                    {
                        case "--install":
                            // ManagedInstallerClass runs the installers in this assembly; "/u"
                            // uninstalls.
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        break;
                        case "--uninstall":
                            new Utility.Util(localPath, ExePath);
                            ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                    }                    
                    return;
                }
                guid = "BrimeRel";
                AppResource.ResourceDictionary.Resources.LoadResources(1);
                APPLICATIONID = AppResource.ResourceDictionary.Resources.GetResource("Id");
                // The mutex name joins "Global\", the guid and the Id resource; when another
                // process already holds it, WaitOne(0) fails at once and this process exits. The
                // using block holds it until Run returns.
                using (mutex = new Mutex(false, "Global\\" + guid + APPLICATIONID))
                {
                    if (!mutex.WaitOne(0, false))
                    {
                        return;
                    }
                    GC.Collect();
                    // Run blocks until the service stops; this object is not the one the Instance
                    // property creates.
                    ServiceBase.Run(new IDBgLauncher());
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Null until OnStart creates it, and stays null when auto-update is disabled.
        /// </summary>
        private AutoUpdateManager autoUpdateManager;
        /// <summary>
        /// Traces any unhandled exception using the paths OnStart set; before that they are null.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            new Utility.Util(localPath, ExePath).Write_Trace("Service Unhandled exception->" + e.ExceptionObject.ToString() + e.ToString());
        }
        /// <summary>
        /// Static so the mutex stays referenced for the whole process.
        /// </summary>
        static System.Threading.Mutex mutex = null;
        #region protected override void Dispose(bool disposing)
        /// <summary>
        /// Disposes the component container made by InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region private void InitializeComponent()
        /// <summary>
        /// The ServiceName set here is overwritten in the constructor right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "BriveDorBgLauncher";
        }
        #endregion  
    }
}
