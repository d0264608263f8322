/*
 * Bundles the settings of one engine run in public fields that callers fill through
 * IntialiseEVSAPIParameters. The initialiser overwrites every field, so calling it again on the
 * same instance keeps nothing from the earlier call. The device id and name are not passed in;
 * they are copied from the EVSGlobals object at the end, and the error text is cleared last.
 */
namespace IDComponent.Utility
{
    /// <summary>
    /// Everything one engine run needs: the account, the operation, its files and options.
    /// EVSOperations.EVS_API_EXECUTE reads it and leaves the error text in sErrors.
    /// </summary>
    public class EVSAPIParameters
    {
        /// <summary>
        /// Shared with the caller by reference when one is passed, so flags and the exit code set
        /// during the run are visible through the caller's own EVSGlobals.
        /// </summary>
        public EVSGlobals objGlobal;
        /// <summary>
        /// A struct of flags copied by value here, so changing the caller's struct after
        /// initialisation does not change the operation of this run.
        /// </summary>
        public GlobalType.OperationTypes strucOptType;
        public GlobalType.SearchMethods strucSearch;
        public GlobalType.RenameDetail strucRename;
        public string sUsername;
        public string sPassword;
        public string sTerminateFile;
        public string sFilesFrom;
        public string sSourcePath;
        public string sOutputFile;
        public string sErrorFile;
        public string sCancelFile;
        public string sArgsFile;
        public string sDestPath;
        public string sLocalTemp;
        /// <summary>
        /// Filled from the sServerRoot parameter; unlike its neighbours, the field itself has no s
        /// prefix.
        /// </summary>
        public string ServerRoot;
        /// <summary>For a restore, the version to restore (empty for the current one).</summary>
        public string sExtraArgs;
        /// <summary>
        /// Reset on each initialisation, so after a run it holds only that run's error text and an
        /// empty string means no error was reported.
        /// </summary>
        public string sErrors = string.Empty;
        public string sPvtKey;
        public int nRetryCount;
        public bool bProxy;
        public int nBandwidth;
        public bool bXmlOutput;
        public string sTimeStamp;
        public string sAppPath;
        public string sOpType;
        public bool bRsync;
        public string sPort;
        public string sBackupSetName;
        public bool bNoMirror;
        public string sThrottle;
        public string sSSLExeName;
        public int nFileCount;
        public bool bIsLocalBackup;
        public string sProfileName;
        public bool bOriginalLocationRestore;
        public bool bDedupServer;
        public bool bDedupUser;
        public bool bImpersonate;
        public bool bPreserveTime;
        public string sSnapshotDate;
        public bool bSnapshot;
        public bool bOptimizedDB;
        public bool bLargeFile;
        /// <summary>
        /// Both device fields are left out of the initialiser's parameters: they are copied from
        /// objGlobal, so set DeviceId and DeviceName on the EVSGlobals before calling it.
        /// </summary>
        public string DeviceName = string.Empty;
        public string DeviceId = string.Empty;

        /// <summary>
        /// Takes the run's settings in the order every caller passes them.
        /// </summary>
        public void IntialiseEVSAPIParameters(EVSGlobals objGlobal, GlobalType.OperationTypes strucOptType, GlobalType.SearchMethods strucSearch, GlobalType.RenameDetail strucRename,
            string sUsername, string sPassword, string sTerminateFile, string sFilesFrom, string sSourcePath, string sOutputFile, string sErrorFile, string sCancelFile,
            string sArgsFile, string sDestPath, string sLocalTemp, string sServerRoot, string sExtraArgs, string sPvtKey, int nRetryCount, bool bProxy,
            int nBandwidth, bool bXmlOutput, string sTimeStamp, string sAppPath, string sOpType, bool bRsync, string sPort, string sBackupSetName, bool bNoMirror,
            string sThrottle, string sSSLExeName, int nFileCount, bool bIsLocalBackup, string sProfileName, bool bOriginalLocationRestore, bool bDedupServer,
            bool bDedupUser, bool bImpersonate, bool bPreserveTime, string sSnapshotDate, bool bSnapshot, bool bOptimizedDB, bool bLargeFile)
        {
            // A null argument is replaced by a new EVSGlobals, whose device fields start empty and
            // whose server address comes from the "Server" resource, so the copies at the end
            // never read through null.
            this.objGlobal = objGlobal ?? new EVSGlobals();
            this.strucOptType = strucOptType;
            this.strucSearch = strucSearch;
            this.strucRename = strucRename;
            this.sUsername = sUsername;
            this.sPassword = sPassword;
            this.sTerminateFile = sTerminateFile;
            this.sFilesFrom = sFilesFrom;
            this.sSourcePath = sSourcePath;
            this.sOutputFile = sOutputFile;
            this.sErrorFile = sErrorFile;
            this.sCancelFile = sCancelFile;
            this.sArgsFile = sArgsFile;
            this.sDestPath = sDestPath;
            this.sLocalTemp = sLocalTemp;
            this.ServerRoot = sServerRoot;
            this.sExtraArgs = sExtraArgs;
            this.sPvtKey = sPvtKey;
            this.nRetryCount = nRetryCount;
            this.bProxy = bProxy;
            this.nBandwidth = nBandwidth;
            this.bXmlOutput = bXmlOutput;
            this.sTimeStamp = sTimeStamp;
            this.sAppPath = sAppPath;
            this.sOpType = sOpType;
            this.bRsync = bRsync;
            this.sPort = sPort;
            this.sBackupSetName = sBackupSetName;
            this.bNoMirror = bNoMirror;
            this.sThrottle = sThrottle;
            this.sSSLExeName = sSSLExeName;
            this.nFileCount = nFileCount;
            this.bIsLocalBackup = bIsLocalBackup;
            this.sProfileName = sProfileName;
            this.bOriginalLocationRestore = bOriginalLocationRestore;
            this.bDedupServer = bDedupServer;
            this.bDedupUser = bDedupUser;
            this.bImpersonate = bImpersonate;
            this.bPreserveTime = bPreserveTime;
            this.sSnapshotDate = sSnapshotDate;
            this.bSnapshot = bSnapshot;
            this.bOptimizedDB = bOptimizedDB;
            this.bLargeFile = bLargeFile;
            // Must come after objGlobal is assigned, so it reads the caller's object or the new
            // default, which yields empty strings.
            this.DeviceId = this.objGlobal.DeviceId;
            this.DeviceName = this.objGlobal.DeviceName;
            this.sErrors = string.Empty;
        }
    }
}
