/*
 * Runs continuous backup for watched sets: Watch attaches file-system watchers to each item of a
 * set and queues every create, change, delete or rename under the set's key, and a polling loop
 * wakes once per interval to drain each queue and back the set up when anything arrived.
 * InitializeCDPTimer must run before the loops start, since they read the interval on every pass.
 * StartCDPWatcher registers each profile's default set, while StartAICDPBackup registers assistant
 * sets itself before it starts looping. The two loops split the keys by the "|AI:" marker, so each
 * set is handled by one thread only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IDComponent.AppResource;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Scheduler;
using IDComponent.Utility;

namespace BrimeRel
{
    /// <summary>
    /// Continuous data protection in the service: watches the items of each profile's default
    /// backup set (and the folders of AI assistants whose CDP is on) and, at the CDP frequency,
    /// backs up a set whose items changed.
    /// </summary>
    class CDPUtil
    {
        /// <summary>
        /// Paths and resource names are fixed at construction; every set file and password file is
        /// found under APPPATH + IBCOMMON + "\" + the user folder.
        /// </summary>
        private readonly string APPPATH, EXEPATH, IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE;
        private readonly Util objUtil;
        /// <summary>
        /// Every watcher created by Watch is kept here so it stays referenced and keeps raising
        /// events; the lock in Watch guards it because both the profile watcher setup and the AI
        /// loop thread add to it.
        /// </summary>
        private readonly List<FileSystemWatcher> lstWatchers = new List<FileSystemWatcher>();
        /// <summary>Changes seen per set, keyed "username|profile|set name".</summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<CDPNotificationInfo>> dictChanges = new ConcurrentDictionary<string, ConcurrentQueue<CDPNotificationInfo>>();
        /// <summary>
        /// Sleep time of both polling loops in milliseconds; stays at one minute until
        /// InitializeCDPTimer reads CDPFREQ.
        /// </summary>
        private int nIntervalMs = 60000;

        public CDPUtil(string sAppPath, string sExePath)
        {
            APPPATH = sAppPath;
            EXEPATH = sExePath;
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            objUtil = new Util(sAppPath, sExePath);
        }

        /// <summary>
        /// The check interval from CDPFREQ: "Real-time" (or nothing) checks every minute, "N min"
        /// every N minutes, "N hour(s)" every N hours.
        /// </summary>
        public void InitializeCDPTimer()
        {
            string sFreq = string.Empty;
            objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPFREQ", ref sFreq);
            // Only the leading digits count: "15 min" gives 15 × 60000 = 900000 ms, "2 hours"
            // gives 2 × 3600000 = 7200000 ms, and "Real-time" has no leading digits, so TryParse
            // fails and the one-minute default is kept; zero falls back the same way.
            string sNumber = new string(sFreq.TakeWhile(char.IsDigit).ToArray());
            int nValue;
            if (!int.TryParse(sNumber, out nValue) || nValue <= 0)
                nIntervalMs = 60000;
            else
                nIntervalMs = nValue * (sFreq.ToLowerInvariant().Contains("hour") ? 3600000 : 60000);
            objUtil.Write_Trace("CDP check interval: " + nIntervalMs / 1000 + " s (CDPFREQ " + sFreq + ")");
        }

        /// <summary>Watches the items of each signed-in profile's default backup set while CDP is on.</summary>
        public void StartCDPWatcher()
        {
            string sCDP = string.Empty;
            // CDP is set up only when CDPCHECKED is exactly "1"; any other value, including an
            // empty one, leaves no watchers, so the profile loop finds no keys.
            objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPCHECKED", ref sCDP);
            if (sCDP != "1")
                return;
            // Each entry pairs a profile name (Key) with its user name (Value); the set is the
            // profile's default set and its file lists one item path per line.
            foreach (KeyValuePair<string, string> profileUser in objUtil.GetLoggedInProfileUsers())
            {
                string sSetName = "Default BackupSet_" + profileUser.Key;
                string sSetFile = APPPATH + IBCOMMON + "\\" + profileUser.Value + "\\" + objUtil.GetBackupsetFilename(sSetName, profileUser.Value, false) + ".txt";
                // A profile without a set file is skipped and gets no key, so CDP never backs it
                // up.
                if (File.Exists(Util.FixPath(sSetFile)))
                    Watch(profileUser.Value + "|" + profileUser.Key + "|" + sSetName, File.ReadAllLines(Util.FixPath(sSetFile), Encoding.UTF8));
            }
        }

        /// <summary>Backs up, at each interval, every watched set that changed.</summary>
        public void StartCDPBackup(string sGuid, SchBackup objSch)
        {
            while (true)
            {
                // Sleeps first, so the first backup comes one interval after start; changes queued
                // meanwhile are picked up then.
                Thread.Sleep(nIntervalMs);
                // Keys are copied to a list before the pass, so keys added by Watch during it wait
                // for the next pass; AI keys are left to StartAICDPBackup.
                foreach (string sKey in dictChanges.Keys.Where(k => !k.Contains("|AI:")).ToList())
                    BackupChangedSet(sKey, false);
            }
        }

        /// <summary>Watches the folders of each AI assistant whose CDP is on and backs up its set when they change.</summary>
        public void StartAICDPBackup(string sGuid, SchBackup objSch)
        {
            foreach (string sProvider in AiAssistantPathScanner.GetRegisteredProviderNames())
            {
                // Providers are read only once here, so an assistant whose CDP is switched on
                // later is not watched until this method runs again. The set name gets "_" plus
                // the current profile appended, and "AI:" marks the key for this loop.
                if (AiAssistantPathScanner.GetCDPStatus(sProvider))
                    Watch(Environment.UserName + "|" + Util.GetCurrentProfilename() + "|AI:" + AiAssistantPathScanner.GetBackupSetName(sProvider) + "_" + Util.GetCurrentProfilename(), AiAssistantPathScanner.GetFolders(sProvider));
            }
            while (true)
            {
                Thread.Sleep(nIntervalMs);
                foreach (string sKey in dictChanges.Keys.Where(k => k.Contains("|AI:")).ToList())
                    BackupChangedSet(sKey, true);
            }
        }

        private void Watch(string sKey, IEnumerable<string> lstItems)
        {
            // TryAdd keeps an existing queue, so watching the same key twice adds watchers without
            // dropping changes already queued.
            dictChanges.TryAdd(sKey, new ConcurrentQueue<CDPNotificationInfo>());
            // Items are trimmed and path-fixed; blank lines and paths that exist neither as folder
            // nor as file are skipped without error.
            foreach (string sItem in lstItems.Select(i => Util.FixPath(i.Trim())).Where(i => i.Length > 0))
            {
                bool bDir = Directory.Exists(sItem);
                if (!bDir && !File.Exists(sItem))
                    continue;
                // A folder is watched with its whole subtree; a file is watched through its parent
                // folder with the file name as filter, so only that file raises events.
                FileSystemWatcher watcher = new FileSystemWatcher(bDir ? sItem : Path.GetDirectoryName(sItem));
                if (!bDir)
                    watcher.Filter = Path.GetFileName(sItem);
                watcher.IncludeSubdirectories = bDir;
                // Runs on a watcher thread and only queues; the cast through int relies on
                // CDPChangeType using the same numbers as WatcherChangeTypes.
                FileSystemEventHandler onChange = (s, e) => dictChanges[sKey].Enqueue(new CDPNotificationInfo { FileName = e.FullPath, Action = (CDPChangeType)(int)e.ChangeType });
                watcher.Created += onChange;
                watcher.Changed += onChange;
                watcher.Deleted += onChange;
                // RenamedEventArgs derives from FileSystemEventArgs, so a rename is queued with
                // its new full path.
                watcher.Renamed += (s, e) => onChange(s, e);
                watcher.EnableRaisingEvents = true;
                lock (lstWatchers)
                    lstWatchers.Add(watcher);
            }
        }

        /// <summary>
        /// Backs up a set whose items changed since the last run through the engine (the
        /// account's stored password, the set's items), and tells the profile's clients the
        /// result over TCP. False when nothing changed or the backup failed.
        /// </summary>
        internal bool BackupChangedSet(string sKey, bool bAI)
        {
            // The queue is drained completely before backing up; changes that arrive while the
            // backup runs stay queued for the next interval.
            ConcurrentQueue<CDPNotificationInfo> queue = dictChanges[sKey];
            List<CDPNotificationInfo> lstChanges = new List<CDPNotificationInfo>();
            CDPNotificationInfo info;
            while (queue.TryDequeue(out info))
                lstChanges.Add(info);
            // No change means no backup and no profile write.
            if (lstChanges.Count == 0)
                return false;
            bool bOk = false;
            string[] arrKey = sKey.Split('|');
            // For a key like "user1|Work|AI:Notes_Work" this gives user "user1", profile "Work"
            // and, after dropping the three characters "AI:", set "Notes_Work".
            string sUser = arrKey[0], sProfile = arrKey[1], sSetName = bAI ? arrKey[2].Substring(3) : arrKey[2];
            objUtil.Write_Trace("CDP: " + lstChanges.Count + " change(s) in " + sSetName + ": " + string.Join(", ", lstChanges.Take(5)));
            try
            {
                // backuptype reads CDP_UNDERWAY only while this runs; the finally block clears it
                // even when the backup throws.
                objUtil.WriteUserServerProfile("backuptype", "CDP_UNDERWAY", sUser);
                string sUserDir = Util.FixPath(APPPATH + IBCOMMON + "\\" + sUser + "\\");
                string sSetFile = Path.Combine(sUserDir, objUtil.GetBackupsetFilename(sSetName, sUser, false) + ".txt");
                string sPwdFile = Path.Combine(sUserDir, sUser + ".txt");
                // The password file is read as UTF-16 with line breaks trimmed; when it is missing
                // an empty password is passed.
                string sPassword = File.Exists(sPwdFile) ? File.ReadAllText(sPwdFile, Encoding.Unicode).Trim('\n', '\r') : string.Empty;
                EVSAPIParameters objParams = new EVSAPIParameters();
                objParams.IntialiseEVSAPIParameters(new EVSGlobals(), new GlobalType.OperationTypes { backup = true }, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(),
                    sUser, sPassword, "CDPBackup_term.txt", "CDPBackup_FilesFrom.txt", "/", "OutputFile_CDPBackup.txt", "ErrorFile_CDPBackup.txt", string.Empty,
                    "CDPBackup_Args.txt", "/", "IDTEMP", string.Empty, string.Empty, string.Empty, 1, false,
                    100, true, DateTime.Now.ToString("yyyyMMddHHmmss"), APPPATH, "CDPBackup", false, string.Empty, sSetName, false,
                    string.Empty, string.Empty, 0, false, sProfile, false, false,
                    false, false, false, string.Empty, false, false, false);
                Backup objBackup = new Backup();
                // Short-circuit: StartBackup is not called when the set file has vanished, and
                // that counts as failure.
                bOk = File.Exists(sSetFile) && objBackup.StartBackup(new EVSOperations(APPPATH, EXEPATH, false), objParams, File.ReadAllLines(sSetFile, Encoding.UTF8));
                // The first argument is the failure flag, so clients get true when bOk is false.
                IDComponent.TCPIP.Instance.SendMessage(new BackupRestoreResult(!bOk, objBackup.sErrors, string.Empty, "Backup", false, true, sUser, bAI) { BackupSetName = sSetName, ProfileName = sProfile, IsProfileSpecific = true });
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in CDP backup of " + sSetName + ": " + ex.Message);
            }
            finally
            {
                objUtil.WriteUserServerProfile("backuptype", string.Empty, sUser);
            }
            // False after any exception thrown before bOk was set.
            return bOk;
        }
    }
}
