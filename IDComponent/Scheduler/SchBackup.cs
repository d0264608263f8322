using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent.BackupRestore;
using IDComponent.Utility;

namespace IDComponent.Scheduler
{
    /// <summary>
    /// Scheduled backups: keeps the schedule records in the schedule data file (one record a
    /// line, as the schedule screens write them) and runs the backup set of a record when it
    /// falls due.
    /// </summary>
    public class SchBackup
    {
        public const string SCH_TIME_FORMAT = "MM-dd-yyyy H:mm:ss";
        public const string IMMEDIATE = "Immediate";
        public const string DAILY = "Daily";
        private const string IBCOMMON = "IBCOMMON";

        public delegate void ScheduleListUpdatedHandler(List<GlobalType.Scheduledval> schlist);
        public event ScheduleListUpdatedHandler ScheduleListUpdated;

        private readonly string sAppPath;
        private readonly string sExePath;
        private readonly Util objUtil;
        private List<GlobalType.Scheduledval> m_schlist;
        private GlobalType.Scheduledval m_dueSch;
        private System.Threading.Timer m_timer;

        /// <summary>Default backup set that context-menu and web-managed schedules use.</summary>
        public string BackupsetName { get; set; } = "Default BackupSet";
        /// <summary>Set while a context-menu backup set is being scheduled.</summary>
        public bool IsContextMenuBkpset { get; set; }
        /// <summary>True when the last ExecuteSchBackup ran its backup to the end.</summary>
        public bool LastSchBackupRanToEnd { get; private set; }
        /// <summary>Result of the last scheduled backup (items missing, bytes sent, errors).</summary>
        public Backup LastBackup { get; private set; }
        /// <summary>Session record (total, transferred, skipped, failed) of the last scheduled backup.</summary>
        public string LastSessionFile { get; private set; }

        public SchBackup(string sAppPath, string sExePath)
        {
            this.sAppPath = sAppPath ?? string.Empty;
            this.sExePath = sExePath ?? string.Empty;
            this.objUtil = new Util(this.sAppPath, this.sExePath);
            this.m_schlist = this.ReadSchList();
        }

        public SchBackup(string sAppPath, string sExePath, ref List<GlobalType.Scheduledval> schlist) : this(sAppPath, sExePath)
        {
            schlist = this.m_schlist;
        }

        private string SchDataFile
        {
            get
            {
                string sName = AppResource.ResourceDictionary.Resources.GetResource("schDataFile");
                return Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + IBCOMMON + "\\" + (string.IsNullOrEmpty(sName) ? "schdata.txt" : sName));
            }
        }

        private List<GlobalType.Scheduledval> ReadSchList()
        {
            List<GlobalType.Scheduledval> list = new List<GlobalType.Scheduledval>();
            if (!File.Exists(this.SchDataFile))
                return list;
            foreach (string sLine in File.ReadAllLines(this.SchDataFile, Encoding.UTF8))
            {
                GlobalType.Scheduledval schVal = new GlobalType.Scheduledval();
                this.objUtil.LoadToSchedulerStruct(sLine, ref schVal);
                if (!string.IsNullOrEmpty(schVal.BackupsetName) && !string.IsNullOrEmpty(schVal.username))
                    list.Add(schVal);
            }
            return list;
        }

        /// <summary>
        /// Writes the list back; the record now running is kept in a leading cur_rec line.
        /// </summary>
        private void SaveSchList(string sCurrentRecord = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.SchDataFile));
            List<string> lines = new List<string>();
            if (!string.IsNullOrEmpty(sCurrentRecord))
                lines.Add("<cur_rec>" + sCurrentRecord + "</cur_rec>");
            lines.AddRange(this.m_schlist.Select(Util.SchedulerLine));
            File.WriteAllLines(this.SchDataFile, lines, new UTF8Encoding(true));
            this.ScheduleListUpdated?.Invoke(this.m_schlist);
        }

        private int FindRecord(GlobalType.Scheduledval schVal)
        {
            if (!string.IsNullOrEmpty(schVal.recordno))
            {
                int i = this.m_schlist.FindIndex(s => s.recordno == schVal.recordno);
                if (i >= 0)
                    return i;
            }
            return this.m_schlist.FindIndex(s => string.Equals(s.username, schVal.username, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.BackupsetName, schVal.BackupsetName, StringComparison.OrdinalIgnoreCase)
                && (s.ProfileUser ?? string.Empty) == (schVal.ProfileUser ?? string.Empty));
        }

        /// <summary>
        /// Stores a schedule record for the user (a new record gets the next record number).
        /// With bNoSchedule the set has no schedule any more and its record is removed.
        /// bTrace writes the change to the scheduler trace; bKeepTime stores Nexttransfer as
        /// given even when it lies in the past.
        /// </summary>
        public void WriteSchData(GlobalType.Scheduledval schVal, string sUsername, bool bNoSchedule, bool bTrace, bool bKeepTime)
        {
            this.m_schlist = this.ReadSchList();
            schVal.username = sUsername;
            int i = this.FindRecord(schVal);
            if (bNoSchedule)
            {
                if (i >= 0)
                    this.m_schlist.RemoveAt(i);
            }
            else
            {
                if (string.IsNullOrEmpty(schVal.recordno) || i < 0)
                    schVal.recordno = i >= 0 ? this.m_schlist[i].recordno : (this.m_schlist.Select(s => int.TryParse(s.recordno, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
                if (!bKeepTime && schVal.ScheduledForDay != IMMEDIATE && TryParseTime(schVal.Nexttransfer, out DateTime dtNext) && dtNext < DateTime.Now)
                    schVal.Nexttransfer = NextTransfer(schVal.ScheduledForDay, dtNext, DateTime.Now);
                if (i >= 0)
                    this.m_schlist[i] = schVal;
                else
                    this.m_schlist.Add(schVal);
            }
            this.SaveSchList();
            if (bTrace)
                this.objUtil.Write_Scheduler_Trace("[Schedule]: " + (bNoSchedule ? "removed " : "saved ") + schVal.BackupsetName + " for " + sUsername + " next " + schVal.Nexttransfer);
        }

        public void DeleteRecord(GlobalType.Scheduledval schVal)
        {
            this.m_schlist = this.ReadSchList();
            int i = this.FindRecord(schVal);
            if (i >= 0)
            {
                this.m_schlist.RemoveAt(i);
                this.SaveSchList();
            }
        }

        /// <summary>
        /// Removes the records a previous sign-in left for other accounts on this profile.
        /// </summary>
        public void DeletePrevUserRecord(string sUsername, string sProfileName)
        {
            this.m_schlist = this.ReadSchList();
            int nRemoved = this.m_schlist.RemoveAll(s => (string.IsNullOrEmpty(s.ProfileUser) || string.Equals(s.ProfileUser, sProfileName, StringComparison.OrdinalIgnoreCase))
                && !string.Equals(s.username, sUsername, StringComparison.OrdinalIgnoreCase));
            if (nRemoved > 0)
                this.SaveSchList();
        }

        /// <summary>
        /// Finds the record that is due now (an immediate one, or one whose next transfer time
        /// has passed). iSchStatus is 3 when schedules exist, 2 when there are none.
        /// </summary>
        public bool LoadSchData(ref GlobalType.Scheduledval schVal, bool bOnlyCurrentProfile, bool bIncludeRestore, bool bAnyTime, ref int iSchStatus)
        {
            this.m_schlist = this.ReadSchList();
            iSchStatus = this.m_schlist.Count > 0 ? 3 : 2;
            // "Disable all scheduled jobs" of the trays leaves every job waiting.
            string sDisabled = string.Empty;
            this.objUtil.ReadUserProfile(Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + IBCOMMON + "\\"), this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "DisableAllSchdulers", ref sDisabled);
            DateTime dtNow = DateTime.Now;
            foreach (GlobalType.Scheduledval sch in this.m_schlist.OrderBy(s => TryParseTime(s.Nexttransfer, out DateTime d) ? d : DateTime.MaxValue))
            {
                if (sDisabled.Trim() == "1")
                    break;
                if (!bIncludeRestore && string.Equals(sch.BackupsetName, "Restore ItemSet", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (bOnlyCurrentProfile && !string.IsNullOrEmpty(sch.ProfileUser) && !string.Equals(sch.ProfileUser, Environment.UserName, StringComparison.OrdinalIgnoreCase))
                    continue;
                bool bDue = string.Equals(sch.ScheduledForDay, IMMEDIATE, StringComparison.OrdinalIgnoreCase)
                    || (TryParseTime(sch.Nexttransfer, out DateTime dtNext) && (bAnyTime || dtNext <= dtNow));
                if (bDue)
                {
                    schVal = sch;
                    this.m_dueSch = sch;
                    return true;
                }
            }
            schVal = new GlobalType.Scheduledval();
            this.m_dueSch = new GlobalType.Scheduledval();
            return false;
        }

        /// <summary>
        /// Keeps the schedule list fresh between the service's checks: re-reads the schedule
        /// data file every minute.
        /// </summary>
        public void CreateTimerObject()
        {
            if (this.m_timer == null)
                this.m_timer = new System.Threading.Timer(_ => { try { this.m_schlist = this.ReadSchList(); } catch (IOException) { } }, null, 60000, 60000);
        }

        /// <summary>
        /// Runs the backup set of the record that LoadSchData found due, for the given profile,
        /// then moves the record to its next time (or removes an immediate / one-time record).
        /// nBandwidth is the share of bandwidth (percent) the engine may use.
        /// </summary>
        public void ExecuteSchBackup(string sCaller, string sProfile, string sOpType, int nBandwidth, bool bIsCDP)
        {
            GlobalType.Scheduledval sch = this.m_dueSch;
            if (string.IsNullOrEmpty(sch.BackupsetName))
                return;
            if (!string.IsNullOrEmpty(sch.ProfileUser) && !string.IsNullOrEmpty(sProfile) && !string.Equals(sch.ProfileUser, sProfile, StringComparison.OrdinalIgnoreCase))
                return;
            this.LastSchBackupRanToEnd = false;
            this.LastSessionFile = null;
            string sUserDir = Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + IBCOMMON + "\\" + sch.username + "\\");
            string sSetFile = Path.Combine(sUserDir, this.objUtil.GetBackupsetFilename(sch.BackupsetName, sch.username, false) + ".txt");
            this.objUtil.Write_Scheduler_Trace("[Schedule Backup]: " + sch.BackupsetName + " started by " + sCaller + " (" + sOpType + ")");
            this.m_schlist = this.ReadSchList();
            this.SaveSchList(sch.recordno);
            try
            {
                BackupSetType? setType = this.objUtil.GetBackupsetType(sch.BackupsetName, sch.username);
                if (setType == BackupSetType.DiskImage || setType == BackupSetType.IDMachineBkset || setType == BackupSetType.SystemState || setType == BackupSetType.SQL
                    || setType == BackupSetType.HyperV || setType == BackupSetType.VMware || setType == BackupSetType.Exchange || setType == BackupSetType.Office365)
                {
                    // a server set goes to the service's job runner as its tab's request does, to the destination the set
                    // keeps (SQL: its local path, VMware: its VMs' backup path); none: made, then uploaded. The runner
                    // sends its result, marked scheduled, to the clients, after the trays' "stop" record
                    string sDest = setType == BackupSetType.SQL ? this.objUtil.GetSQLBackupsetContent(sch.username, sch.BackupsetName)["LocalPath"] as string
                        : setType == BackupSetType.VMware ? this.objUtil.GetVMwareBackupsetContent(sch.username, sch.BackupsetName).Select(v => v.VMServerDetails.BackupPath).FirstOrDefault() : null;
                    TCPIP.Instance.ProcessApplicationCommands(sProfile, new TCP.ApplicationCommand("Scheduler", TCP.ApplicationCommands.StartBackupSet,
                        new CommandBuilder(new GlobalType.StructParams { sUsername = sch.username, sBksetName = sch.BackupsetName, sBksetFile = sSetFile, sDestination = sDest ?? string.Empty }).ToString(),
                        System.Diagnostics.Process.GetCurrentProcess().Id, sch.username, sch.BackupsetName), StopRecord(sch.username), true);
                    this.LastSchBackupRanToEnd = true;
                    return;
                }
                Backup objBackup = new Backup();
                this.LastBackup = objBackup;
                if (!File.Exists(sSetFile))
                {
                    objBackup.sErrors = "Backup set file not found: " + sSetFile;
                    this.objUtil.Write_Scheduler_Trace("[Schedule Backup]: " + objBackup.sErrors);
                }
                else
                {
                    // an AI assistant's set goes to its folder ("AI/<name>") under the device's, as its screen's Backup Now sends it
                    string sProvider = setType == BackupSetType.AI ? AiAssistantPathScanner.GetRegisteredProviderNames().FirstOrDefault(p => sch.BackupsetName.StartsWith(AiAssistantPathScanner.GetBackupSetName(p) + "_", StringComparison.OrdinalIgnoreCase)) : null;
                    string sEncryption = string.Empty;
                    string sDest = sProvider == null ? "/" : this.objUtil.BuildBackupDestination(sch.username, false, ref sEncryption, this.objUtil.GetCompName(sch.username), string.Empty) + AiAssistantPathScanner.GetBackupDestination(sProvider);
                    EVSAPIParameters objParams = EngineJob.Params(this.sAppPath, sch.username, "SchBackup", new GlobalType.OperationTypes { backup = true }, "/", sDest, "SchBackup_FilesFrom.txt", sProfile);
                    objParams.nBandwidth = nBandwidth;
                    objParams.sBackupSetName = sch.BackupsetName;
                    // the trays stop a scheduled job with "3" in the schedule terminate file of the app folder
                    string sTermFile = AppResource.ResourceDictionary.Resources.GetResource("scheduletermfile");
                    this.objUtil.WriteintoUTF8file(this.sAppPath, sTermFile, "0", true);
                    objParams.sTerminateFile = Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + sTermFile);
                    EVSOperations objEvs = new EVSOperations(this.sAppPath, this.sExePath, false);
                    string[] arrItems = File.ReadAllLines(sSetFile, Encoding.UTF8);
                    EngineProgress.Totals(arrItems, out int nFiles, out long nBytes);
                    EngineProgress objProgress = new EngineProgress(sch.username, sch.BackupsetName, false, TCP.OpType.OPBKP, nFiles, nBytes);
                    objEvs.AuthListOutputReceived += objProgress.OnRecord;
                    List<string> lstLines = new List<string>();
                    objEvs.AuthListOutputReceived += r => { string f = Util.GetAttributeValue(" fname=\"", r); if (f.Length > 0) lstLines.Add(f); };
                    DateTime dtStart = DateTime.Now;
                    bool bOk = objBackup.StartBackup(objEvs, objParams, arrItems);
                    string sSession = "SchBackup_" + dtStart.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    this.objUtil.WriteToXMLFile(dtStart, DateTime.Now, sch.username, sSession, objParams.objGlobal.OPER_ABORT ? 3 : bOk ? 0 : 1, nFiles, objProgress.Transferred,
                        objProgress.Skipped, objProgress.Failed + objBackup.MissingItems.Count, "backup", "string", false, true, sch.BackupsetName);
                    // the job's item lines, where the main app's jobs write theirs (WriteLog)
                    this.objUtil.File_WriteAppend(Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + IBCOMMON + "\\" + Util.CurrentUser(this.sAppPath) + "\\Session\\Others\\"), sSession,
                        string.Join(Environment.NewLine, lstLines), false, true, 1, Encoding.Unicode);
                    this.LastSessionFile = Path.Combine(sUserDir, "Session", sSession + ".xml");
                    // the trays' end of the run: its counts, named as in the session record, then "stop"
                    TCPIP.Instance.SendMessage(new TCP.ProgressResponse(string.Empty, (int)TCP.ProgressType.BACKUP_SUMMARY + string.Format(CultureInfo.InvariantCulture, "::<item total=\"{0}\" transferred=\"{1}\" skipped=\"{2}\" failed=\"{3}\"/>",
                        nFiles, objProgress.Transferred, objProgress.Skipped, objProgress.Failed + objBackup.MissingItems.Count), TCP.OpType.OPBKP, sch.username, string.Empty));
                    TCPIP.Instance.SendMessage(StopRecord(sch.username));
                    this.LastSchBackupRanToEnd = true;
                    this.objUtil.Write_Scheduler_Trace("[Schedule Backup]: " + sch.BackupsetName + (bOk ? " completed, " : " completed with errors (" + objBackup.sErrors + "), ") + objBackup.TotBackedupSize + " bytes");
                }
            }
            finally
            {
                this.m_schlist = this.ReadSchList();
                int i = this.FindRecord(sch);
                if (i >= 0)
                {
                    GlobalType.Scheduledval done = this.m_schlist[i];
                    done.Actualtransfer = DateTime.Now.ToString(SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
                    string sNext = TryParseTime(done.Nexttransfer, out DateTime dtNext) ? NextTransfer(done.ScheduledForDay, dtNext, DateTime.Now) : string.Empty;
                    if (sNext == string.Empty)
                        this.m_schlist.RemoveAt(i);
                    else
                    {
                        done.Nexttransfer = sNext;
                        this.m_schlist[i] = done;
                    }
                }
                this.SaveSchList();
                this.m_dueSch = new GlobalType.Scheduledval();
            }
        }

        /// <summary>The record that ends a scheduled run for the trays: "stop".</summary>
        private static TCP.ProgressResponse StopRecord(string sUser)
        {
            return new TCP.ProgressResponse(string.Empty, (int)TCP.ProgressType.Backup + "::stop", TCP.OpType.OPBKP, sUser, string.Empty);
        }

        private string WebMgmtSchFile
        {
            get { return Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\" + IBCOMMON + "\\WebMgmtSch.ini"); }
        }

        /// <summary>
        /// Keeps the schedule that web management (or the context menu) chose for the default
        /// backup set, for WriteDefaultBkupSch to apply.
        /// </summary>
        public void WriteWebMgmtSchINI(string sEnabled, string sScheduledForDay, string sNextTransfer, string sMailTo, string sMailNotify, string sProfileUser, string sCutoff)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.WebMgmtSchFile));
            File.WriteAllLines(this.WebMgmtSchFile, new[]
            {
                "Enabled=" + sEnabled, "ScheduledForDay=" + sScheduledForDay, "Nexttransfer=" + sNextTransfer,
                "Mailto=" + sMailTo, "mailnoti=" + sMailNotify, "ProfileUser=" + sProfileUser, "Cutoff=" + sCutoff
            }, new UTF8Encoding(false));
        }

        /// <summary>
        /// Writes the default backup set's schedule record from the web-management values: a
        /// context-menu set runs immediately; "Enabled" other than "1" removes the record.
        /// </summary>
        public bool WriteDefaultBkupSch(string sUsername)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(this.WebMgmtSchFile))
                foreach (string sLine in File.ReadAllLines(this.WebMgmtSchFile))
                {
                    int i = sLine.IndexOf('=');
                    if (i > 0)
                        values[sLine.Substring(0, i)] = sLine.Substring(i + 1);
                }
            if (values.Count == 0)
                return false;
            GlobalType.Scheduledval schVal = new GlobalType.Scheduledval
            {
                BackupsetName = this.BackupsetName,
                ProfileUser = values["ProfileUser"],
                Mailto = values["Mailto"],
                mailnoti = values["mailnoti"],
                ScheduledForDay = this.IsContextMenuBkpset || values["ScheduledForDay"] == string.Empty ? IMMEDIATE : values["ScheduledForDay"],
                Nexttransfer = values["Nexttransfer"] == string.Empty ? DateTime.Now.ToString(SCH_TIME_FORMAT, CultureInfo.InvariantCulture) : values["Nexttransfer"]
            };
            this.WriteSchData(schVal, sUsername, values["Enabled"] != "1", false, false);
            return true;
        }

        /// <summary>
        /// Loads the default backup set's schedule record of the user into the web-management
        /// values (the reverse of WriteDefaultBkupSch); without a record "Enabled" is "0".
        /// </summary>
        public void LoadDefaultSchData(string sUsername)
        {
            this.m_schlist = this.ReadSchList();
            GlobalType.Scheduledval sch = this.m_schlist.FirstOrDefault(s => string.Equals(s.username, sUsername, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.BackupsetName, this.BackupsetName, StringComparison.OrdinalIgnoreCase));
            this.WriteWebMgmtSchINI(string.IsNullOrEmpty(sch.BackupsetName) ? "0" : "1", sch.ScheduledForDay ?? string.Empty, sch.Nexttransfer ?? string.Empty, sch.Mailto ?? string.Empty, sch.mailnoti ?? string.Empty, sch.ProfileUser ?? string.Empty, string.Empty);
        }

        internal static bool TryParseTime(string sTime, out DateTime dtTime)
        {
            return DateTime.TryParseExact(sTime ?? string.Empty, SCH_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTime);
        }

        /// <summary>
        /// Next run after now: daily, or on the named week days ("Mon,Wed"); an immediate or
        /// one-time schedule has none ("").
        /// </summary>
        internal static string NextTransfer(string sScheduledForDay, DateTime dtLast, DateTime dtNow)
        {
            string sDays = (sScheduledForDay ?? string.Empty).Trim();
            if (sDays == string.Empty || string.Equals(sDays, IMMEDIATE, StringComparison.OrdinalIgnoreCase) || string.Equals(sDays, "Once", StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            bool bDaily = string.Equals(sDays, DAILY, StringComparison.OrdinalIgnoreCase);
            string[] days = sDays.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime dtNext = dtLast;
            // the schedule screen also stores "Hourly", "Monthly" and day numbers 1 (Sunday) to 7
            if (string.Equals(sDays, "Hourly", StringComparison.OrdinalIgnoreCase) || string.Equals(sDays, "Monthly", StringComparison.OrdinalIgnoreCase))
            {
                bool bHourly = sDays.Length == 6;
                while (dtNext <= dtNow)
                    dtNext = bHourly ? dtNext.AddHours(1) : dtNext.AddMonths(1);
                return dtNext.ToString(SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
            }
            for (int n = 0; n < 3660; n++)
            {
                dtNext = dtNext.AddDays(1);
                string sDay = dtNext.DayOfWeek.ToString();
                if (dtNext > dtNow && (bDaily || days.Any(d => sDay.StartsWith(d, StringComparison.OrdinalIgnoreCase) || d == ((int)dtNext.DayOfWeek + 1).ToString())))
                    return dtNext.ToString(SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }
    }
}
