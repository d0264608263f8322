using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using IDComponent.AppResource;

namespace IDComponent.Utility
{
    /// <summary>Account, profile and device helpers: values kept in the per-user server profile INI.</summary>
    public partial class Util
    {
        private const string DevicePrefix = "5c0b";
        private const string DeviceSuffix = "4b5z";

        private string UserFolder(string userName)
        {
            return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), (userName ?? string.Empty).Trim());
        }

        private string ServerValue(string userName, string key)
        {
            string value = string.Empty;
            ReadUserServerProfile(userName, key, ref value);
            return value.Trim();
        }

        private static bool IsSet(string value)
        {
            value = (value ?? string.Empty).Trim().ToLowerInvariant();
            return value == "1" || value == "yes" || value == "true" || value == "on";
        }

        #region Computer name and device
        /// <summary>The name this computer has in the user's account; the machine name until one is set.</summary>
        public string GetCompName(string userName)
        {
            string name = ServerValue(userName, "COMPNAME");
            return name.Length > 0 ? name : ProcessCompName(Environment.MachineName);
        }

        public void SetCompName(string userName, string compName, bool updateLocalDB)
        {
            WriteUserServerProfile("COMPNAME", ProcessCompName(compName), userName);
            if (updateLocalDB)
            {
                DeviceInfo info = GetDeviceInfo(userName);
                string path = GetPortablePath(APPDATA_PATH) + (userName ?? string.Empty).Trim() + "\\";
                UpdateMPCNameInLocalDBXML(info.ServerRoot, path, userName, compName);
            }
        }

        /// <summary>Writes the machine name as computer name when the account has none yet.</summary>
        public void UpdateCompName(string userName)
        {
            if (ServerValue(userName, "COMPNAME").Length == 0)
                SetCompName(userName, Environment.MachineName, false);
        }

        /// <summary>A computer name as the server takes it: trimmed, without characters not allowed in a folder name.</summary>
        public string ProcessCompName(string compName)
        {
            if (string.IsNullOrEmpty(compName)) return string.Empty;
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(compName.Trim().Where(c => !invalid.Contains(c)).ToArray()).Trim();
        }

        public DeviceInfo GetDeviceInfo(string userName)
        {
            return new DeviceInfo { DeviceID = ServerValue(userName, "DeviceId"), ServerRoot = ServerValue(userName, "ServerRoot") };
        }

        /// <summary>The device id of the user's computer, from the server profile, else from the registry.</summary>
        public string GetDeviceId(string userName, bool wrapped, out bool found)
        {
            string id = ServerValue(userName, "DeviceId");
            if (id.Length == 0)
            {
                string regPath = "Software\\" + ResOr("IDREGPATH", "Brivedor") + "\\" + (userName ?? string.Empty).Trim();
                id = (ReadFromRegistry("HKEY_CURRENT_USER", regPath, "D_ID") as string ?? string.Empty).Trim();
            }
            found = id.Length > 0;
            return wrapped && found ? AppendDeviceId(id) : id;
        }

        public void WriteDeviceIdToRegistry(string deviceId, string serverRoot, string userName, bool wrapped)
        {
            string id = wrapped ? TruncateDeviceId(deviceId) : deviceId;
            string regPath = "Software\\" + ResOr("IDREGPATH", "Brivedor") + "\\" + (userName ?? string.Empty).Trim();
            WriteIntoRegistry("HKEY_CURRENT_USER", regPath, "D_ID", id ?? string.Empty, "String");
            WriteUserServerProfile("DeviceId", id, userName);
            WriteUserServerProfile("ServerRoot", serverRoot, userName);
        }

        /// <summary>Device ids go to the server wrapped in a fixed prefix and suffix.</summary>
        public string AppendDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId) || (deviceId.StartsWith(DevicePrefix) && deviceId.EndsWith(DeviceSuffix))) return deviceId;
            return DevicePrefix + deviceId + DeviceSuffix;
        }

        public string TruncateDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId) || deviceId.Length < DevicePrefix.Length + DeviceSuffix.Length) return deviceId;
            return deviceId.StartsWith(DevicePrefix) && deviceId.EndsWith(DeviceSuffix)
                ? deviceId.Substring(DevicePrefix.Length, deviceId.Length - DevicePrefix.Length - DeviceSuffix.Length) : deviceId;
        }

        private string UuidFolder { get { return JoinPath(APPDATA_PATH, IBCOMMON); } }

        /// <summary>The id of this machine, made once (when asked) and kept in the app-data folder.</summary>
        public string GetUUID(bool create = true)
        {
            string id = string.Empty;
            if (Read_File(UuidFolder, "machine_uuid.txt", new UTF8Encoding(false), ref id) && id.Trim().Length > 0)
                return id.Trim();
            if (!create) return string.Empty;
            SetUUID(true);
            Read_File(UuidFolder, "machine_uuid.txt", new UTF8Encoding(false), ref id);
            return id.Trim();
        }

        /// <summary>Makes a new machine id when asked to clean the old one or when there is none.</summary>
        public void SetUUID(bool clean)
        {
            string id = string.Empty;
            if (clean || !Read_File(UuidFolder, "machine_uuid.txt", new UTF8Encoding(false), ref id) || id.Trim().Length == 0)
                WriteFile(UuidFolder, "machine_uuid.txt", Guid.NewGuid().ToString().ToUpperInvariant(), new UTF8Encoding(false));
        }

        /// <summary>Writes the device of an express/local destination into the destination's DeviceInfo.xml.</summary>
        public void CreateLocalDBDeviceInfo(string userName, bool overwrite, BackupSetType setType)
        {
            DeviceInfo info = GetDeviceInfo(userName);
            string root = GetPortablePath(APPDATA_PATH, setType) + (userName ?? string.Empty).Trim() + "\\";
            string file = JoinPath(root, "DeviceInfo.xml");
            if (File.Exists(file) && !overwrite) return;
            WriteFile(root, "DeviceInfo.xml", BuildDeviceXml(info.ServerRoot, info.DeviceID, GetCompName(userName)), Encoding.UTF8);
        }

        private static string BuildDeviceXml(string serverRoot, string deviceId, string nickName)
        {
            return "<device server_root=\"" + WebUtility.HtmlEncode(serverRoot) + "\" device_id=\"" + WebUtility.HtmlEncode(deviceId)
                + "\" nick_name=\"" + WebUtility.HtmlEncode(nickName) + "\"/>";
        }

        /// <summary>Renames the computer in the local backup's DeviceInfo.xml of that server root.</summary>
        public bool UpdateMPCNameInLocalDBXML(string serverRoot, string path, string userName, string compName)
        {
            try
            {
                string file = JoinPath(path, "DeviceInfo.xml");
                string deviceId = string.Empty;
                if (File.Exists(file))
                {
                    string xml = File.ReadAllText(file);
                    if (GetAttributeValue("server_root=\"", xml) != (serverRoot ?? string.Empty)) return false;
                    deviceId = WebUtility.HtmlDecode(GetAttributeValue("device_id=\"", xml));
                }
                return WriteFile(path, "DeviceInfo.xml", BuildDeviceXml(serverRoot, deviceId, compName), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Write_Trace("UpdateMPCNameInLocalDBXML: " + ex.Message);
                return false;
            }
        }
        #endregion

        #region Account state
        /// <summary>Mobile-only accounts may not back up from a computer (flag set at login).</summary>
        public bool CheckforMobileOnlyAcc(string userName) { return IsSet(ServerValue(userName, "MOBILEONLY")); }

        /// <summary>True when the account is cancelled ("C") or expired ("E"): the "ACCSTATUS" flag written at login, handed back.</summary>
        public bool CheckForCancelAccount(string userName, string password, ref string flag)
        {
            flag = ServerValue(userName, "ACCSTATUS");
            return flag == "C" || flag == "E";
        }

        /// <summary>The account has a sync user mapped to it ("SYNCUSER" in the server profile's Sync section).</summary>
        public bool IsSyncEnabled(string userName)
        {
            string syncUser = string.Empty;
            ReadUserProfile(UserFolder(userName), IBWINSERVERINI, "Sync", "SYNCUSER", ref syncUser);
            return syncUser.Trim().Length > 0;
        }

        public bool IsOptimizedDB(string userName) { return IsSet(ServerValue(userName, "OPTIMIZEDDB")); }

        public static bool IsBackupRunning(string userName)
        {
            Util util = new Util(GetLocalPath(), string.Empty);
            return IsSet(util.ServerValue(userName, "ISBACKUPRUNNING"));
        }

        /// <summary>Port of the user's backup server; 443 when none was given at login.</summary>
        public string GetServerPortNumber(string userName)
        {
            string port = ServerValue(userName, "SERVERPORT");
            return port.Length > 0 ? port : "443";
        }

        /// <summary>Admin lock bits of the remote-managed settings (one character per setting).</summary>
        public string GetRemoteManageLockSettings(string userName) { return ServerValue(userName, "LOCKSETTINGS"); }

        public void Set2FAValue(string userName, string value) { WriteUserServerProfile("TWOFA", value, userName); }

        /// <summary>Error code of the last failed backup ("LastBackupError" in the server profile); 0 when none.</summary>
        public int GetBackupError(string userName)
        {
            return int.TryParse(ServerValue(userName, "LastBackupError"), out int err) ? err : 0;
        }

        /// <summary>
        /// The last backup from "LastBackupStatus" in the server profile: "&lt;status&gt;|&lt;end time, Unix seconds&gt;"
        /// with status 0 success, 1 failure, 2 incomplete, 3 missed; time 0 when no backup ran yet.
        /// </summary>
        public string GetLastBackupStatus(string userName, out decimal lastTime, out bool success)
        {
            string value = ServerValue(userName, "LastBackupStatus");
            string[] parts = value.Split('|');
            success = parts[0].Trim() == "0";
            lastTime = parts.Length > 1 && decimal.TryParse(parts[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal t) ? t : 0;
            return value;
        }
        #endregion

        #region Password and private key files
        private string PvtKeyFileName(string userName)
        {
            return ResOr("PvtKeyFile", "ibpvtkey.txt");
        }

        /// <summary>Reads the saved password (user.txt) and private key of a user, both in the EncryptPwd format.</summary>
        public bool ReadEvsEncPswdPvtKey(string userName, bool encoded, ref string password, ref string privateKey)
        {
            string folder = UserFolder(userName);
            string pwd = string.Empty, key = string.Empty;
            bool ok = Read_File(folder, (userName ?? string.Empty).Trim() + ".txt", ref pwd);
            Read_File(folder, PvtKeyFileName(userName), ref key);
            password = encoded ? pwd : DecryptPwd(pwd);
            privateKey = encoded ? key : DecryptPwd(key);
            return ok;
        }

        public bool GetPvtKey(string userName, ref string privateKey)
        {
            string key = string.Empty;
            bool ok = Read_File(UserFolder(userName), PvtKeyFileName(userName), ref key);
            privateKey = DecryptPwd(key);
            return ok;
        }

        public void DeleteEncFile(string userName)
        {
            DeleteFileEx(JoinPath(UserFolder(userName), PvtKeyFileName(userName)));
        }

        public string EncryptVmwarePassWord(string password) { return EncryptContent(password); }
        #endregion

        #region Profiles
        private string ProfilesFile { get { return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), "profiles.txt"); } }

        public void ReadProfileNames(ref List<string> profiles)
        {
            profiles = File.Exists(ProfilesFile)
                ? File.ReadAllLines(ProfilesFile).Select(p => p.Trim()).Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
        }

        /// <summary>Adds the current Windows profile to the list of profiles that use the app.</summary>
        public void WriteProfileNames()
        {
            List<string> profiles = null;
            ReadProfileNames(ref profiles);
            string current = StripSpecialChars(GetCurrentProfilename());
            if (!profiles.Contains(current, StringComparer.OrdinalIgnoreCase))
            {
                profiles.Add(current);
                Directory.CreateDirectory(Path.GetDirectoryName(ProfilesFile));
                File.WriteAllLines(ProfilesFile, profiles);
            }
        }

        /// <summary>Profile name → account user name, for the profiles whose account is logged in.</summary>
        public Dictionary<string, string> GetLoggedInProfileUsers()
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> profiles = null;
            ReadProfileNames(ref profiles);
            string common = JoinPath(APPDATA_PATH, IBCOMMON);
            foreach (string profile in profiles)
            {
                string user = string.Empty, loggedIn = string.Empty;
                ReadUserProfile(common, IBWINIDRIVEINI, profile, "UserName", ref user);
                ReadUserProfile(common, IBWINIDRIVEINI, profile, "Loggedin", ref loggedIn);
                if (user.Trim().Length > 0 && loggedIn.Trim() != "0")
                    result[profile] = user.Trim();
            }
            if (result.Count == 0)
            {
                string user = string.Empty, loggedIn = string.Empty;
                ReadUserProfile(common, IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref user);
                ReadUserProfile(common, IBWINIDRIVEINI, ELMERAIDRIVE, "Loggedin", ref loggedIn);
                if (user.Trim().Length > 0 && loggedIn.Trim() != "0")
                    result[StripSpecialChars(GetCurrentProfilename())] = user.Trim();
            }
            return result;
        }

        /// <summary>
        /// The single-profile rule: when the app is locked to one Windows profile ("SingleProfile" in the
        /// common INI) and this is another profile, that profile's name is handed back and the answer is
        /// false. Otherwise the tray is started (when not running yet) and the answer is true.
        /// </summary>
        public static bool CheckProfileAndStartTrayExe(ref string profileName)
        {
            Util util = new Util(GetLocalPath(), string.Empty);
            string single = string.Empty;
            util.ReadUserProfile(JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "SingleProfile", ref single);
            single = single.Trim();
            if (single.Length > 0 && !string.Equals(StripSpecialChars(single), StripSpecialChars(GetCurrentProfilename()), StringComparison.OrdinalIgnoreCase))
            {
                profileName = single;
                return false;
            }
            string tray = ResOr("StrTrayExeName", "id_tray.exe");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tray);
            string self = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? string.Empty);
            if (!string.Equals(self, tray, StringComparison.OrdinalIgnoreCase) && !IsExeRunning(tray, false) && File.Exists(exe))
            {
                try { System.Diagnostics.Process.Start(exe); }
                catch (Exception ex) { util.Write_Trace("CheckProfileAndStartTrayExe: " + ex.Message); }
            }
            return true;
        }

        public static bool IsServiceStopped()
        {
            return !IsExeRunning(ResOr("SERVICEEXE", "BrimeRel.exe"), false);
        }

        /// <summary>True when another process holds the named mutex (a background job of that profile runs).</summary>
        public bool IsBackGroundRunning(string mutexName)
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(mutexName, out mutex)) return false;
            mutex.Dispose();
            return true;
        }

        /// <summary>True when no process holds the scheduled-backup mutex of that app and caller.</summary>
        public bool IsSchBackupMutexAvailable(string appId, string caller)
        {
            return !IsBackGroundRunning("Global\\SchBackup_" + appId + "_" + caller);
        }

        /// <summary>Posts the OS details of this computer to the web service.</summary>
        public bool SendOSInfoScriptCall(string userName, string password, string compName, bool includeVersion, bool includeMachine)
        {
            try
            {
                string server = ResOr("ServerAddress", "127.0.0.1:8081");
                StringBuilder body = new StringBuilder("username=" + Uri.EscapeDataString(userName ?? string.Empty)
                    + "&password=" + Uri.EscapeDataString(password ?? string.Empty)
                    + "&os=" + Uri.EscapeDataString(GetOperatingSystem()));
                if (includeVersion) body.Append("&version=" + Uri.EscapeDataString(GetAppVersion()));
                if (includeMachine) body.Append("&computer=" + Uri.EscapeDataString(compName ?? string.Empty) + "&uuid=" + Uri.EscapeDataString(GetUUID(true)));
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reply = client.UploadString("http://" + server + "/cgi-bin/os_info", body.ToString());
                    Write_Trace("SendOSInfoScriptCall: " + reply);
                }
                return true;
            }
            catch (Exception ex)
            {
                Write_Trace("SendOSInfoScriptCall: " + ex.Message);
                return false;
            }
        }

        /// <summary>Opens the web page where the account's encryption key is managed.</summary>
        public void LaunchEncryptionKeymanagement(string licenseCode, string title)
        {
            string link = ResourceDictionary.Resources.GetResource("EncKeyManageLink");
            if (link.Length > 0)
                OpenHelpUrl(link + Uri.EscapeDataString(licenseCode ?? string.Empty));
            Write_Trace("LaunchEncryptionKeymanagement: " + title);
        }
        #endregion
    }
}
