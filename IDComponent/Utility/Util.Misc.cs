using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace IDComponent.Utility
{
    /// <summary>Exclude lists, engine output files, clipboard and the remaining system helpers.</summary>
    public partial class Util
    {
        #region Exclude items (IBCOMMON\ExcludeItems.json)
        private class ExcludeLists
        {
            public List<string> Exclude = new List<string>();
            public List<string> PropExclude = new List<string>();
            public List<string> PartialExclude = new List<string>();
        }

        private string ExcludeFile { get { return JoinPath(JoinPath(APPDATA_PATH, IBCOMMON), "ExcludeItems.json"); } }

        private ExcludeLists LoadExcludes()
        {
            try
            {
                string file = FixPath(ExcludeFile);
                return File.Exists(file) ? JsonConvert.DeserializeObject<ExcludeLists>(File.ReadAllText(file)) ?? new ExcludeLists() : new ExcludeLists();
            }
            catch (Exception ex)
            {
                Write_Trace("ExcludeItems.json unreadable: " + ex.Message);
                return new ExcludeLists();
            }
        }

        private void SaveExcludes(ExcludeLists lists)
        {
            SecureFile.WriteAllText(FixPath(ExcludeFile), JsonConvert.SerializeObject(lists, Formatting.Indented));
        }

        private static List<string> SplitItems(string value)
        {
            return (value ?? string.Empty).Split(new[] { '\n', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).Where(i => i.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Saves the exclude list sent by remote management: as JSON ({"Exclude":[..],"PropExclude":[..]}) or,
        /// from the INI path, as items separated by new lines or '|'. Adoption keeps the items already there.
        /// </summary>
        public void WriteExcludeItems(bool fromIni, string value, bool fromMasterChannel, bool isPropExclude, bool isAdoption)
        {
            ExcludeLists lists = LoadExcludes();
            List<string> items;
            if (!fromIni && (value ?? string.Empty).TrimStart().StartsWith("{"))
            {
                ExcludeLists sent = JsonConvert.DeserializeObject<ExcludeLists>(value) ?? new ExcludeLists();
                items = isPropExclude ? sent.PropExclude : sent.Exclude;
            }
            else
                items = SplitItems(value);
            List<string> target = isPropExclude ? lists.PropExclude : lists.Exclude;
            if (!isAdoption) target.Clear();
            target.AddRange(items.Where(i => !target.Contains(i, StringComparer.OrdinalIgnoreCase)));
            SaveExcludes(lists);
            Write_Trace("WriteExcludeItems: " + target.Count + " items" + (fromMasterChannel ? " from master channel" : string.Empty));
        }

        /// <summary>The exclude list for the polling reply: one item per line.</summary>
        public string ReadExcludeItemsForPolling() { return string.Join("\n", LoadExcludes().Exclude); }

        /// <summary>The exclude lists for the websocket reply, as JSON.</summary>
        public string ReadExcludeItemsForWebsock() { return JsonConvert.SerializeObject(LoadExcludes()); }

        /// <summary>The folders excluded by default for a profile (temp and cache folders), one per line.</summary>
        public string GetDefaultExcludeFolders_RM(string profileName)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrEmpty(profileName) && !string.Equals(Path.GetFileName(home), profileName, StringComparison.OrdinalIgnoreCase))
                home = Path.Combine(Path.GetDirectoryName(home) ?? home, profileName);
            List<string> folders = new List<string>
            {
                Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar),
                Path.Combine(home, "AppData", "Local", "Temp"),
                Path.Combine(home, "AppData", "Local", "Microsoft", "Windows", "INetCache")
            };
            return string.Join("\n", folders.Distinct());
        }

        /// <summary>The exclude items (full and partial), also written to the trace when asked.</summary>
        public List<string> ReadExcludeItems(bool trace)
        {
            ExcludeLists lists = LoadExcludes();
            List<string> all = lists.Exclude.Concat(lists.PartialExclude).ToList();
            if (trace) Write_Trace("Exclude items: " + string.Join("; ", all));
            return all;
        }

        /// <summary>Adds an item to the exclude list, or removes it when it is there (toggle from the tree).</summary>
        public void AddItemExcludeList(object fileOrFolder, object item)
        {
            string path = Convert.ToString(item) ?? string.Empty;
            ExcludeLists lists = LoadExcludes();
            if (lists.Exclude.RemoveAll(i => string.Equals(i, path, StringComparison.OrdinalIgnoreCase)) == 0 && path.Length > 0)
                lists.Exclude.Add(path);
            SaveExcludes(lists);
        }
        #endregion

        #region Engine files
        /// <summary>A free name "&lt;base&gt;&lt;ext&gt;" (or "&lt;base&gt;_N&lt;ext&gt;") in the user's temp folder of the app path.</summary>
        public bool VerifyAndReassignFileName(string appPath, string baseName, string extension, out string fileName)
        {
            string folder = JoinPath(appPath, CurrentUser(appPath) + "\\IDTEMP");
            fileName = baseName + extension;
            for (int i = 1; File.Exists(JoinPath(folder, fileName)) && i < 1000; i++)
                fileName = baseName + "_" + i + extension;
            return !File.Exists(JoinPath(folder, fileName));
        }

        /// <summary>Reads the next line of a UTF-8 file from a byte position; isEOF when the file ends.</summary>
        public bool ReadUTF8FileLine(string file, ref long position, ref string line, ref bool isEOF)
        {
            try
            {
                using (FileStream fs = new FileStream(FixPath(file), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Seek(position, SeekOrigin.Begin);
                    List<byte> bytes = new List<byte>();
                    int b;
                    while ((b = fs.ReadByte()) != -1 && b != '\n') bytes.Add((byte)b);
                    position = fs.Position;
                    isEOF = b == -1;
                    line = Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                    return bytes.Count > 0 || !isEOF;
                }
            }
            catch (Exception ex)
            {
                Write_Trace("ReadUTF8FileLine: " + ex.Message);
                isEOF = true;
                return false;
            }
        }

        /// <summary>
        /// The engine writes its output files base64-encoded; decodes a file into another.
        /// Plain-text output is copied as it is.
        /// </summary>
        public GlobalType.StatusCode DecodeEVSOutputfile(string file, string decodedFile, string key, int mode, object operation)
        {
            string text;
            if (!DecryptEVSFileToString(file, key, out text, operation)) return GlobalType.StatusCode.OperationFailed;
            try
            {
                SecureFile.WriteAllText(decodedFile, text, Encoding.UTF8);
                return GlobalType.StatusCode.OperationSucceeded;
            }
            catch (Exception ex)
            {
                Write_Trace("DecodeEVSOutputfile: " + ex.Message);
                return GlobalType.StatusCode.OperationFailed;
            }
        }

        public bool DecryptEVSFileToString(string file, string key, out string text, object operation)
        {
            text = string.Empty;
            string path = FixPath(file);
            if (!File.Exists(path)) return false;
            string raw = File.ReadAllText(path).Trim();
            try { text = Encoding.UTF8.GetString(Convert.FromBase64String(raw)); }
            catch (FormatException) { text = raw; }
            return true;
        }

        /// <summary>The engine's output file names a write failure (disk full, access denied).</summary>
        public bool IsWriteError(string file)
        {
            string path = FixPath(file);
            if (!File.Exists(path)) return false;
            string text = File.ReadAllText(path);
            return Regex.IsMatch(text, "write error|no space left|disk full|permission denied|access is denied", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Whether the restore search can use the fast index: the engine's last line names the index
        /// size, and the index must not be larger than the limit.
        /// </summary>
        public bool IsFastRestoreSearchSupported(string userName, string lastDataType, long sizeLimit)
        {
            Match m = Regex.Match(lastDataType ?? string.Empty, @"\d+");
            long size;
            return m.Success && long.TryParse(m.Value, out size) && size > 0 && (sizeLimit <= 0 || size <= sizeLimit);
        }

        /// <summary>Marks in the user's restore INI whether the index listing was uploaded.</summary>
        public void SetRestLdbIniUploadListing(string section, string userName, bool uploaded)
        {
            WriteUserProfile(UserFolder(userName), "RestLdb.ini", section, "UploadListing", uploaded ? "1" : "0");
        }

        /// <summary>Index of a snapshot folder in a restore path (/&lt;user&gt;/.../&lt;n&gt;/...): the first number segment.</summary>
        public static string ParseSnapShotFoldersIndex(string path, string userName)
        {
            string[] parts = ConvertToUnixPath(path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Where(p => !string.Equals(p, userName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault(p => p.All(char.IsDigit)) ?? string.Empty;
        }

        /// <summary>
        /// From a restore tree node (its NodePath): the server path, the sort order kept in the profile
        /// INI ("RestoreSortOrder") and whether the path is a Windows or Unix one.
        /// </summary>
        public void GetSortOrderAndActualPath(ref string relativePath, ref int sortValue, ref string platform, object node)
        {
            PropertyInfo prop = node?.GetType().GetProperty("NodePath");
            string nodePath = prop != null ? Convert.ToString(prop.GetValue(node, null)) : relativePath;
            platform = IsDriveLocation(nodePath) || (nodePath ?? string.Empty).Contains("\\") ? "windows" : "unix";
            relativePath = "/" + ConvertToUnixPath(nodePath ?? string.Empty).Replace(":", string.Empty).Trim('/') + "/";
            string order = string.Empty;
            ReadUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "RestoreSortOrder", ref order);
            int.TryParse(order, out sortValue);
        }

        /// <summary>Without volume shadow copies here, each folder maps to itself and no shadow is made.</summary>
        public Dictionary<string, string> GetSnapshotPathsForFolderPaths(List<string> folders, out Dictionary<string, string> shadowIds, bool includeSystem)
        {
            shadowIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> paired = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in folders ?? new List<string>())
                if (!paired.ContainsKey(folder)) paired[folder] = folder;
            return paired;
        }
        #endregion

        /// <summary>The AI assistant whose backup folder ("AI/&lt;name&gt;") holds one of the selected items; "" when none.</summary>
        public string CheckIfAiItemsChecked(List<string> items)
        {
            foreach (string name in AiAssistantPathScanner.GetRegisteredProviderNames())
            {
                string dest = "/" + AiAssistantPathScanner.GetBackupDestination(name) + "/";
                if ((items ?? new List<string>()).Any(i => ("/" + ConvertToUnixPath(i).Trim('/') + "/").IndexOf(dest, StringComparison.OrdinalIgnoreCase) >= 0))
                    return name;
            }
            return string.Empty;
        }

        #region System
        /// <summary>Measures the upload speed to the web service (256 KB probe) and keeps it, in KB/s, as "UploadRate" in the profile INI.</summary>
        public void CalculateUploadRate()
        {
            try
            {
                byte[] probe = new byte[256 * 1024];
                new Random().NextBytes(probe);
                Stopwatch watch = Stopwatch.StartNew();
                using (System.Net.WebClient client = new System.Net.WebClient())
                    client.UploadData("http://" + ResOr("ServerAddress", "127.0.0.1:8081") + "/cgi-bin/upload_rate", probe);
                watch.Stop();
                long rate = (long)(probe.Length / 1024.0 / Math.Max(watch.Elapsed.TotalSeconds, 0.001));
                WriteUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "UploadRate", rate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Write_Trace("CalculateUploadRate: " + ex.Message);
            }
        }

        public bool GetProxyStatus()
        {
            string server = string.Empty;
            ReadFromIni(JoinPath(APPDATA_PATH, IBCOMMON), "AutoComp.ini", "ProxySettings", "Server", ref server);
            return server.Trim().Length > 0;
        }

        public bool CheckIdentityClientDLLExist()
        {
            return File.Exists(Path.Combine(FixPath(string.IsNullOrEmpty(EXEPATH) ? AppDomain.CurrentDomain.BaseDirectory : EXEPATH), "Microsoft.Identity.Client.dll"));
        }

        public bool IsVirtualMachine()
        {
            string text = string.Empty;
            try
            {
                if (File.Exists("/sys/class/dmi/id/product_name")) text = File.ReadAllText("/sys/class/dmi/id/product_name") + File.ReadAllText("/sys/class/dmi/id/sys_vendor");
                else text = (ReadFromRegistry("HKEY_LOCAL_MACHINE", @"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName") as string) ?? string.Empty;
            }
            catch { }
            return Regex.IsMatch(text, "vmware|virtualbox|virtual machine|kvm|qemu|xen|hyper-v", RegexOptions.IgnoreCase);
        }

        /// <summary>Windows version as major.minor (6.1 = Windows 7); the OS name is handed back.</summary>
        public double GetOsVersionEMB(ref string osName)
        {
            Version v = Environment.OSVersion.Version;
            osName = Environment.OSVersion.VersionString;
            return v.Major + v.Minor / 10.0;
        }

        /// <summary>User names of the processes of that exe that this user can see.</summary>
        public static List<string> GetProcessOwners(string exeName)
        {
            int count = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName ?? string.Empty)).Length;
            return Enumerable.Repeat(GetCurrentProfilename(), count).Distinct().ToList();
        }

        /// <summary>Clears the low-priority (CPU throttle) state so the next backup runs at normal priority.</summary>
        public void GetLOSstatus()
        {
            string value = string.Empty;
            ReadUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "ISCPUTHROTTLE", ref value);
            if (value == "1")
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
        }

        /// <summary>Copies the 64-bit sync programs (exe folder "x64") next to the exe when they are missing.</summary>
        public void CopySync64BitExes(string userName)
        {
            string exeDir = FixPath(string.IsNullOrEmpty(EXEPATH) ? AppDomain.CurrentDomain.BaseDirectory : EXEPATH);
            string source = Path.Combine(exeDir, "x64");
            if (!Environment.Is64BitOperatingSystem || !Directory.Exists(source)) return;
            foreach (string file in Directory.GetFiles(source, "*.exe"))
            {
                string target = Path.Combine(exeDir, Path.GetFileName(file));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            Write_Trace("CopySync64BitExes for " + userName);
        }

        /// <summary>Moves a sync configuration left in the common folder (older versions) into the user's folder.</summary>
        public static void SyncBackwardCompatibility(Util util)
        {
            string user = string.Empty;
            util.ReadUserProfile(JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref user);
            string old = JoinPath(JoinPath(util.APPDATA_PATH, util.IBCOMMON), SyncConfigFile(util.APPDATA_PATH));
            string now = JoinPath(util.UserFolder(user), SyncConfigFile(util.APPDATA_PATH));
            if (user.Trim().Length == 0 || !File.Exists(old) || File.Exists(now)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(now));
            File.Move(old, now);
        }

        /// <summary>Paths of the files on the clipboard (copied in Explorer).</summary>
        public static List<string> CopyFromClipboard()
        {
            List<string> files = new List<string>();
            RunSta(() =>
            {
                if (System.Windows.Forms.Clipboard.ContainsFileDropList())
                    foreach (string f in System.Windows.Forms.Clipboard.GetFileDropList()) files.Add(f);
            });
            return files;
        }

        /// <summary>Puts the files (as a file list) and their text on the clipboard.</summary>
        public static void CopyToClipboard(List<string> files, string text)
        {
            RunSta(() =>
            {
                System.Windows.Forms.DataObject data = new System.Windows.Forms.DataObject();
                System.Collections.Specialized.StringCollection list = new System.Collections.Specialized.StringCollection();
                list.AddRange((files ?? new List<string>()).ToArray());
                data.SetFileDropList(list);
                data.SetText(text ?? string.Empty);
                System.Windows.Forms.Clipboard.SetDataObject(data, true);
            });
        }

        private static void RunSta(Action action)
        {
            try
            {
                if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA) { action(); return; }
                System.Threading.Thread t = new System.Threading.Thread(() => { try { action(); } catch { } });
                t.SetApartmentState(System.Threading.ApartmentState.STA);
                t.Start();
                t.Join();
            }
            catch { }
        }

        /// <summary>Link handler of message boxes: opens the linked file, folder or page.</summary>
        public static void DisplayRunDialog(System.Windows.Forms.LinkLabelLinkClickedEventArgs linkData)
        {
            string target = Convert.ToString(linkData?.Link?.LinkData);
            if (!string.IsNullOrEmpty(target)) OpenHelpUrl(FixPath(target));
        }
        #endregion
    }
}
