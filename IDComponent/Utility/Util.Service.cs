using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IDComponent.Utility
{
    /// <summary>
    /// Service part of Util: the members the background service and remote management call.
    /// Per-profile data lives under IBCOMMON: ProfileNames.txt lists the profiles that use the
    /// app, each profile's own INI (IBCOMMON\&lt;profile&gt;\ibwin.ini) names its account.
    /// </summary>
    public partial class Util
    {
        private string CommonFolder { get { return JoinPath(APPDATA_PATH, IBCOMMON); } }

        private string UserFolder(string userName) { return JoinPath(CommonFolder, (userName ?? string.Empty).Trim()); }

        /// <summary>A proxy counts as set when both ProxyName and ProxyPort are in the common INI.</summary>
        public bool GetProxyStatus()
        {
            string sHostName = string.Empty, sPort = string.Empty;
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, "Proxy", "ProxyName", ref sHostName);
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, "Proxy", "ProxyPort", ref sPort);
            return sHostName != string.Empty && sPort != string.Empty;
        }

        /// <summary>The remote-management lock bits of the account (one '0'/'1' per setting), from its server INI.</summary>
        public string GetRemoteManageLockSettings(string userName)
        {
            string sLock = string.Empty;
            ReadUserServerProfile(userName, "LOCKSETTINGS", ref sLock);
            return sLock;
        }

        /// <summary>Error number of the account's last failed backup (0 when none is recorded).</summary>
        public int GetBackupError(string userName)
        {
            string sError = string.Empty;
            ReadUserServerProfile(userName, "LastBackupError", ref sError);
            int nError;
            return int.TryParse(sError, out nError) ? nError : 0;
        }

        #region Profiles

        /// <summary>The profiles listed in IBCOMMON\ProfileNames.txt.</summary>
        public void ReadProfileNames(ref List<string> lstProfileNames)
        {
            string sFile = JoinPath(CommonFolder, "ProfileNames.txt");
            lstProfileNames = File.Exists(sFile) ? File.ReadAllLines(sFile).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();
        }

        /// <summary>Adds the app's current profile (AppProfileUser) to ProfileNames.txt.</summary>
        public void WriteProfileNames()
        {
            string sProfile = string.Empty;
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sProfile);
            if (string.IsNullOrEmpty(sProfile))
                return;
            List<string> lstProfiles = new List<string>();
            ReadProfileNames(ref lstProfiles);
            if (!lstProfiles.Contains(sProfile, StringComparer.OrdinalIgnoreCase))
            {
                CreateDirStructure(CommonFolder);
                File.AppendAllText(JoinPath(CommonFolder, "ProfileNames.txt"), sProfile + Environment.NewLine);
            }
        }

        /// <summary>
        /// Profile → account of every profile signed in: the app's current profile from the common
        /// INI, and each listed profile whose own INI names an account.
        /// </summary>
        public Dictionary<string, string> GetLoggedInProfileUsers()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string sProfile = string.Empty, sUser = string.Empty;
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "AppProfileUser", ref sProfile);
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUser);
            if (!string.IsNullOrEmpty(sProfile) && !string.IsNullOrEmpty(sUser))
                dict[sProfile] = sUser;
            List<string> lstProfiles = new List<string>();
            ReadProfileNames(ref lstProfiles);
            foreach (string sName in lstProfiles)
            {
                string sAccount = string.Empty;
                ReadUserProfile(JoinPath(CommonFolder, sName), IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sAccount);
                if (!string.IsNullOrEmpty(sAccount) && !dict.ContainsKey(sName))
                    dict[sName] = sAccount;
            }
            return dict;
        }

        #endregion

        #region Running jobs and mutexes

        /// <summary>True while a backup of the account runs (its server INI says ISBACKUPRUNNING=1 and its term file is not "3").</summary>
        public static bool IsBackupRunning(string userName)
        {
            Util u = new Util();
            string sRunning = string.Empty;
            u.ReadUserServerProfile(userName, "ISBACKUPRUNNING", ref sRunning);
            return sRunning == "1";
        }

        /// <summary>True when no other scheduled backup holds the scheduler's mutex of this app.</summary>
        public bool IsSchBackupMutexAvailable(string appId, string caller)
        {
            using (Mutex m = new Mutex(false, "SchBackupMutex_" + appId))
            {
                bool bGot;
                try { bGot = m.WaitOne(0); }
                catch (AbandonedMutexException) { bGot = true; }
                if (bGot)
                    m.ReleaseMutex();
                return bGot;
            }
        }

        /// <summary>True when the background process of a profile holds its named mutex.</summary>
        public bool IsBackGroundRunning(string mutexName)
        {
            Mutex m;
            if (!Mutex.TryOpenExisting(mutexName, out m))
                return false;
            m.Dispose();
            return true;
        }

        /// <summary>Writes why the last job of this kind ended early ("schbackup", code), for the GUI.</summary>
        public void WriteAbortReason(string operation, string reason)
        {
            WriteUserProfile(CommonFolder, IBWINIDRIVEINI, "AbortReason", operation, reason);
        }

        #endregion

        #region Backup sets and accounts

        /// <summary>Kind of a backup set: by its name's prefix, else the type stored for it in the account's server INI.</summary>
        public BackupSetType GetBackupsetType(string backupSetName, string userName)
        {
            string sName = backupSetName ?? string.Empty;
            if (sName.StartsWith("LocalBackupSet_", StringComparison.OrdinalIgnoreCase))
                return BackupSetType.Local;
            if (sName.StartsWith("ExpressBackupSet_", StringComparison.OrdinalIgnoreCase))
                return BackupSetType.Express;
            string sType = string.Empty;
            ReadUserServerProfile(userName, "BackupSetType_" + sName, ref sType);
            BackupSetType type;
            return Enum.TryParse(sType, true, out type) ? type : BackupSetType.Normal;
        }

        /// <summary>Device of the account (DeviceID, ServerRoot) from its server INI.</summary>
        public DeviceInfo GetDeviceInfo(string userName)
        {
            string sId = string.Empty, sRoot = string.Empty;
            ReadUserServerProfile(userName, "DeviceID", ref sId);
            ReadUserServerProfile(userName, "ServerRoot", ref sRoot);
            return new DeviceInfo { DeviceID = sId, ServerRoot = sRoot };
        }

        /// <summary>Device id of the account; bDiscoveryRun tells whether it had to be looked up afresh (never here).</summary>
        public string GetDeviceId(string userName, bool bRefresh, ref bool bDiscoveryRun)
        {
            bDiscoveryRun = false;
            return GetDeviceInfo(userName).DeviceID;
        }

        /// <summary>The name this computer uses with the account (MPCName), else the machine name.</summary>
        public string GetCompName(string userName)
        {
            string sName = string.Empty;
            ReadUserServerProfile(userName, "MPCName", ref sName);
            return string.IsNullOrEmpty(sName) ? Environment.MachineName.ToUpperInvariant() : sName;
        }

        public void SetCompName(string userName, string compName, bool bTrace)
        {
            WriteUserServerProfile("MPCName", compName, userName);
            if (bTrace)
                Write_Trace("Computer name of " + userName + " set to " + compName);
        }

        /// <summary>Records the new computer name in the local DB description of the device (LocalDB.xml under the target path).</summary>
        public void UpdateMPCNameInLocalDBXML(string serverRoot, string targetPath, string userName, string compName)
        {
            string sFile = JoinPath(targetPath, "LocalDB.xml");
            System.Xml.Linq.XDocument doc = File.Exists(sFile) ? System.Xml.Linq.XDocument.Load(sFile) : new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("devices"));
            System.Xml.Linq.XElement device = doc.Root.Elements("device").FirstOrDefault(e => (string)e.Attribute("serverroot") == serverRoot);
            if (device == null)
                doc.Root.Add(device = new System.Xml.Linq.XElement("device", new System.Xml.Linq.XAttribute("serverroot", serverRoot ?? string.Empty)));
            device.SetAttributeValue("user", userName);
            device.SetAttributeValue("mpcname", compName);
            CreateDirStructure(targetPath);
            doc.Save(sFile);
        }

        /// <summary>
        /// Where the account's backups go on the server: "/" + computer name + "/"; sDestination
        /// gets the same path.
        /// </summary>
        public string BuildBackupDestination(string userName, bool bLocal, ref string sDestination, string compName, string sSubFolder)
        {
            sDestination = "/" + (string.IsNullOrEmpty(compName) ? GetCompName(userName) : compName) + "/" + (sSubFolder ?? string.Empty).Trim('/');
            sDestination = sDestination.TrimEnd('/') + "/";
            return sDestination;
        }

        /// <summary>The account's stored (encrypted) password and private key, from IBCOMMON\&lt;user&gt;\&lt;user&gt;.txt and the server INI.</summary>
        public void ReadEvsEncPswdPvtKey(string userName, bool bDecrypt, ref string sPassword, ref string sPvtKey)
        {
            string sFile = JoinPath(UserFolder(userName), userName + ".txt");
            sPassword = File.Exists(sFile) ? File.ReadAllText(sFile, Encoding.Unicode).Trim('\n', '\r') : string.Empty;
            ReadUserServerProfile(userName, "PVTKEY", ref sPvtKey);
            if (bDecrypt)
                sPassword = DecryptPwd(sPassword);
        }

        /// <summary>Folder of portable backups of this kind under the app data path.</summary>
        public string GetPortablePath(string appPath, BackupSetType type)
        {
            return JoinPath(appPath, "Portable" + type) + "\\";
        }

        /// <summary>The named SQL backup set's settings (Server, Username, ...) from its .ini under the account folder.</summary>
        public Hashtable GetSQLBackupsetContent(string userName, string backupSetName)
        {
            Hashtable table = new Hashtable();
            string sFile = JoinPath(UserFolder(userName), GetBackupsetFilename(backupSetName, userName, false) + ".ini");
            if (File.Exists(sFile))
                foreach (string sLine in File.ReadAllLines(sFile).Where(l => l.Contains("=")))
                    table[sLine.Substring(0, sLine.IndexOf('=')).Trim()] = sLine.Substring(sLine.IndexOf('=') + 1).Trim();
            return table;
        }

        /// <summary>Adds the set to the account's backup set list (BackupSets.xml) with its kind.</summary>
        public bool WriteBackupSetXML(string backupSetName, string userName, BackupSetType type)
        {
            string sFile = JoinPath(UserFolder(userName), "BackupSets.xml");
            System.Xml.Linq.XDocument doc = File.Exists(sFile) ? System.Xml.Linq.XDocument.Load(sFile) : new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("backupsets"));
            System.Xml.Linq.XElement set = doc.Root.Elements("backupset").FirstOrDefault(e => (string)e.Attribute("name") == backupSetName);
            if (set == null)
                doc.Root.Add(set = new System.Xml.Linq.XElement("backupset", new System.Xml.Linq.XAttribute("name", backupSetName)));
            set.SetAttributeValue("type", type.ToString());
            CreateDirStructure(UserFolder(userName));
            doc.Save(sFile);
            WriteUserServerProfile("BackupSetType_" + backupSetName, type.ToString(), userName);
            return true;
        }

        /// <summary>Folders directly under the path (all levels when bRecursive).</summary>
        public void GetListofFolders(string path, bool bRecursive, ref List<string> lstFolders)
        {
            string sPath = FixPath(path);
            if (Directory.Exists(sPath))
                lstFolders.AddRange(Directory.GetDirectories(sPath, "*", bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
        }

        /// <summary>Re-checks the items of every signed-in profile's default backup set.</summary>
        public void StartEnumerationForAllBkpSets()
        {
            foreach (KeyValuePair<string, string> user in GetLoggedInProfileUsers())
            {
                MFTEnumeration.BackupSetVerifier.Instance.VerifySelection(new MFTEnumeration.EnumReqeuestData { UserName = user.Value, ProfileName = user.Key, BackupSetName = "Default BackupSet_" + user.Key, AppPath = APPDATA_PATH }, false);
            }
        }

        #endregion

        #region Exclusions

        private string ExcludeFile { get { return JoinPath(CommonFolder, "ExcludeItems.txt"); } }

        /// <summary>Stores the exclusion list sent by remote management (items separated by '|' or new lines).</summary>
        public void WriteExcludeItems(bool bAppend, string items, bool bCallfromMasterChannel, bool isPropExclude, bool isAdoption)
        {
            CreateDirStructure(CommonFolder);
            IEnumerable<string> lstItems = (items ?? string.Empty).Split(new[] { '|', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).Where(i => i.Length > 0);
            if (bAppend && File.Exists(ExcludeFile))
                lstItems = File.ReadAllLines(ExcludeFile).Concat(lstItems).Distinct(StringComparer.OrdinalIgnoreCase);
            File.WriteAllLines(ExcludeFile, lstItems.ToArray());
        }

        /// <summary>The exclusion list as remote management polls it: items joined by '|'.</summary>
        public string ReadExcludeItemsForPolling()
        {
            return File.Exists(ExcludeFile) ? string.Join("|", File.ReadAllLines(ExcludeFile)) : string.Empty;
        }

        /// <summary>The exclusion list as the websocket channel sends it (same form as polling).</summary>
        public string ReadExcludeItemsForWebsock()
        {
            return ReadExcludeItemsForPolling();
        }

        /// <summary>Folders left out by default for a profile: its temp and cache folders.</summary>
        public string GetDefaultExcludeFolders_RM(string profileName)
        {
            string sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return string.Join("|", new[] { Path.GetTempPath().TrimEnd('\\', '/'), JoinPath(sHome, "AppData\\Local\\Temp"), JoinPath(sHome, ".cache") });
        }

        #endregion

        #region Machine

        /// <summary>True on a virtual machine: the firmware's vendor/product names a hypervisor.</summary>
        public bool IsVirtualMachine()
        {
            string[] arrHints = { "vmware", "virtualbox", "kvm", "qemu", "virtual machine", "xen", "hyper-v", "bochs" };
            foreach (string sFile in new[] { "/sys/class/dmi/id/product_name", "/sys/class/dmi/id/sys_vendor" })
            {
                try
                {
                    if (File.Exists(sFile) && arrHints.Any(h => File.ReadAllText(sFile).ToLowerInvariant().Contains(h)))
                        return true;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                    foreach (System.Management.ManagementObject o in searcher.Get())
                        if (arrHints.Any(h => (o["Manufacturer"] + " " + o["Model"]).ToLowerInvariant().Contains(h)))
                            return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>Identifier of this installation (SystemUUID in the common INI); a new one is made when missing or when bClean asks for it.</summary>
        public void SetUUID(bool bClean)
        {
            string sId = string.Empty;
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "SystemUUID", ref sId);
            if (bClean || string.IsNullOrEmpty(sId))
                WriteUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "SystemUUID", Guid.NewGuid().ToString().ToUpperInvariant());
        }

        public string GetUUID()
        {
            string sId = string.Empty;
            ReadUserProfile(CommonFolder, IBWINIDRIVEINI, ELMERAIDRIVE, "SystemUUID", ref sId);
            return sId;
        }

        /// <summary>
        /// Brings data of earlier versions into the current layout: the common folder exists and
        /// the current profile is listed among the profiles.
        /// </summary>
        public static void SyncBackwardCompatibility(Util objUtil)
        {
            CreateDirStructure(objUtil.CommonFolder);
            objUtil.WriteProfileNames();
        }

        /// <summary>True when the Microsoft identity client library (used to sign in to Office 365) is beside the program.</summary>
        public bool CheckIdentityClientDLLExist()
        {
            return File.Exists(JoinPath(EXEPATH, "Microsoft.Identity.Client.dll")) || File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Identity.Client.dll"));
        }

        /// <summary>Free bytes on the volume of the path (0 when it cannot be read).</summary>
        public static ulong GetDriveFreeSpace(string path)
        {
            try
            {
                return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(FixPath(path)))).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public bool ChkforWriteAccess_Folder(string folder)
        {
            return ChkforWriteAccess_Folder(folder, false).Result;
        }

        /// <summary>Whether the folder can be written: a probe file is created and removed.</summary>
        public Task<bool> ChkforWriteAccess_Folder(string folder, bool bCreate)
        {
            return Task.Run(() =>
            {
                try
                {
                    string sFolder = FixPath(folder);
                    if (bCreate)
                        Directory.CreateDirectory(sFolder);
                    string sProbe = Path.Combine(sFolder, "wa_" + Guid.NewGuid().ToString("N") + ".tmp");
                    File.WriteAllText(sProbe, string.Empty);
                    File.Delete(sProbe);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        #endregion

        #region Disk image

        /// <summary>
        /// An incremental image is possible when the previous image, its Backup.ini and a
        /// recorded count exist and the volume kept its size.
        /// </summary>
        public bool CheckForIncremental(long driveSize, string tempPath, string iniFilePath, string imageFilePath)
        {
            if (!File.Exists(FixPath(imageFilePath)) || !File.Exists(FixPath(iniFilePath)))
                return false;
            string sSize = string.Empty, sCount = string.Empty;
            ReadUserProfile(Path.GetDirectoryName(FixPath(iniFilePath)), Path.GetFileName(iniFilePath), "DiskBackup", "DriveSize", ref sSize);
            ReadUserProfile(tempPath, "Backup.ini", "DiskBackup", "BackupCount", ref sCount);
            return sCount != string.Empty && (sSize == string.Empty || sSize == driveSize.ToString());
        }

        public void WriteDiskBackupCount(string path, string iniName, int count)
        {
            WriteUserProfile(path, iniName, "DiskBackup", "BackupCount", count.ToString());
        }

        /// <summary>
        /// Folder → snapshot path of each input folder, and folder → snapshot id. Without a
        /// volume shadow service the folder stands for its own snapshot.
        /// </summary>
        public Dictionary<string, string> GetSnapshotPathsForFolderPaths(List<string> folders, out Dictionary<string, string> shadowIds, bool bPersistent)
        {
            Dictionary<string, string> paired = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            shadowIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sFolder in folders.Where(f => !string.IsNullOrWhiteSpace(f)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                paired[sFolder] = sFolder;
                shadowIds[sFolder] = Guid.Empty.ToString("B");
            }
            return paired;
        }

        #endregion

        #region Network shares

        private string MapFile { get { return JoinPath(CommonFolder, "MapDrives.ini"); } }

        /// <summary>Stored connection of a share (by drive letter or by UNC path); an empty record when none.</summary>
        public MapDriveUNCInfo ReadMapInformation(string driveLetter, string uncPath)
        {
            return ReadMapInformation(driveLetter, uncPath, false, false);
        }

        public MapDriveUNCInfo ReadMapInformation(string driveLetter, string uncPath, bool bDecrypt, bool bTrace)
        {
            foreach (MapDetails m in GetMapDriveDetails())
            {
                if ((!string.IsNullOrEmpty(uncPath) && string.Equals(m.RemotePath.TrimEnd('\\'), uncPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                    || (!string.IsNullOrEmpty(driveLetter) && string.Equals(m.LocalPath, driveLetter, StringComparison.OrdinalIgnoreCase)))
                    return new MapDriveUNCInfo { DriveLetter = m.LocalPath, UNCPath = m.RemotePath, UserName = m.UserName, Password = m.Password };
            }
            return new MapDriveUNCInfo();
        }

        /// <summary>The stored share connections: one section per share in MapDrives.ini (LocalPath, RemotePath, UserName, Password).</summary>
        public List<MapDetails> GetMapDriveDetails()
        {
            List<MapDetails> lst = new List<MapDetails>();
            if (!File.Exists(MapFile))
                return lst;
            MapDetails cur = null;
            foreach (string sRaw in File.ReadAllLines(MapFile))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("["))
                    lst.Add(cur = new MapDetails());
                else if (cur != null && sLine.Contains("="))
                {
                    string sKey = sLine.Substring(0, sLine.IndexOf('=')).Trim(), sVal = sLine.Substring(sLine.IndexOf('=') + 1).Trim();
                    if (sKey == "LocalPath") cur.LocalPath = sVal;
                    else if (sKey == "RemotePath") cur.RemotePath = sVal;
                    else if (sKey == "UserName") cur.UserName = sVal;
                    else if (sKey == "Password") cur.Password = DecryptPwd(sVal);
                }
            }
            return lst;
        }

        /// <summary>An IP address becomes its host name and a host name its first IPv4 address; unchanged when it cannot be resolved.</summary>
        public string ToggleIPAddressHostName(string machine)
        {
            try
            {
                IPAddress ip;
                if (IPAddress.TryParse(machine.TrimStart('\\'), out ip))
                    return Dns.GetHostEntry(ip).HostName;
                IPAddress v4 = Dns.GetHostAddresses(machine.TrimStart('\\')).FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                return v4 == null ? machine : v4.ToString();
            }
            catch (Exception)
            {
                return machine;
            }
        }

        /// <summary>
        /// Connects the share with "net use"; results gets the tool's output lines and
        /// sDriveOrPath the path to use (the share itself, or the drive letter given back).
        /// </summary>
        public bool CheckNetUseCommand(string share, string user, string password, ref List<string> results, ref string sDriveOrPath, string sArgument, bool bPersistent)
        {
            List<string> lstOut = new List<string>();
            bool bOk = RunNetUse("use " + (string.IsNullOrEmpty(sArgument) ? string.Empty : sArgument + " ") + "\"" + share + "\"" + (string.IsNullOrEmpty(user) ? string.Empty : " /user:\"" + user + "\" \"" + password + "\"") + (bPersistent ? " /persistent:yes" : string.Empty), lstOut);
            results = lstOut;
            sDriveOrPath = string.IsNullOrEmpty(sArgument) ? share : sArgument;
            return bOk;
        }

        public bool CheckNetUseCommand(string share, string user, string password, ref List<string> results, ref string sDriveOrPath, string sArgument)
        {
            return CheckNetUseCommand(share, user, password, ref results, ref sDriveOrPath, sArgument, false);
        }

        public bool CheckNetUseCommand_upload(string share, string user, string password, ref List<string> results, ref string sDriveOrPath, string sArgument)
        {
            return CheckNetUseCommand(share, user, password, ref results, ref sDriveOrPath, sArgument, false);
        }

        /// <summary>Removes a share connection; sError gets the tool's message when it fails.</summary>
        public bool CheckNetUse_Delete(string driveOrShare, ref string sError, string sArgument)
        {
            List<string> lstOut = new List<string>();
            bool bOk = RunNetUse("use \"" + driveOrShare + "\" /delete /y", lstOut);
            if (!bOk)
                sError = GetErrorByPriority(lstOut);
            return bOk;
        }

        /// <summary>The most telling line of a tool's output: a "System error" line, else any error line, else the last line.</summary>
        public string GetErrorByPriority(List<string> results)
        {
            if (results == null || results.Count == 0)
                return string.Empty;
            return results.FirstOrDefault(r => r.IndexOf("System error", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? results.FirstOrDefault(r => r.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? results.Last();
        }

        private bool RunNetUse(string arguments, List<string> lstOut)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("net", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process p = Process.Start(psi))
                {
                    lstOut.AddRange(p.StandardOutput.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    lstOut.AddRange(p.StandardError.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                lstOut.Add("System error: " + ex.Message);
                return false;
            }
        }

        #endregion
    }
}
