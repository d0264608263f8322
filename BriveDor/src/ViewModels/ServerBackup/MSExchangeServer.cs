using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Threading;
using CDOEXM;
using ADODB;
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Utility;
using BriveDorMessageBox = IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm;
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using ExchDBBkp;
using System.Runtime.CompilerServices;

namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>
    /// Keeps the Exchange version in two separate fields and the state for one mailbox-level
    /// restore; DoBricklevelRestore replaces the worker, the UI context and the mailbox name on
    /// each call, so overlapping restores on one instance share those fields.
    /// </summary>
    public class MSExchangeServer
    {
        #region Declaration
        /// <summary>
        /// These static lookups run once, when the type is first used; the strings they return are
        /// file and executable names that later get joined to application, executable and app-data
        /// paths.
        /// </summary>
        static string IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
        static string IBWININI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
        static string IB_ID_EXCHBKP2010EXE = ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP2010EXE");
        static string IB_ID_EXCHBKP2013EXE = ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP2013EXE");
        static string IB_ID_EXCHBKPEXE = ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKPEXE");
        public static string EXCHBRICKINI = ResourceDictionary.Resources.GetResource("IBIDEXCHBRICKINI");
        static string ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
        public static string IBREGEXE = ResourceDictionary.Resources.GetResource("ELMERA_BRIVEDOR_REGEXE");
        public static string BRICKSTATUS = ResourceDictionary.Resources.GetResource("IBIDEXCHBRICKSTATUSTXT");
        /// <summary>
        /// File names kept as constants; DoBricklevelRestore builds the same names from literals
        /// rather than from these.
        /// </summary>
        public const string BRICKRSTSTATUS = "IBExchBrickRestoreStatus.txt";
        public const string BRICKRESTORE = "IBExchBrickRestore.txt";
        /// <summary>
        /// Set true when DoBricklevelRestore starts and false only in the worker's completion
        /// handler; this class does not read it before starting another restore.
        /// </summary>
        public bool IsEBLRestoreInProgress;
        public delegate void IsRestoreinProgresshandler(bool value);
        /// <summary>
        /// Raised only from the completion handler and only with false, on the thread that runs
        /// RunWorkerCompleted.
        /// </summary>
        public event IsRestoreinProgresshandler IsRestoreinProgressevent;
        /// <summary>
        /// Public and overwritten by IsExchange with the native detection result;
        /// Fillexchangeview2010 compares it with 2013 and the FillExchangeView methods compare it
        /// with 1.
        /// </summary>
        public long sExchangeVersion = 0;
        string sExchangeServerName = null;
        /// <summary>
        /// Built once per instance from the current profile name with special characters stripped;
        /// most tracing and INI access in the instance goes through it.
        /// </summary>
        Util objUtil = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, Util.StripSpecialChars(Util.GetCurrentProfilename()));
        public string IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
        /// <summary>
        /// Captured by DoBricklevelRestore so that the completion handler can show its message box
        /// through Send on the thread that started the restore.
        /// </summary>
        SynchronizationContext uiContext;
        BackgroundWorker bgExchangeBrickRestore;
        /// <summary>
        /// Mailbox name from the latest DoBricklevelRestore call, which the worker quotes into the
        /// ClusterRestore arguments.
        /// </summary>
        string strRestoreMailBox = string.Empty;

        /// <summary>
        /// Private copy of the version, read only by ExeName; the constructor sets it and
        /// ExchangeRestore overwrites it, while IsExchange leaves it alone, so it can differ from
        /// sExchangeVersion.
        /// </summary>
        private long ExchangeVersion = 0;
        #endregion

        #region Functions
        /// <summary>
        /// Seeds both version fields with the same value; ExeName depends on this value until
        /// ExchangeRestore passes a new version.
        /// </summary>
        public MSExchangeServer(long version)
        {
            sExchangeVersion = version;
            ExchangeVersion = version;
        }

        /// <summary>
        /// An explicit third argument replaces the compiler-supplied caller name, and the catch
        /// blocks in this class use it to label their entries; a null message is logged as empty.
        /// </summary>
        private void Log(string classname, string message, [CallerMemberName] string methodName = "")
        {
            if (message == null)
            {
                message = string.Empty;
            }
            objUtil.Write_Trace(classname + ": " + methodName + ": " + message);
        }

        /// <summary>
        ///      Checks if either exchange server is installed or not
        /// </summary>
        /// <returns>
        ///      true if Exchange server is installed else false
        /// </returns>
        public long IsExchange()
        {
            // Returns the raw value of the native IsExchangeInstalled call, truncated to int, and
            // also stores it in sExchangeVersion; any exception, such as ExchangeAPI.dll failing
            // to load, gives 0, which the FillExchangeView methods treat as no server present.
            var ret = 0;
            try
            {
                ret = (int)IsExchangeInstalled();
                this.sExchangeVersion = ret;
            }
            catch (Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString());
            }
            return ret;
        }
        /// <summary>
        /// This function will give the Org or Databases with versions exchange 2010/2013
        /// </summary>
        /// <param name="ServerName"></param>
        /// <param name="m_ExchangeDB"></param>
        public void Fillexchangeview2010(ref string ServerName, ref Hashtable m_ExchangeDB, ref string sError)
        {
            try
            {
                // Only a stored version of exactly 2013 selects the 2013 helper; every other
                // value, 0 included, falls back to the 2010 helper.
                var exchangeExe = (sExchangeVersion == 2013) ? IB_ID_EXCHBKP2013EXE : IB_ID_EXCHBKP2010EXE;
                Util objutil = new Util(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, BriveDor.ViewModels.Utility.CurrentUserData.ExePath);
                // Runs the helper with argument 0 and blocks until it exits; results come back
                // only through ExchTreeInfo.ini in the app data folder, and if that file is absent
                // nothing is filled and sError stays unchanged.
                ShellExecuteforSQlExchange($"{BriveDor.ViewModels.Utility.CurrentUserData.ExePath}{exchangeExe}", "0");
                if (File.Exists(Util.GetAppDataPath() + "ExchTreeInfo.ini"))
                {
                    string sInfo = "";
                    objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHANGE", ref sInfo);
                    // EXCHANGE must read exactly 1; any other value, empty included, returns the
                    // localized not-installed message through sError.
                    if (sInfo == "1")
                    {
                        objutil.Write_Trace("MSExchangeServer: ShellExecuteforSQlExchange : PK1");
                        sInfo = "";
                        objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref sInfo);
                        ServerName = sInfo;
                        sInfo = "";
                        objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHDatabaseNames", ref sInfo);
                        // Example: when EXCHDatabaseNames is empty and the server read above is
                        // SRV1, the lookup falls back to key SRV1 in the same IBEXCHINFO section.
                        if (string.IsNullOrEmpty(sInfo))//In case of 2013 the key pair has changed
                            objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", ServerName, ref sInfo);
                        // Hashtable.Add throws if the key is already present, so calling this
                        // twice with the same table ends in the catch block, which only logs.
                        m_ExchangeDB.Add("EXCHDatabaseNames", sInfo);
                    }
                    else
                    {
                        sError = LocalizationUtility.GetLocalizedMessage("EXCH_SRV_NOT_INSTALLED");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "Fillexchangeview2010");
            }
        }
        /// <summary>
        /// to get the File path,which doesnot contain the file name
        /// </summary>
        /// <param name="sPath"></param>
        public string GetEndIndex(string sPath)
        {
            try
            {
                // Example: C:\Bk\ExchBackupINI.ini gives C:\Bk. With no backslash, LastIndexOf
                // returns -1 and Substring throws, and a null path throws too; both cases land in
                // the catch and return an empty string.
                int nlastindex = sPath.LastIndexOf('\\');
                return sPath.Substring(0, nlastindex);
            }
            catch (Exception e)
            {
                Log("MSExchangeServer", e.Message.ToString());
                return "";

            }
        }

        /// <summary>
        /// Reads ExchBackupINI.ini from the folder of sIniFilePath, ignoring the file name in the
        /// path itself, and maps the server name to a '\b'-separated list of backed-up names; the
        /// storage-group layout also maps each group to its databases. VSS_NOSPLIT and then
        /// VSSBackup decide which of three layouts is read.
        /// </summary>
        public void ReadExchangeBackupIni(string sIniFilePath, ref string sServername, ref string sExchVer, ref Hashtable Exchgangeinfo)
        {
            try
            {
                string sData = string.Empty;
                string sSGInfo = string.Empty;
                int nSGCount = 0;
                string newpath = GetEndIndex(sIniFilePath);
                // SNAME is tried first, and SAName only when SNAME comes back empty.
                objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "Microsoft Exchange Server", "SNAME", ref sData);
                if (string.IsNullOrEmpty(sData))
                {
                    objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "Microsoft Exchange Server", "SAName", ref sData);
                }
                sServername = sData;
                sData = string.Empty;
                objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "EXCHDB_BACKUP", "VSS_NOSPLIT", ref sData);
                // The comparison is trimmed and case-insensitive, so Yes or YES with surrounding
                // spaces also selects the non-split layout.
                if (sData.Trim().ToLowerInvariant() == "yes")
                {
                    sData = string.Empty;
                    objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "BACKEDUP Databases", "DB", ref sData);
                    if (!string.IsNullOrEmpty(sData))
                    {
                        // Example: a DB value of #A#B splits to A and B and becomes \bA\bB,
                        // leading separator included; readers of the table split on '\b' and skip
                        // empty entries.
                        string[] sValue = sData.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in sValue)
                        {
                            sSGInfo += "\b" + item;
                        }
                        // A server name already in the table makes Add throw, which ends reading
                        // in the catch block with nothing added here.
                        Exchgangeinfo.Add(sServername, sSGInfo);
                    }
                }
                else
                {
                    objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "Microsoft Exchange Server", "VSSBackup", ref sData);
                    // A VSSBackup value longer than one character selects the numbered DB1..DBn
                    // layout and sets sExchVer to VSSBackup; otherwise the storage-group layout is
                    // read.
                    if (sData.Length > 1)
                    {
                        sExchVer = "VSSBackup";
                        objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "BACKEDUP Databases", "NODB", ref sData);
                        // NODB must parse as an integer; an empty or non-numeric value throws
                        // here, and the catch leaves the table as filled so far.
                        nSGCount = Convert.ToInt32(sData);
                        sSGInfo = string.Empty;
                        for (int nDbCount = 1; nDbCount <= nSGCount; nDbCount++)
                        {
                            string sSG = "";
                            objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "BACKEDUP Databases", "DB" + Convert.ToString(nDbCount), ref sSG);
                            // Prepending reverses the order: with DB1=A, DB2=B and DB3=C the
                            // result is C\bB\bA\b.
                            sSGInfo = sSG + "\b" + sSGInfo;
                        }
                        Exchgangeinfo.Add(sServername, sSGInfo);
                    }
                    else
                    {
                        string sNodb = "";
                        string sSGInfow = "";
                        objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "BACKEDUP STORAGE GROUPS", "NOSG", ref sData);
                        // Reading starts only when NOSG has a value; each SGn entry longer than
                        // one character is appended to the server's list, and that group's own
                        // section, BKP INFO OF-><group>, supplies its database count and names.
                        if (sData.Length >= 1)
                        {
                            int nsg = Convert.ToInt32(sData);
                            for (int nSGCount1 = 1; nSGCount1 <= nsg; nSGCount1++)
                            {
                                objUtil.ReadUserProfile(newpath, "ExchBackupINI.ini", "BACKEDUP STORAGE GROUPS", "SG" + Convert.ToString(nSGCount1), ref sData);
                                if (sData.Length > 1)
                                {
                                    sSGInfo = sSGInfo + "\b" + sData;
                                    string sSGNoInfo = "";
                                    string sSGNoTag = "BKP INFO OF->" + sData;
                                    string sKeyName = "NODB";
                                    objUtil.ReadUserProfile(newpath, "ExchBackupINI.ini", sSGNoTag, sKeyName, ref sSGNoInfo);
                                    if (sSGNoInfo.Length >= 1)
                                    {
                                        int nDBcount = Convert.ToInt32(sSGNoInfo);
                                        sSGInfow = "";
                                        for (int nDbCount = 1; nDbCount <= nDBcount; nDbCount++)
                                        {
                                            string sdata2 = "";
                                            objUtil.ReadUserProfile(GetEndIndex(sIniFilePath), "ExchBackupINI.ini", "BKP INFO OF->" + sData, "DB" + Convert.ToString(nDbCount), ref sdata2);
                                            // Each pass wraps the previous text: with DB1=A and
                                            // DB2=B this gives A\b\b and then B\bA\b\b\b, a
                                            // reversed list whose extra empty entries are dropped
                                            // by readers that skip empty parts.
                                            sSGInfow = sdata2 + "\b" + sSGInfow + "\b";
                                        }
                                    }
                                    // Each group is keyed by its own name, next to the server key
                                    // that is added after the loop.
                                    Exchgangeinfo.Add(sData, sSGInfow);
                                }
                            }
                            // The server key maps to the group names, each prefixed by '\b', for
                            // example \bSG1\bSG2.
                            Exchgangeinfo.Add(sServername, sSGInfo);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "ReadExchangeBackupIni");
            }
        }

        /// <summary>
        ///  Creates the ini file of restored databases.
        /// </summary>
        /// <param name="Exchgangeinfo"></param>
        /// <param name="m_Folderpath"></param>
        /// <param name="Storagepath"></param>
        /// <param name="nversion"></param>
        /// <param name="nStgCount"></param>
        /// <param name="dbcount"></param>
        public void WriteExchangeProfile(ref Hashtable Exchgangeinfo, string m_Folderpath, string Storagepath, int nversion, ref int nStgCount, ref int dbcount)
        {
            try
            {
                // Storagepath holds the selected tree nodes separated by '\b', each a group name
                // or group\database; nStgCount and dbcount are running totals from the caller, so
                // numbering continues from the values passed in.
                List<string> arrayList = new System.Collections.Generic.List<string>();
                Hashtable sgname = new Hashtable();
                Hashtable db_name = new Hashtable();
                /*SPLIT DIRECTORY*/
                string[] sStoragepath = Storagepath.Split(new char[] { '\b' });
                string AppPath = Util.GetLocalPath();
                // Both copies of ExchRestoreINI.ini, under the local path and under the
                // application path, are deleted first so entries from an earlier selection do not
                // mix with this one.
                Util.Delete(false, AppPath + "\\IBCOMMON\\\\ExchRestoreINI.ini");
                Util.Delete(false, BriveDor.ViewModels.Utility.CurrentUserData.AppPath + "\\IBCOMMON\\\\ExchRestoreINI.ini");
                for (int i = 0; i < sStoragepath.Length; i++)
                {
                    string SGName = "";
                    if (sStoragepath[i] != System.String.Empty)
                    {
                        int nindex = sStoragepath[i].IndexOf("\\");
                        // The group is the text before the first backslash: SG1\DB2 gives SG1, and
                        // a bare SG1 stays as it is.
                        SGName = nindex >= 0 ? sStoragepath[i].Substring(0, nindex) : sStoragepath[i];
                        List<string> m_enumFiles = new System.Collections.Generic.List<string>();
                        // The whole backup folder is enumerated recursively again for every
                        // selected node; the list is only used to test whether some file path
                        // starts with the folder plus a group name.
                        GetFolderSizeitems(m_Folderpath, "*.*", false, ref m_enumFiles);
                        objUtil.Write_Trace("File List : " + String.Join("+", m_enumFiles.ToArray()) + "\r\nApp data path : " + AppPath);


                        int nIndexI = m_Folderpath.IndexOf(ResourceDictionary.Resources.GetResource("ELMERAIDRIVEEXCHBACKUPSET"));
                        List<string> StoreNa = new System.Collections.Generic.List<string>();
                        // Each key of Exchgangeinfo, a server or group name, is tested against the
                        // files; the first file under m_Folderpath plus that key ends the file
                        // loop, but only when the key equals the node's group.
                        foreach (string item in Exchgangeinfo.Keys)
                        {

                            string sValue = m_Folderpath + item;
                            for (int k = 0; k < m_enumFiles.Count; k++)
                            {
                                if (m_enumFiles[k].Length >= sValue.Length)
                                {
                                    if (m_enumFiles[k].Substring(0, sValue.Length) == sValue)
                                    {
                                        if (SGName.IndexOf('\\') > 0)
                                        {
                                            SGName = SGName.Substring(0, SGName.IndexOf('\\'));
                                        }
                                        if (SGName == item)
                                        {
                                            // sgname remembers groups already written across all
                                            // selected nodes, so a group reached through two of
                                            // its databases is counted in NOSG once; the group is
                                            // still added to StoreNa for this node before the
                                            // early break.
                                            object existingSG = sgname[item];
                                            if (existingSG == null)
                                            {
                                                sgname.Add(item, item);
                                                // nStgCount numbers the SG keys: with 0 passed in,
                                                // the first new group writes NOSG=1 and SG1=<group>,
                                                // the next NOSG=2 and SG2.
                                                nStgCount = nStgCount + 1;
                                                // For version 2007 the group list is written to the
                                                // application-path copy as well as to the local-path
                                                // copy below.
                                                if (nversion == 2007)
                                                {
                                                    objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, "\\IBCOMMON\\ExchRestoreINI.ini", "RESTORE INFORMATION", "NOSG", nStgCount.ToString());
                                                    objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, "\\IBCOMMON\\ExchRestoreINI.ini", "RESTORE INFORMATION", "SG" + nStgCount.ToString(), item);
                                                }
                                                objUtil.Write_Trace("App data path1 : " + AppPath);
                                                objUtil.WriteUserProfile(AppPath, "\\IBCOMMON\\ExchRestoreINI.ini", "RESTORE INFORMATION", "NOSG", nStgCount.ToString());
                                                objUtil.WriteUserProfile(AppPath, "\\IBCOMMON\\ExchRestoreINI.ini", "RESTORE INFORMATION", "SG" + nStgCount.ToString(), item);
                                            }
                                            StoreNa.Add(item);

                                            if (existingSG != null)
                                            {
                                                break;
                                            }
                                            // The log path is the matched folder prefix followed
                                            // by a Log Files folder; it is recorded under RST
                                            // OF-><group> only when that folder exists, in the
                                            // application-path copy for 2007 and in the local-path
                                            // copy otherwise.
                                            string sPath = (m_enumFiles[k]).Substring(0, sValue.Length) + "\\\\Log Files\\\\";
                                            if (Directory.Exists(sPath))
                                            {
                                                if (nversion == 2007)
                                                {
                                                    objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath, "\\IBCOMMON\\\\ExchRestoreINI.ini", "RST OF->" + item, item + "->LOG PATH", sPath);
                                                }
                                                else
                                                {
                                                    objUtil.WriteUserProfile(AppPath, "\\IBCOMMON\\\\ExchRestoreINI.ini", "RST OF->" + item, item + "->LOG PATH", sPath);
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Second pass: for each matched group, every non-empty database name from
                        // its '\b' list is tested against the selected node.
                        for (int n = 0; n < StoreNa.Count; n++)
                        {
                            object o = Exchgangeinfo[StoreNa[n]];
                            if (o != null)
                            {
                                string[] ExArray = o.ToString().Split(new char[] { '\b' });
                                for (int k = 0; k < ExArray.Length; k++)
                                {
                                    if (ExArray[k] != "")
                                    {
                                        string selectednodepath = sStoragepath[i];
                                        string EpInfo = StoreNa[n] + "\\" + ExArray[k];
                                        string str = string.Empty;
                                        if (EpInfo.Length > selectednodepath.Length)
                                        {
                                            str = EpInfo.Substring(0, selectednodepath.Length);
                                        }
                                        // A node matches when it equals group\database or is a
                                        // strictly shorter leading part of it; for example node
                                        // SG1 against SG1\DB2 gives str = SG1, so selecting a
                                        // group reaches its databases.
                                        if (selectednodepath == EpInfo || str == selectednodepath)
                                        {
                                            string Sch_Status = "";
                                            string s_Key = "Status " + StoreNa[n];
                                            string s_Key1 = ExArray[k];
                                            // Reads the status that GetExchangeStatusinfo recorded
                                            // under Status <group>, keyed by database name; only
                                            // cdoexmOffline or an empty value lets the database be
                                            // written, and any other status is only traced.
                                            objUtil.ReadUserProfile(AppPath + "\\IBCOMMON\\", "ExchSystemPathRestore.ini", s_Key, s_Key1, ref Sch_Status);
                                            if (Sch_Status == "cdoexmOffline" || Sch_Status == "")
                                            {
                                                string checkDBName = StoreNa[n] + "\\" + ExArray[k];
                                                string epInfoPrefix = string.Empty;
                                                if (EpInfo.Length > selectednodepath.Length)
                                                {
                                                    epInfoPrefix = EpInfo.Substring(0, selectednodepath.Length);
                                                }
                                                // db_name is keyed by the selected node rather than
                                                // by the database, so each selected node adds at
                                                // most one database entry over the whole call.
                                                if ((selectednodepath == checkDBName || epInfoPrefix == selectednodepath) && db_name[selectednodepath] == null)
                                                {
                                                    db_name.Add(selectednodepath, selectednodepath);
                                                    // dbcount is one running total for all groups: if
                                                    // SG1 takes DB1 and a database of SG2 comes next,
                                                    // SG2 gets DB2 and NODB=2.
                                                    dbcount = dbcount + 1;
                                                    // An empty status writes to the application-path
                                                    // copy and cdoexmOffline to the local-path copy;
                                                    // each writes NODB, <db>->BKP PATH as m_Folderpath
                                                    // followed by group\db\, and DB<n>=<db>.
                                                    if (Sch_Status == "")
                                                    {
                                                        objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], "NODB", dbcount.ToString());
                                                        objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], ExArray[k] + "->BKP PATH", m_Folderpath + StoreNa[n] + "\\" + ExArray[k] + "\\");
                                                        objUtil.WriteUserProfile(BriveDor.ViewModels.Utility.CurrentUserData.AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], "DB" + dbcount.ToString(), ExArray[k]);
                                                    }
                                                    else
                                                    {
                                                        objUtil.WriteUserProfile(AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], "NODB", dbcount.ToString());
                                                        objUtil.WriteUserProfile(AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], ExArray[k] + "->BKP PATH", m_Folderpath + StoreNa[n] + "\\" + ExArray[k] + "\\");
                                                        objUtil.WriteUserProfile(AppPath + "\\IBCOMMON\\", "\\ExchRestoreINI.ini", "RST OF->" + StoreNa[n], "DB" + dbcount.ToString(), ExArray[k]);
                                                    }

                                                    arrayList.Add(StoreNa[n] + "\\" + ExArray[k]);
                                                }
                                            }
                                            else
                                            {
                                                objUtil.Write_Trace("Unable Reastore the Database");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "WriteExchangeProfile");
            }
        }
        /// this is a method that gets the folder size of the backuped locations.
        public void GetFolderSizeitems(string sEnumPath, string SearchCriteria, bool bFile, ref List<string> m_enumFiles)
        {
            // Recursively collects full file paths under sEnumPath into m_enumFiles with
            // FindFirstFile and FindNextFile, descending into each subfolder; no sizes are added
            // up, only paths are gathered, and the caller in this class passes bFile as false.
            IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            IntPtr hSearchHandle = new IntPtr(-1);
            string sFoundFileName = "";
            UtilDeclare.WIN32_FIND_DATA fData = new UtilDeclare.WIN32_FIND_DATA();
            Boolean bResult = false;
            string sFullPath = "";
            string sDirectory = "";
            string sSearchPath = "";
            string sPreText = "\\\\?\\";
            int count = 0;
            try
            {
                sDirectory = sEnumPath;
                if (!bFile)
                {
                    // A one-character path is taken as a drive letter, so C becomes C:\ before the
                    // search pattern is appended.
                    if (sDirectory.Length == 1)
                    {
                        sDirectory += @":\";
                    }
                    if (!sDirectory.EndsWith(@"\"))
                    {
                        sDirectory += @"\";
                    }
                    // Example: D:\Bk with *.* searches D:\Bk\*.* followed by an explicit NUL
                    // terminator.
                    sSearchPath = sDirectory + SearchCriteria + "\0";
                }
                else
                {
                    sSearchPath = sDirectory;
                }
                // Search paths longer than 240 characters get the \\?\ extended-length prefix,
                // which lets the Win32 find functions accept paths beyond the usual MAX_PATH
                // limit.
                if (sSearchPath.Length > 240)
                {
                    hSearchHandle = UtilDeclare.FindFirstFile(sPreText + sSearchPath, out fData);

                }
                else
                {
                    hSearchHandle = UtilDeclare.FindFirstFile(sSearchPath, out fData);
                }
                if (hSearchHandle != INVALID_HANDLE_VALUE)
                {
                    do
                    {
                        // The one-millisecond sleep for each entry paces the enumeration, so a
                        // large tree takes at least one millisecond per entry found.
                        System.Threading.Thread.Sleep(1);
                        count = count + 1;
                        sFoundFileName = Util.StripNull(fData.cFileName, false);
                        // The . and .. entries are skipped so the recursion does not revisit the
                        // current or the parent folder.
                        if (sFoundFileName != "." && sFoundFileName != "..")
                        {
                            fData.cFileName = Util.StripNull(fData.cFileName, false);
                            if (fData.cFileName.CompareTo("") == 0)
                            {
                                bResult = UtilDeclare.FindNextFile(hSearchHandle, out fData);
                                continue;
                            }
                            if (!bFile)
                            {
                                sFullPath = fData.cFileName;
                            }
                            if (count % 10 == 0)
                            {
                                count = 0;
                            }
                            // Entries whose attributes are exactly Directory, Hidden and System
                            // together are skipped; the test is an equality, so a folder carrying
                            // any further attribute bit still passes.
                            if (UtilDeclare.GetFileAttributes(sDirectory + sFullPath) != (int)(FileAttributes.Directory | FileAttributes.Hidden | FileAttributes.System))
                            {
                                // Folders recurse with the same pattern and the same shared list;
                                // everything else is appended as folder plus name, for example
                                // D:\Bk\SG1\a.edb.
                                if (sFullPath != "" && ((fData.dwFileAttributes & System.IO.FileAttributes.Directory) != 0))
                                {
                                    GetFolderSizeitems(sDirectory + sFullPath, SearchCriteria, bFile, ref m_enumFiles);
                                }
                                else
                                {
                                    m_enumFiles.Add(sDirectory + sFullPath);
                                }
                            }
                        }
                        bResult = UtilDeclare.FindNextFile(hSearchHandle, out fData);
                    } while (bResult);
                    // Closing resets the handle to the invalid value, so the check after this
                    // block does not close it a second time.
                    if (hSearchHandle != INVALID_HANDLE_VALUE)
                    {
                        UtilDeclare.FindClose(hSearchHandle);
                        hSearchHandle = INVALID_HANDLE_VALUE;
                    }
                }
                if (hSearchHandle != INVALID_HANDLE_VALUE)
                {
                    UtilDeclare.FindClose(hSearchHandle);
                    hSearchHandle = INVALID_HANDLE_VALUE;
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "GetFolderSizeitems");
            }
        }

        /// <summary>
        /// Runs a restore helper chosen by VersionExch, passing TempPath and ExchIniPath through
        /// the EXCHRESTORE section of IBCOMMON\ExRestStatus.ini under the local path, and returns
        /// true only if the helper leaves Status=1 there; the file is deleted first so a Status
        /// from an earlier run cannot count as success.
        /// </summary>
        public bool ExchSrvrRestore(string TempPath, string ExchIniPath, long VersionExch)
        {
            string sBackupArg = "";
            string AppPath = "";
            string sExeName = "";
            bool bRet = true;
            //[Moved IBCommon to IBLocal]
            string sIBSetPath = Util.GetLocalPath();
            string sExchBackup64Exe = ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP64EXE");
            try
            {
                // The short form of the application path serves both as the helper folder and as
                // the suffix of the 2007 and default arguments.
                AppPath = Util.GetShortPath(CurrentUserData.AppPath + "\\"); ;
                Util.Delete(false, sIBSetPath + "\\IBCOMMON\\ExRestStatus.ini");

                /*OS independency*/
                objUtil.WriteUserProfile(sIBSetPath + "\\IBCOMMON\\", "ExRestStatus.ini", "EXCHRESTORE", "RestTempPath", TempPath + "\\\\");
                objUtil.WriteUserProfile(sIBSetPath + "\\IBCOMMON\\", "ExRestStatus.ini", "EXCHRESTORE", "BackupINIFilePath", ExchIniPath);
                // 2007 runs the IB_ID_EXCHBKP64EXE helper and any unlisted version the
                // IB_ID_EXCHBKPEXE helper, both with argument ' 2' plus the short app path; 2010
                // passes only the resource executable name with no folder, and 2013 the quoted
                // full path, both with no arguments.
                if (VersionExch == 2007)
                {
                    sBackupArg = " 2" + AppPath;
                    sExeName = "\"" + Path.Combine(AppPath + sExchBackup64Exe) + "\"";
                }
                else if (VersionExch == 2010)
                {
                    sExeName = IB_ID_EXCHBKP2010EXE;
                }
                else if (VersionExch == 2013)
                {
                    sExeName = $"\"{AppPath}{IB_ID_EXCHBKP2013EXE}\"";
                }
                else
                {
                    sBackupArg = " 2" + AppPath;
                    sExeName = "\"" + AppPath + IB_ID_EXCHBKPEXE + "\"";
                }

                ShellExecuteforSQlExchange(sExeName, sBackupArg);
                string Status = "";
                objUtil.ReadUserProfile(sIBSetPath + "\\IBCOMMON\\", "ExRestStatus.ini", "EXCHRESTORE", "Status", ref Status);
                // Any Status other than exactly 1, including empty when the helper never ran,
                // gives false.
                bRet = Status == "1" ? true : false;
            }
            catch (Exception ex)
            {
                bRet = false;
                Log("MSExchangeServer", ex.Message.ToString(), "ExchSrvrRestore");
            }
            return bRet;
        }


        /// <summary>
        /// Only an ExchangeVersion of 2013 selects the 2013 helper; 2010, 0 and every other value
        /// select the 2010 one.
        /// </summary>
        public string ExeName
        {
            get
            {
                return ExchangeVersion != 2013 ? IB_ID_EXCHBKP2010EXE : IB_ID_EXCHBKP2013EXE;
            }
        }

        #region 2010_2013 From VSS
        /// <summary>
        /// Walks every storage group on this machine through the CDOEXM objects and records in
        /// IBCOMMON\ExchSystemPathRestore.ini, under the local path, each group's system path, the
        /// numbered group and database names and each store's status. Returns false after any
        /// exception, and the file may then be only partly written.
        /// </summary>
        public bool GetExchangeStatusinfo()
        {
            try
            {
                //[Moved IBCommon to IBLocal]
                string AppPath = Util.GetLocalPath();
                string WinBriveDor = AppPath + "\\" + IBCOMMON + "\\" + "ExchSystemPathRestore.ini";
                // One instance of each CDOEXM class is reused: its DataSource is reopened for
                // every group or store URL in turn.
                ExchangeServerClass vExchangeServer = new ExchangeServerClass();
                IStorageGroup vStorageGrp = new StorageGroupClass();
                MailboxStoreDB vMailBoxStr = new MailboxStoreDBClass();
                PublicStoreDB vPublicStr = new PublicStoreDBClass();
                string servername = Environment.MachineName;
                // The server object is opened by the local machine name, so only the Exchange
                // server on this computer is read.
                vExchangeServer.DataSource.Open(servername, null, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adOpenIfExists, RecordOpenOptionsEnum.adOpenSource, null, null);
                int nsgcount = 0;
                int nsg = 0;
                string temp = "";
                foreach (object exchstorageeng in (IEnumerable)vExchangeServer.StorageGroups)
                {
                    // Groups are numbered from 1 in enumeration order; NOSG is rewritten on each
                    // pass, so it ends as the total count.
                    nsg++;
                    vStorageGrp.DataSource.Open(exchstorageeng.ToString(), null, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adOpenIfExists, ADODB.RecordOpenOptionsEnum.adOpenSource, null, null);
                    temp = "SG" + Convert.ToString(nsg);
                    string section = vStorageGrp.Name;
                    objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "SYSPATH", vStorageGrp.Name, vStorageGrp.SystemFilePath);
                    objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "EXCHDETAILS", temp, vStorageGrp.Name);
                    objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "EXCHDETAILS", "NOSG", Convert.ToString(nsg));
                    nsgcount = 0;
                    // nsgcount restarts at 0 for each group and keeps counting through the public
                    // stores, so mailbox stores A and B plus public store P record DB1=A, DB2=B,
                    // DB3=P and NODB=3.
                    foreach (string exchstoragegrp in (IEnumerable)vStorageGrp.MailboxStoreDBs)
                    {
                        nsgcount++;
                        vMailBoxStr.DataSource.Open(exchstoragegrp, null, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adOpenIfExists, ADODB.RecordOpenOptionsEnum.adOpenSource, null, null);
                        temp = "DB" + nsgcount.ToString();
                        // These console lines are for diagnostics only; the INI entries below are
                        // what other code reads.
                        Console.WriteLine("Store Name: " + vMailBoxStr.Name);
                        Console.WriteLine("Status: " + vMailBoxStr.Status);
                        Console.WriteLine("Storage Quota Limit: " + vMailBoxStr.StoreQuota);
                        Console.WriteLine("Over Quota Limit: " + vMailBoxStr.OverQuotaLimit);
                        Console.WriteLine("HardLimit: " + vMailBoxStr.HardLimit);
                        Console.WriteLine("");
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", section, temp, vMailBoxStr.Name);
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", section, "NODB", Convert.ToString(nsgcount));
                        // Status.ToString() gives the enum member name, which is the text
                        // WriteExchangeProfile compares with cdoexmOffline.
                        temp = vMailBoxStr.Status.ToString();
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "Status " + section, vMailBoxStr.Name, temp);
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "Status " + section, "NODB", nsgcount.ToString());

                    }
                    foreach (string exchstoragegrp in (IEnumerable)vStorageGrp.PublicStoreDBs)
                    {
                        vPublicStr.DataSource.Open(exchstoragegrp, null, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adOpenIfExists, ADODB.RecordOpenOptionsEnum.adOpenSource, null, null);
                        Console.WriteLine("Store Name: " + vPublicStr.Name);
                        Console.WriteLine("Status: " + vPublicStr.Status);
                        Console.WriteLine("");
                        nsgcount++;
                        temp = "DB" + nsgcount.ToString();
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", section, temp, vPublicStr.Name);
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", section, "NODB", nsgcount.ToString());
                        temp = vPublicStr.Status.ToString();
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "Status " + section, vPublicStr.Name, temp);
                        objUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON, "ExchSystemPathRestore.ini", "Status " + section, "NODB", nsgcount.ToString());

                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "GetExchangeStatusinfo");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores the listed databases from the backup at ExchDest and returns true unless
        /// restorefailure.txt or mountfailure.txt exists in IBCOMMON under the local path
        /// afterwards; those markers and three other trace or status files are deleted first so
        /// leftovers from an earlier run cannot decide the result.
        /// </summary>
        public bool ExchangeRestore(List<string> Db_List, string Sch_Username, string ExchDest, string sRecDBName, long exchangeversion)
        {
            bool bRet = true;
            // Setting ExchangeVersion here changes which helper ExeName returns, for this call and
            // for later calls on the instance.
            ExchangeVersion = exchangeversion;
            try
            {
                //[Moved IBCommon to IBLocal]
                string AppPath = Util.GetLocalPath();
                string AppPath2 = Util.GetShortPath(CurrentUserData.ExePath) + "\\" + ExeName;
                string ExchArgument = "";
                Util.Delete(false, AppPath + "\\IBCOMMON\\restorefailure.txt");
                Util.Delete(false, AppPath + "\\IBCOMMON\\mountfailure.txt");
                Util.Delete(false, AppPath + "\\IBCOMMON\\mount.txt");
                Util.Delete(false, AppPath + "\\IBCOMMON\\ExchangeVSS_Trace.txt");
                Util.Delete(false, AppPath + "\\IBCOMMON\\VSS_status.txt");
                ExchDest = objUtil.GetUNCPath(ExchDest);
                string dbname = "";

                for (int i = 0; i < Db_List.Count; i++)
                {
                    // Each database gets a trailing '\b': SG1\DB1 and SG1\DB2 become
                    // SG1\DB1\bSG1\DB2\b, written as ASCII to RestoresetExch2010.txt in the user's
                    // IBCOMMON folder.
                    dbname = dbname + Db_List[i] + "\b";
                }
                string TempDbpath = AppPath + "\\IBCOMMON\\" + Sch_Username + "\\RestoresetExch2010.txt";
                objUtil.WriteFile(AppPath + "\\IBCOMMON\\" + Sch_Username, "\\RestoresetExch2010.txt", dbname, Encoding.ASCII, false);
                ExchArgument = @"""3"" """ + ExchDest + @"\"" """ + TempDbpath + @"""";
                // Doubling every backslash stops the trailing backslash of the quoted destination
                // from escaping its closing quote under standard command-line parsing; for example
                // "C:\B\" becomes "C:\\B\\".
                ExchArgument = ExchArgument.Replace(@"\", @"\\");
                var splitexch = string.Empty;
                // VSS_NOSPLIT=yes in the backup's ExchBackupINI.ini switches to the in-process
                // Exch_db restore instead of the helper executable; a non-empty sRecDBName turns
                // on redirection, and the recovery name and move path are passed as null.
                objUtil.ReadUserProfile(ExchDest + @"\", @"ExchBackupINI.ini", @"EXCHDB_BACKUP", "VSS_NOSPLIT", ref splitexch);
                if (splitexch.Trim().ToLowerInvariant() == "yes")
                {
                    var IsRedirect = false;
                    string RecoverDname = null;
                    string movepath = null;
                    if (!string.IsNullOrEmpty(sRecDBName))
                    {
                        IsRedirect = true;
                    }
                    Exch_db obje = new Exch_db();
                    obje.ExchangeRestore(ExchDest + @"\", TempDbpath, sRecDBName, RecoverDname, movepath, IsRedirect);
                }
                else
                {
                    ShellExecuteforSQlExchange(AppPath2, ExchArgument);
                }
                // Success comes only from the absence of the two failure markers, not from a
                // result returned by the helper or by Exch_db.
                bRet = File.Exists(AppPath + "\\IBCOMMON\\restorefailure.txt") == false;
                bRet = bRet && File.Exists(AppPath + "\\IBCOMMON\\mountfailure.txt") == false;
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "ExchangeRestore");
                return false;
            }
            return bRet;
        }
        #endregion
        /// <summary>
        /// Records Path in the ELMERAIDRIVE section of IBCOMMON\&lt;IBWINIDRIVEINI&gt; under the
        /// local path, under a key chosen by local: 1 gives APIEXCHANGE_LOCAL, 2 gives
        /// APIEXCHANGE_ONLINE and any other value APIEXCHANGE_EXPRESS. ExchVersion is written in
        /// every case, and DoBricklevelRestore and its worker read an ExchVersion key from a
        /// section of the same name.
        /// </summary>
        public static void WriteDestinationAndVersion(string Path, string version, int local, string driveLocation = "")
        {
            string sWinIni = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            string sCommon = ResourceDictionary.Resources.GetResource("IBCOMMON");
            string sElmeRaBriveDor = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            //[Moved IBCommon to IBLocal]
            string sIBSetPath = Util.GetLocalPath();
            Util objUtil = new Util(sIBSetPath, CurrentUserData.AppPath);
            if (local == 1)
            {
                objUtil.WriteUserProfile(sIBSetPath, string.Format(@"\{0}\{1}", sCommon, sWinIni), sElmeRaBriveDor, "APIEXCHANGE_LOCAL", Path);
            }
            else if (local == 2)
            {
                objUtil.WriteUserProfile(sIBSetPath, string.Format(@"\{0}\{1}", sCommon, sWinIni), sElmeRaBriveDor, "APIEXCHANGE_ONLINE", Path);
            }
            else
            {
                objUtil.WriteUserProfile(sIBSetPath, string.Format(@"\{0}\{1}", sCommon, sWinIni), sElmeRaBriveDor, "APIEXCHANGE_EXPRESS", Path);
            }


            objUtil.WriteUserProfile(sIBSetPath, string.Format(@"\{0}\{1}", sCommon, sWinIni), sElmeRaBriveDor, "ExchVersion", version);
        }
        /// <summary>
        /// To ShellExecute for SQL files
        /// </summary>
        /// <param name="Executepath">
        ///   Path of the executable through which the operation is performed
        /// </param>
        public static void ShellExecuteforSQlExchange(string Executepath, string sCmdLine)
        {
            // Blocks until the child exits, or returns at once if starting it throws, which is
            // only traced; callers learn the outcome from files the child leaves behind, not from
            // this method.
            try
            {
                // Standard output is redirected and read to the end. The loop then waits for exit
                // by polling every millisecond.
                Process SqlProcess = Process.Start(new ProcessStartInfo(Executepath, sCmdLine) { UseShellExecute = false, ErrorDialog = false, CreateNoWindow = true, RedirectStandardOutput = true });
                StreamReader sOut = SqlProcess.StandardOutput;
                // Draining standard output keeps the child from stalling on a full pipe; ReadToEnd
                // returns once the child closes its output.
                sOut.ReadToEnd();
                do
                {
                    System.Threading.Thread.Sleep(1);
                } while (SqlProcess.HasExited != true);
            }
            catch (Exception ex)
            {
                new Util(CurrentUserData.AppPath, CurrentUserData.ExePath).Write_Trace("MSExchangeServer: ShellExecuteforSQlExchange : " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Builds the server, instance and database tree through the native ExchangeAPI.dll and
        /// mirrors each level into ExchTreeInfo.ini under the local path. Returns false only when
        /// SetPrivilegeBkp or LoadExchangeDll fails; an IsExchange result of 0, a version other
        /// than 1 and any exception all return true with whatever was added so far.
        /// </summary>
        public bool FillExchangeViewfor2007(ref string ServerName, ref Hashtable m_ExchangeInfo)
        {
            try
            {
                string sServer = "";
                string sBuffer = "";
                string sAnnoName = "";
                char chrDel = '#';
                char[] arr;
                string[] sAnnoList = null;
                try
                {
                    // IsExchange also refreshes sExchangeVersion, which the version test below
                    // reads.
                    if (IsExchange() == 0)	// IS EXCHANGE
                    {
                        objUtil.Write_Trace("Unable to retrieve the information from Exchange Server.\\nPlease check if exchange server is running.");
                    }
                    else
                    {
                        long lExchVer = sExchangeVersion;
                        // Privilege setup has to succeed before the native library is loaded;
                        // failure of either step ends the call with false.
                        bool lpcbLoadDll = SetPrivilegeBkp();
                        if (!lpcbLoadDll)
                        {
                            objUtil.Write_Trace("Error in SetPrivilegeBkp");
                            return lpcbLoadDll;
                        }
                        if (!LoadExchangeDll())
                        {
                            objUtil.Write_Trace("Error in LoadExchangeDll");
                            return false;
                        }

                        string serverNameBuffer = "";
                        // Buffers are pre-sized with spaces, 600 characters for the server name
                        // and 3000 for the registered applications, and passed as LPWStr; after
                        // each call the text is trimmed of spaces and then of NUL characters, the
                        // default char that new Char[1] holds.
                        serverNameBuffer = serverNameBuffer.PadLeft(600, Convert.ToChar(" "));

                        IntPtr InPt = new IntPtr(0);
                        int n = 0;

                        string String2 = "";
                        String2.PadLeft(600, Convert.ToChar(" "));

                        string appsBuffer = String2.PadLeft(3000, Convert.ToChar(" "));


                        sServer = serverNameBuffer;
                        sBuffer = appsBuffer;

                        // The tree is built only when the stored value is exactly 1; any other
                        // non-zero value returns true with nothing filled.
                        if (lExchVer == 1)
                        {
                            if (0 == GetServerName(sServer))
                            {
                                sExchangeServerName = sServer.Trim().Trim(new Char[1]);
                                sServer = sServer.Trim().Trim(new Char[1]);
                                ServerName = sServer;
                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", sServer);
                            }
                            // The registered names are '#'-separated; only the entry equal to
                            // Microsoft Information Store, ignoring case, is expanded.
                            if (0 == GetBackupRestoreRegistered("", sBuffer))
                            {
                                sBuffer = sBuffer.Trim().Trim(new Char[1]);
                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHAnnotName", sBuffer);
                                sAnnoList = sBuffer.Split(chrDel);
                                for (int i = 0; i < sAnnoList.Length; i++)
                                {
                                    if (sAnnoList[i].ToLowerInvariant() == "Microsoft Information Store".ToLowerInvariant())
                                    {
                                        m_ExchangeInfo.Add("EXCHAnnotName", "Microsoft Information Store");
                                        sAnnoName = "";
                                        sAnnoName = sAnnoName.PadLeft(6000, Convert.ToChar(" "));
                                        // Instance names for that entry, again '#'-separated, use
                                        // a 6000-character buffer, and the padded buffer is
                                        // written to EXCHInstanceNames before it is trimmed.
                                        GetInstanceNames(sServer, sAnnoList[i], sAnnoName);
                                        objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHInstanceNames", sAnnoName);
                                        sAnnoName = sAnnoName.Trim().Trim(new Char[1]);
                                        m_ExchangeInfo.Add(sServer, sAnnoName);
                                        arr = sAnnoName.ToCharArray();
                                        arr = sAnnoName.ToCharArray();
                                        string[] sInstanceNameList = sAnnoName.Split(new Char[1] { '#' });
                                        // Each non-empty instance gets its database names in a
                                        // fresh 600-character buffer, which is written untrimmed
                                        // under a section named after the instance and added to
                                        // the table only when the trimmed text is non-empty.
                                        for (int j = 0; j < sInstanceNameList.Length; j++)
                                        {
                                            if (sInstanceNameList[j] != "")
                                            {
                                                sAnnoName = "";
                                                sAnnoName = sAnnoName.PadLeft(600, Convert.ToChar(" "));
                                                GetDatabaseDisplaynames(sServer, sAnnoList[i], sInstanceNameList[j], sAnnoName);
                                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", sInstanceNameList[j], "EXCHDatabaseNames", sAnnoName);
                                                sAnnoName = sAnnoName.Trim().Trim(new Char[1]);
                                                if (sAnnoName != "")
                                                {
                                                    // Hashtable.Add throws on a repeated key, for
                                                    // example an instance with the same name as the
                                                    // server; the inner catch logs it and the rest of
                                                    // the tree is skipped.
                                                    m_ExchangeInfo.Add(sInstanceNameList[j], sAnnoName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log("MSExchangeServer", ex.Message.ToString(), "FillExchangeViewfor2007");
                }
            }
            catch (Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "FillExchangeViewfor2007");
            }
            return true;
        }
        /// <summary>
        /// Makes the same native calls as FillExchangeViewfor2007 and returns in the same cases; it
        /// differs by adding every non-empty instance even when its trimmed database text is empty,
        /// writing that trimmed text to the INI, and keying the instance list by the Server
        /// argument, which is assigned only when GetServerName returns 0.
        /// </summary>
        public bool FillExchangeviewfor2003(ref string Server, ref Hashtable ExchangeTree)
        {
            try
            {
                string sServer = "";
                string sBuffer = "";
                string sAnnoName = "";
                char chrDel = '#';
                char[] arr;
                string[] sAnnoList = null;
                try
                {
                    if (IsExchange() == 0)	// IS EXCHANGE
                    {
                        objUtil.Write_Trace("Unable to retrieve the information from Exchange Server.\\nPlease check if exchange server is running.");
                    }
                    else
                    {
                        long lExchVer = sExchangeVersion;
                        bool lpcbLoadDll = SetPrivilegeBkp();
                        if (!lpcbLoadDll)
                        {
                            objUtil.Write_Trace("Error in SetPrivilegeBkp");
                            return lpcbLoadDll;
                        }
                        if (!LoadExchangeDll())
                        {
                            objUtil.Write_Trace("Error in LoadExchangeDll");
                            return false;
                        }

                        string serverNameBuffer = "";
                        serverNameBuffer = serverNameBuffer.PadLeft(600, Convert.ToChar(" "));

                        IntPtr InPt = new IntPtr(0);
                        int n = 0;

                        string String2 = "";
                        String2.PadLeft(600, Convert.ToChar(" "));

                        string appsBuffer = String2.PadLeft(3000, Convert.ToChar(" "));


                        sServer = serverNameBuffer;
                        sBuffer = appsBuffer;

                        if (lExchVer == 1)
                        {
                            if (0 == GetServerName(sServer))
                            {
                                sExchangeServerName = sServer.Trim().Trim(new Char[1]);
                                sServer = sServer.Trim().Trim(new Char[1]);
                                Server = sServer;
                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", sServer);
                            }
                            if (0 == GetBackupRestoreRegistered("", sBuffer))
                            {
                                sBuffer = sBuffer.Trim().Trim(new Char[1]);
                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHAnnotName", sBuffer);
                                sAnnoList = sBuffer.Split(chrDel);
                                for (int i = 0; i < sAnnoList.Length; i++)
                                {
                                    if (sAnnoList[i].ToLowerInvariant() == "Microsoft Information Store".ToLowerInvariant())
                                    {
                                        ExchangeTree.Add("EXCHAnnotName", "Microsoft Information Store");
                                        sAnnoName = "";
                                        sAnnoName = sAnnoName.PadLeft(6000, Convert.ToChar(" "));
                                        GetInstanceNames(sServer, sAnnoList[i], sAnnoName);
                                        objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", "IBEXCHINFO", "EXCHInstanceNames", sAnnoName);
                                        sAnnoName = sAnnoName.Trim().Trim(new Char[1]);
                                        ExchangeTree.Add(Server, sAnnoName);
                                        arr = sAnnoName.ToCharArray();
                                        arr = sAnnoName.ToCharArray();
                                        string[] sInstanceNameList = sAnnoName.Split(new Char[1] { '#' });
                                        for (int j = 0; j < sInstanceNameList.Length; j++)
                                        {
                                            sAnnoName = "";
                                            sAnnoName = sAnnoName.PadLeft(600, Convert.ToChar(" "));

                                            if (sInstanceNameList[j] != "")
                                            {
                                                GetDatabaseDisplaynames(sServer, sAnnoList[i], sInstanceNameList[j], sAnnoName);
                                                sAnnoName = sAnnoName.Trim().Trim(new Char[1]);
                                                ExchangeTree.Add(sInstanceNameList[j], sAnnoName);
                                                objUtil.WriteUserProfile(Util.GetLocalPath(), "\\ExchTreeInfo.ini", sInstanceNameList[j], "EXCHDatabaseNames", sAnnoName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log("MSExchangeServer", ex.Message.ToString(), "FillExchangeviewfor2003");
                }
            }
            catch (Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "FillExchangeviewfor2003");
            }
            return true;
        }
        /// <summary>
        /// Runs the helper named by ExeName with argument 4, then fills m_ExchangeInfo from
        /// ExchTreeInfo.ini in the app data folder: each server maps to its '\b'-separated database
        /// list, and each server\database key to that database's own value. SRName is appended to,
        /// not cleared, and the method returns true in every case, including a missing file.
        /// </summary>
        public bool FillMailboxfortree(ref List<string> SRName, ref Hashtable m_ExchangeInfo)
        {
            try
            {
                string sInfo = string.Empty;

                // A new table replaces the caller's reference, so entries the caller had before
                // are not in the table that comes back.
                m_ExchangeInfo = new Hashtable();
                ShellExecuteforSQlExchange(CurrentUserData.ExePath + "\\" + ExeName, "4");

                if (File.Exists(Util.GetAppDataPath() + "\\ExchTreeInfo.ini"))
                {
                    objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHANGE", ref sInfo);
                    if (!string.IsNullOrEmpty(sInfo))
                    {
                        sInfo = string.Empty;
                        objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", "EXCHServer", ref sInfo);
                        string[] Servers = sInfo.Split('\b');

                        // Two or more parts after splitting on '\b' are treated as multiple
                        // servers, so SRV1 followed by a trailing separator also takes this
                        // branch, and its empty part is skipped.
                        if (Servers.Length >= 2) // Multiple Servers
                        {
                            foreach (string Server in Servers)
                            {
                                if (!string.IsNullOrEmpty(Server))
                                {
                                    SRName.Add(Server);
                                    sInfo = string.Empty;
                                    // In the multi-server layout each server's list sits under key
                                    // Exchdatabase in a section named after the server; the
                                    // single-server layout below reads it from key <server> in
                                    // IBEXCHINFO.
                                    objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", Server, "Exchdatabase", ref sInfo);
                                    try
                                    {
                                        // A repeated server name makes Add throw; the handler
                                        // removes the old entry and adds again, so the last value
                                        // read wins.
                                        m_ExchangeInfo.Add(Server, sInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        objUtil.Write_Trace("Error in FillMailboxfortree - removing the item: " + ex.Message.ToString());
                                        objUtil.Write_Trace("Error in FillMailboxfortree - removing the item name: " + Server);
                                        m_ExchangeInfo.Remove(Server);
                                        m_ExchangeInfo.Add(Server, sInfo);
                                    }
                                    if (!string.IsNullOrEmpty(sInfo))
                                    {
                                        string[] sFileServer = sInfo.Split('\b');
                                        for (int k = 0; k < sFileServer.Length; k++)
                                        {
                                            if (sFileServer[k] != string.Empty)
                                            {
                                                sInfo = string.Empty;
                                                objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", Server, sFileServer[k], ref sInfo);
                                                if (!string.IsNullOrEmpty(sInfo))
                                                {
                                                    // Example: server SRV1 with list DB1\bDB2 adds keys
                                                    // SRV1\DB1 and SRV1\DB2 when section SRV1 has
                                                    // non-empty values for them; a repeated key here
                                                    // throws to the outer catch and ends the fill.
                                                    m_ExchangeInfo.Add(Server + "\\" + sFileServer[k], sInfo);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else // single Server
                        {
                            // Single-server case: the whole EXCHServer value, which may be empty,
                            // is used as the server name.
                            string Server = sInfo;
                            SRName.Add(sInfo);
                            sInfo = string.Empty;
                            objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", "IBEXCHINFO", Server, ref sInfo);
                            try
                            {
                                m_ExchangeInfo.Add(Server, sInfo);
                            }
                            catch (Exception ex)
                            {
                                objUtil.Write_Trace("Error in FillMailboxfortree - removing the item: " + ex.Message.ToString());
                                objUtil.Write_Trace("Error in FillMailboxfortree - removing the item name: " + Server);
                                m_ExchangeInfo.Remove(Server);
                                m_ExchangeInfo.Add(Server, sInfo);
                            }
                            if (!string.IsNullOrEmpty(sInfo))
                            {
                                string[] sFileServer = sInfo.Split('\b');
                                for (int k = 0; k < sFileServer.Length; k++)
                                {
                                    if (sFileServer[k] != string.Empty)
                                    {
                                        sInfo = string.Empty;
                                        objUtil.ReadUserProfile(Util.GetAppDataPath(), "ExchTreeInfo.ini", Server, sFileServer[k], ref sInfo);
                                        if (!string.IsNullOrEmpty(sInfo))
                                        {
                                            m_ExchangeInfo.Add(Server + "\\" + sFileServer[k], sInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "FillMailboxfortree");
            }
            return true;
        }
        /// <summary>
        /// Starts a mailbox-level restore of strRestoreMailBoxname into Destinationpath on a
        /// BackgroundWorker and returns at once. It has to be called on a thread with a
        /// SynchronizationContext, such as the UI thread, because the completion handler shows its
        /// message box through that context; without one that step throws and is only logged.
        /// </summary>
        public void DoBricklevelRestore(string applicationpath, string Destinationpath, string username, string sessionfilename, string strRestoreMailBoxname)
        {
            try
            {
                uiContext = SynchronizationContext.Current;
                IsEBLRestoreInProgress = true;
                strRestoreMailBox = strRestoreMailBoxname;
                // A new worker is created for each call, while uiContext and strRestoreMailBox are
                // instance fields read by whichever worker is running, so running one restore per
                // instance at a time keeps them consistent.
                bgExchangeBrickRestore = new BackgroundWorker();
                bgExchangeBrickRestore.DoWork += new DoWorkEventHandler(bgExchangeBrickRestore_DoWork);
                bgExchangeBrickRestore.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgExchangeBrickRestore_RunWorkerCompleted);
                DateTime RestoreNow = System.DateTime.Now;
                // Hyphens stand in for colons and slashes, and two spaces separate the date from
                // the time, so the stamp can become part of the SessionLog file name built below.
                string sRestoreDateTime = string.Format("{0:MM-dd-yyyy  HH-mm-ss}", RestoreNow);

                objUtil.Write_Trace("Started Exchange Server brick level Restore");
                // The brick INI in the user's IBCOMMON folder gets the destination, a new
                // timestamped session log path and the main session log path under the
                // ELMERAIDRIVE section.
                objUtil.WriteUserProfile(applicationpath + "\\" + IBCOMMON + "\\" + username, EXCHBRICKINI, ELMERAIDRIVE, "EXCHRESTORE", Destinationpath);
                objUtil.WriteUserProfile(applicationpath + "\\" + IBCOMMON + "\\" + username, EXCHBRICKINI, ELMERAIDRIVE, "SessionLog", applicationpath + "\\IBCOMMON\\Session\\" + IDComponent.Utility.Constants.EXCH_BRICK_BKPSET + sRestoreDateTime);
                objUtil.WriteUserProfile(applicationpath + "\\" + IBCOMMON + "\\" + username, EXCHBRICKINI, ELMERAIDRIVE, "MainSessionLog", applicationpath + "\\IBCOMMON\\Session\\" + sessionfilename);
                string sOut = string.Empty;
                // Example: user u1 gives the argument ' 1u13', which the worker passes to the
                // brick executable when the version is neither 2010 nor 2013.
                string Argument = " 1" + username + "3";
                string ExeName = "\"" + CurrentUserData.ExePath + IDComponent.Utility.Constants.EXCH_BRICK_EXE + "\"";
                string sCmdLine = string.Empty;
                string regCmd = "\"" + applicationpath + IBREGEXE + "\" RegisterRedemption";
                string sVersion = string.Empty;
                objUtil.ReadUserProfile(Util.GetAppDataPath() + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", ref sVersion);
                // For versions other than 2010 and 2013 the registration tool is run with
                // RegisterRedemption first; this call blocks the calling thread, checking every
                // five seconds, until the tool exits.
                if (sVersion != "2013" && sVersion != "2010")
                {
                    ExecuteShellforSQlExchange("\"" + CurrentUserData.ExePath + IBREGEXE + "\"", " " + "RegisterRedemption");
                }

                // Old status and restore files are removed, an empty IBExchBrickRestore.txt is
                // created in the Session folder and the status file is set to 1 before the worker
                // starts; the completion handler later writes 0 to the file named by BRICKSTATUS
                // under the app data path.
                Util.Delete(false, applicationpath + IBCOMMON + "\\" + "IBExchBrickRestoreStatus.txt");
                Util.Delete(false, applicationpath + "\\" + IBCOMMON + "\\" + "Session\\" + "restore\\IBExchBrickRestore.txt");
                try
                {
                    SecureFile.CreateEmptyFile(applicationpath + "\\" + IBCOMMON + "\\" + "Session\\IBExchBrickRestore.txt");
                }
                catch (System.Exception ex)
                {
                    Log("MSExchangeServer", ex.Message.ToString(), "DoBricklevelRestore");
                }
                WriteExchangeStatus(applicationpath + IBCOMMON + "\\" + "IBExchBrickRestoreStatus.txt", "1");

                // The progress tab is shown and reset here, on the calling thread, before the
                // worker sends any progress update.
                BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.IsProgressTabVisible = true;
                BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.ServerProgressVM.ProgressReset(false);
                // The worker receives the quoted brick executable, its argument line and the
                // destination in that order, and DoWork reads index 2 as the destination.
                sCmdLine = Argument;
                /*Worker thread start call*/

                bgExchangeBrickRestore.RunWorkerAsync(new string[] { ExeName, sCmdLine, Destinationpath });
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "DoBricklevelRestore");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and sets e.Result to the bool returned by
        /// ExecuteShellforSQlExchange; if the argument is not a string array, or in the
        /// non-2010/2013 path has fewer than two items, e.Result stays null and the completion
        /// handler reports failure.
        /// </summary>
        private void bgExchangeBrickRestore_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool is2010 = false;

                if (e.Argument is string[])
                {
                    string[] ActualArgument = e.Argument as string[];
                    string sVersion = string.Empty;
                    // ExchVersion is read again here rather than passed in, so the value in the
                    // INI when the worker starts decides which helper runs.
                    objUtil.ReadUserProfile(Util.GetAppDataPath() + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ExchVersion", ref sVersion);
                    if (sVersion == "2013" || sVersion == "2010")
                    {
                        is2010 = true;
                    }
                    if (is2010)
                    {
                        // Example: mailbox mb1 and destination D:\R give ClusterRestore "mb1"
                        // "D:\R"; the ClusterRestore text also turns on progress and cancel
                        // polling inside ExecuteShellforSQlExchange.
                        string RestoreArgs = "ClusterRestore " + "\"" + strRestoreMailBox + "\" " + "\"" + ActualArgument[2] + "\"";

                        if (sVersion == "2013")
                        {
                            // The version-specific helper first runs to completion with
                            // InitiateBkRs, and only its second run, with the restore arguments,
                            // becomes e.Result.
                            ExecuteShellforSQlExchange(string.Format("\"{0}{1}\"", CurrentUserData.ExePath + "\\", IDComponent.Utility.Constants.EXCH_2013_EXE), "InitiateBkRs");
                            System.Threading.Thread.Sleep(10);
                            e.Result = ExecuteShellforSQlExchange(string.Format("\"{0}{1}\"", CurrentUserData.ExePath + "\\", IDComponent.Utility.Constants.EXCH_2013_EXE), RestoreArgs);
                        }
                        // This check is chained to the 2013 check above, so the else branch runs
                        // the brick executable only when the version is neither 2013 nor 2010.
                        else if (sVersion == "2010")
                        {
                            ExecuteShellforSQlExchange(string.Format("\"{0}{1}\"", CurrentUserData.ExePath + "\\", IDComponent.Utility.Constants.EXCH_2010_EXE), "InitiateBkRs");
                            System.Threading.Thread.Sleep(10);
                            e.Result = ExecuteShellforSQlExchange(string.Format("\"{0}{1}\"", CurrentUserData.ExePath + "\\", IDComponent.Utility.Constants.EXCH_2010_EXE), RestoreArgs);
                        }
                        else
                        {
                            e.Result = ExecuteShellforSQlExchange(string.Format("\"{0}{1}\"", CurrentUserData.ExePath + "\\", IDComponent.Utility.Constants.EXCH_BRICK_EXE), RestoreArgs);

                        }
                    }
                    else
                    {
                        // Versions other than 2010 and 2013 run the executable and argument line
                        // prepared by DoBricklevelRestore.
                        if (ActualArgument != null && ActualArgument.Length >= 2)
                        {
                            e.Result = ExecuteShellforSQlExchange(ActualArgument[0], ActualArgument[1]);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "bgExchangeBrickRestore_DoWork");
            }
        }

        /// <summary>
        /// Runs where the worker was started and reports the outcome: an e.Result of true shows the
        /// completion message, while false or null shows the failure message; the in-progress flag
        /// and event are cleared first, so listeners update even if the message box fails.
        /// </summary>
        private void bgExchangeBrickRestore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsEBLRestoreInProgress = false;
                IsRestoreinProgressevent?.Invoke(false);

                WriteExchangeStatus(Util.GetAppDataPath() + IBCOMMON + "\\" + BRICKSTATUS, "0");

                objUtil.Write_Trace("Completed Exchange Server brick level restore for mailbox");

                // Send blocks this handler until the message box call returns on the captured
                // context; a null uiContext throws here, and the catch only logs.
                uiContext.Send(x => BriveDorMessageBox.Show(LocalizationUtility.GetLocalizedMessage(e.Result as bool? == true ? "MSG_BRICK_RESTORECOMPLETE" : "MSG_BRICK_RESTOREFAILED"),
                       IDUserControlLib.ViewModels.MessageBoxServices.PopupType.Information,
                       IDUserControlLib.ViewModels.MessageBoxServices.WindowType.Normal,
                       false), null);
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "bgExchangeBrickRestore_RunWorkerCompleted");
            }
        }
        /// <summary>
        /// Starts the executable hidden with redirected output and waits for it, sleeping five
        /// seconds between exit checks, so even a fast helper takes at least five seconds. Returns
        /// true once the process has exited or been killed on cancel, without looking at the exit
        /// code, and false only when something throws, such as a failed start.
        /// </summary>
        public bool ExecuteShellforSQlExchange(string Executepath, string sCmdLine)
        {
            try
            {
                Util objUtile = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath);
                string strUserName = string.Empty;
                Stopwatch sWatch = null;
                try
                {
                    // The user name and stopwatch feed the progress calculation; a failure here is
                    // swallowed and leaves them empty or null for that calculation.
                    objUtile.ReadUserProfile(Util.GetAppDataPath() + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);
                    sWatch = new Stopwatch();
                    sWatch.Reset();
                    sWatch.Start();
                }
                catch
                {

                }
                // Surrounding quotes are trimmed and the path goes through FixPath, since callers
                // pass paths quoted for command lines.
                Process ExchangeProcess = Process.Start(new ProcessStartInfo(Util.FixPath(Executepath.Trim('"')), sCmdLine) { UseShellExecute = false, ErrorDialog = false, CreateNoWindow = true, RedirectStandardOutput = true });
                StreamReader sOut = ExchangeProcess.StandardOutput;
                // Output is drained on a background thread so the child cannot stall on a full
                // pipe while this loop keeps checking for exit and cancel.
                new Thread(() => sOut.ReadToEnd()) { IsBackground = true }.Start();
                do
                {

                    System.Threading.Thread.Sleep(5000);
                    // Only ClusterRestore runs update progress and check for cancel; on cancel the
                    // process is killed and the method still returns true, and the completion
                    // message is chosen from that value.
                    if (sCmdLine.Contains("ClusterRestore"))
                    {
                        BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.CalculateBrickRestoreProgress(strUserName, sWatch);
                        if (BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM.CheckForRestoreCancel())
                        {
                            objUtile.Write_Trace("Brick level restore operation canceled by user.");
                            ExchangeProcess.Kill();
                            break;
                        }
                    }
                } while (ExchangeProcess.HasExited != true);
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message, "ExecuteShellforSQlExchange");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Overwrites the file with the given text, 1 when a brick restore starts and 0 when it
        /// ends; write failures are only logged.
        /// </summary>
        public void WriteExchangeStatus(string Path, string Content)
        {
            try
            {
                SecureFile.WriteAllText(Path, Content);
            }
            catch (System.Exception ex)
            {
                Log("MSExchangeServer", ex.Message.ToString(), "WriteExchangeStatus");
            }
        }
        #endregion
        #region dllImports
        /// <summary>
        /// Native exports from ExchangeAPI.dll, resolved on first call; IsExchange and the two
        /// FillExchangeView methods use them and pass space-padded strings as LPWStr.
        /// </summary>
        [DllImport("ExchangeAPI.dll", EntryPoint = "IsExchangeInstalled")]
        private static extern long IsExchangeInstalled();
        [DllImport("ExchangeAPI.dll", EntryPoint = "FreeExchangeDll")]
        private static extern bool FreeExchangeDll();
        [DllImport("ExchangeAPI.dll", EntryPoint = "LoadExchangeDll")]
        private static extern bool LoadExchangeDll();
        [DllImport("ExchangeAPI.dll", EntryPoint = "SetPrivilegeBkp")]
        private static extern bool SetPrivilegeBkp();
        [DllImport("ExchangeAPI.dll", EntryPoint = "ReleasePrivilege")]
        private static extern bool ReleasePrivilege();
        [DllImport("ExchangeAPI.dll", EntryPoint = "GetServerName")]
        private static extern long GetServerName([MarshalAs(UnmanagedType.LPWStr)]string wszServername);
        [DllImport("ExchangeAPI.dll", EntryPoint = "GetBackupRestoreRegistered")]
        private static extern long GetBackupRestoreRegistered([MarshalAs(UnmanagedType.LPWStr)]string wszServername, [MarshalAs(UnmanagedType.LPWStr)]string wszRegisterApps);
        [DllImport("ExchangeAPI.dll", EntryPoint = "GetInstanceNames")]
        private static extern long GetInstanceNames(String wszServername, String wszAnnotation, [MarshalAs(UnmanagedType.LPWStr)] String wszInstancenames);
        [DllImport("ExchangeAPI.dll", EntryPoint = "GetDatabaseDisplaynames")]
        private static extern long GetDatabaseDisplaynames(String wszServername, String wszAnnotation, String wszInstancenames, [MarshalAs(UnmanagedType.LPWStr)] String wszDatabasename);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
    }

}
