using System;
using System.IO;

namespace IDComponent.Utility
{
    /// <summary>Structures handed between the screens, the scheduler and the engine calls.</summary>
    public partial class GlobalType
    {
        /// <summary>Separator of the fields in the engine's decoded output.</summary>
        public const string delimiterPercent = "%%";

        /// <summary>Web service host and port: the stand-in on this machine unless the resources name another.</summary>
        public static string ServerIP
        {
            get
            {
                string server = AppResource.ResourceDictionary.Resources.GetResource("ServerAddress");
                return server.Contains(":") ? server.Substring(0, server.IndexOf(':')) : server;
            }
        }

        public static string ServerPort
        {
            get
            {
                string server = AppResource.ResourceDictionary.Resources.GetResource("ServerAddress");
                return server.Contains(":") ? server.Substring(server.IndexOf(':') + 1) : "443";
            }
        }

        public static string ClientVersion { get { return Util.GetAppVersion(); } }

        /// <summary>The user's temp folder, with a trailing separator.</summary>
        public static string TempProfilePath
        {
            get
            {
                string temp = Path.GetTempPath();
                return temp.EndsWith(Path.DirectorySeparatorChar.ToString()) ? temp : temp + Path.DirectorySeparatorChar;
            }
        }

        public enum StatusCode { OperationSucceeded = 0, OperationFailed = 1 }

        /// <summary>One scheduled job, one line of the schedule data file.</summary>
        public struct Scheduledval
        {
            public string username;
            public string ProfileUser;
            public string BackupsetName;
            public string recordno;
            public string ScheduledForDay;
            public string Nexttransfer;
            public string Actualtransfer;
            public string mailnoti;
            public string Mailto;
        }

        /// <summary>Which engine operation a call runs.</summary>
        public struct OperationTypes
        {
            public bool backup, authlist, recur_list, createdir, delete, dft, mto, rename, restore, search, versions;
            public bool bandwidth_up, bandwidth_dn, getquotasize, getfoldersize, getquotasizefrom;
            public bool stringencodepswd, stringencodeuname, stringencodekey, stringencodersynckey;
            public bool property, getIndexes, getDeviceList, syncCheck, emptyTrash, snapshot, getsessionID, reindex, getdbtype, wimsearch;
        }

        /// <summary>Options of a search or version listing.</summary>
        public struct SearchMethods
        {
            public bool search, delete, Trash, Snapshot, Limit;
            public long nMaxLimit;
            public int nStartVal;
            public string frestype;
        }

        /// <summary>Old and new name of a rename.</summary>
        public struct RenameDetail
        {
            public string sOldName;
            public string sNewName;
        }

        /// <summary>Time span of a snapshot restore.</summary>
        public class SnapshotDetail
        {
            public DateTime startDate;
            public DateTime endDate;
        }

        /// <summary>Everything an engine call needs: account, paths, files and flags.</summary>
        public struct StructParams
        {
            public string sUsername, sPassword, sPvtKey, sProfileUser, deviceId, DeviceName;
            public string sSourcePath, sDestination, sNoMirrorPath, sPortablePath, sAppDataPath, sExePath, sVSSTemp;
            public string sBksetName, sBksetFile, sBWFile, sCLUCloseFile, sCLUTempPath, sSessionFile;
            public string sArgsFile, sOutputFile, sErrorFile, sOpType, OpName, sPortNum, sCuttoffTime, sRestoreVersion;
            public string StartDate, EndDate, Wim_Version;
            public BackupSetType WimRestoreType;
            public short nAppID;
            public int nRetryCnt, SystemVersionRestoreNumber;
            public bool bNoMirrorTrf, bIsLocalBackup, bIsWimlibBackup, bProxy, bRsync, bRsyncEncStorage, bMultiEngine;
            public bool IsDedupServer, IsDedupUser, IsSnapshotRestore, isTrashRestore, org_loc_restore, IsNoStat;
            public bool IsMappedDriveBackup, IsMappedDriveRestore, IsImpersonationRequired;
        }
    }
}
