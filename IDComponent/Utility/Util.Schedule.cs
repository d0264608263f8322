using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IDComponent.Utility
{
    /// <summary>
    /// Schedule data file (resource "schDataFile" under IBCOMMON): a first line
    /// "&lt;status&gt;..&lt;/status&gt;&lt;cur_rec&gt;..&lt;/cur_rec&gt;" and one line per scheduled job,
    /// written as attributes: &lt;sch username=".." BackupsetName=".." recordno=".." .../&gt;.
    /// </summary>
    public partial class Util
    {
        /// <summary>
        /// Month first, 24-hour clock, unpadded hour. Nexttransfer values in any other form are
        /// ignored when picking the next run.
        /// </summary>
        private const string NextTransferFormat = "MM-dd-yyyy H:mm:ss";
        /// <summary>
        /// The order must match the values array in SchedulerLine; these are the attribute names
        /// LoadToSchedulerStruct looks up.
        /// </summary>
        private static readonly string[] schedulerFields = { "username", "ProfileUser", "BackupsetName", "recordno", "ScheduledForDay", "Nexttransfer", "Actualtransfer", "mailnoti", "Mailto" };

        private string SchDataFolder { get { return JoinPath(APPDATA_PATH, IBCOMMON); } }
        private string SchDataFileName { get { return ResOr("schDataFile", "schdata.txt"); } }

        /// <summary>Fills the structure from one job line of the schedule data file.</summary>
        public void LoadToSchedulerStruct(string line, ref GlobalType.Scheduledval sch)
        {
            // The value is reset first, so the status line or a blank line leaves every field
            // empty.
            sch = new GlobalType.Scheduledval();
            if (string.IsNullOrEmpty(line) || !line.Contains("<sch ")) return;
            // The leading space keeps a name from matching the tail of a longer attribute name.
            // Decoding undoes SchedulerLine's HtmlEncode.
            Func<string, string> get = name => WebUtility.HtmlDecode(GetAttributeValue(" " + name + "=\"", line));
            sch.username = get("username");
            sch.ProfileUser = get("ProfileUser");
            sch.BackupsetName = get("BackupsetName");
            sch.recordno = get("recordno");
            sch.ScheduledForDay = get("ScheduledForDay");
            sch.Nexttransfer = get("Nexttransfer");
            sch.Actualtransfer = get("Actualtransfer");
            sch.mailnoti = get("mailnoti");
            sch.Mailto = get("Mailto");
        }

        /// <summary>The job line that LoadToSchedulerStruct reads.</summary>
        public static string SchedulerLine(GlobalType.Scheduledval sch)
        {
            string[] values = { sch.username, sch.ProfileUser, sch.BackupsetName, sch.recordno, sch.ScheduledForDay, sch.Nexttransfer, sch.Actualtransfer, sch.mailnoti, sch.Mailto };
            StringBuilder sb = new StringBuilder("<sch");
            for (int i = 0; i < schedulerFields.Length; i++)
                sb.Append(' ').Append(schedulerFields[i]).Append("=\"").Append(WebUtility.HtmlEncode(values[i] ?? string.Empty)).Append('"');
            return sb.Append("/>").ToString();
        }

        private List<GlobalType.Scheduledval> ReadSchedules()
        {
            string content = string.Empty;
            List<GlobalType.Scheduledval> list = new List<GlobalType.Scheduledval>();
            if (!Read_File(SchDataFolder, SchDataFileName, ref content)) return list;
            // The status line and blank lines have no BackupsetName, so they are skipped as jobs.
            foreach (string line in content.Split('\n'))
            {
                GlobalType.Scheduledval sch = new GlobalType.Scheduledval();
                LoadToSchedulerStruct(line, ref sch);
                if (!string.IsNullOrEmpty(sch.BackupsetName)) list.Add(sch);
            }
            return list;
        }

        /// <summary>Value of the first &lt;tag&gt;..&lt;/tag&gt; of a file; empty when missing.</summary>
        public string CustomXMLReadTagValue(string path, string fileName, string tag)
        {
            string content = string.Empty;
            if (!Read_File(path, fileName, ref content))
                Read_File(path, fileName, Encoding.UTF8, ref content);
            // The match is non-greedy and may span lines, so only the first tag counts. The tag
            // name is escaped, and a missing file gives "".
            Match m = Regex.Match(content ?? string.Empty, "<" + Regex.Escape(tag) + ">(.*?)</" + Regex.Escape(tag) + ">", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value.Trim() : string.Empty;
        }

        /// <summary>Like CustomXMLReadTagValue, but from the per-set progress files "&lt;file&gt;_&lt;set&gt;" of the named sets: the first found.</summary>
        public string CustomXMLReadTagValues(string path, string fileName, string tag, List<string> setNames)
        {
            foreach (string set in setNames ?? new List<string>())
            {
                // "progress.xml" with set "A" gives "progress_" + GetBackupsetFilename("A") +
                // ".xml".
                string name = Path.GetFileNameWithoutExtension(fileName) + "_" + GetBackupsetFilename(set, string.Empty) + Path.GetExtension(fileName);
                string value = CustomXMLReadTagValue(path, name, tag);
                if (value.Length > 0) return value;
            }
            // When no set file has the tag, the shared file is read.
            return CustomXMLReadTagValue(path, fileName, tag);
        }

        /// <summary>Sets the status and current record of the scheduler in the schedule data file's first line.</summary>
        public void ChangeSchFileData(string status, string currentRecord)
        {
            string content = string.Empty;
            Read_File(SchDataFolder, SchDataFileName, ref content);
            // Old status lines and empty lines are dropped, so exactly one status line remains and
            // it comes first. Status values are not encoded.
            List<string> lines = (content ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0 && !l.StartsWith("<status>")).ToList();
            lines.Insert(0, "<status>" + status + "</status><cur_rec>" + currentRecord + "</cur_rec>");
            WriteFile(SchDataFolder, SchDataFileName, string.Join("\n", lines) + "\n", new UTF8Encoding(false));
        }

        public bool IsSchDataAvailable(string userName)
        {
            return ReadSchedules().Any(s => string.Equals(s.username, userName, StringComparison.OrdinalIgnoreCase));
        }

        public string GetNextScheduleTime(string userName, Util util)
        {
            return GetNextScheduleTime(userName, util, null, false);
        }

        public string GetNextScheduleTime(string userName, Util util, List<string> setNames)
        {
            return GetNextScheduleTime(userName, util, setNames, false);
        }

        /// <summary>The earliest next run (MM-dd-yyyy H:mm:ss) of the user's jobs, of the named sets when given; "" when none.</summary>
        public string GetNextScheduleTime(string userName, Util util, List<string> setNames, bool includeImmediate)
        {
            DateTime best = DateTime.MaxValue;
            string result = string.Empty;
            // util lets another instance's schedule file be read; null means this instance.
            foreach (GlobalType.Scheduledval sch in (util ?? this).ReadSchedules())
            {
                if (!string.Equals(sch.username, userName, StringComparison.OrdinalIgnoreCase)) continue;
                if (setNames != null && !setNames.Contains(sch.BackupsetName, StringComparer.OrdinalIgnoreCase)) continue;
                if (!includeImmediate && sch.ScheduledForDay == "Immediate") continue;
                DateTime next;
                // Entries that don't parse are skipped, and on a tie the first job is kept. The
                // stored string is returned as written.
                if (DateTime.TryParseExact(sch.Nexttransfer, NextTransferFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out next) && next < best)
                {
                    best = next;
                    result = sch.Nexttransfer;
                }
            }
            return result;
        }

        /// <summary>The schedule of a job as the remote-management XML item.</summary>
        public static void BuildRemoteManageXMLOutput(GlobalType.Scheduledval sch, ref string output)
        {
            output = "<item username=\"" + WebUtility.HtmlEncode(sch.username) + "\" backupset=\"" + WebUtility.HtmlEncode(sch.BackupsetName)
                + "\" recordno=\"" + WebUtility.HtmlEncode(sch.recordno) + "\" days=\"" + WebUtility.HtmlEncode(sch.ScheduledForDay)
                + "\" next=\"" + WebUtility.HtmlEncode(sch.Nexttransfer) + "\" mailnoti=\"" + WebUtility.HtmlEncode(sch.mailnoti)
                + "\" mailto=\"" + WebUtility.HtmlEncode(sch.Mailto) + "\"/>";
        }

        /// <summary>Keeps why an operation stopped (abort code) for the log and the next start.</summary>
        public void WriteAbortReason(string operation, string code)
        {
            // There is one file per operation and profile, overwritten on each call.
            WriteFile(JoinPath(APPDATA_PATH, IBCOMMON), "abort_" + operation + "_" + StripSpecialChars(GetCurrentProfilename()) + ".txt", code, Encoding.Unicode);
        }

        /// <summary>
        /// Writes the summary of a finished operation into IBCOMMON\&lt;user&gt;\Session\&lt;session&gt;.xml
        /// (status 0 = success, 1 = failure, 3 = cancelled).
        /// </summary>
        public bool WriteToXMLFile(DateTime start, DateTime end, string userName, string session, int status, long total,
            long transferred, long skipped, long failed, string operation, string dataType = "string",
            bool isLocal = false, bool isScheduled = false, object details = null, object extra = null)
        {
            string xml = "<session operation=\"" + WebUtility.HtmlEncode(operation) + "\" start=\"" + start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "\" end=\"" + end.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\" status=\"" + status
                + "\" total=\"" + total + "\" transferred=\"" + transferred + "\" skipped=\"" + skipped + "\" failed=\"" + failed
                + "\" type=\"" + WebUtility.HtmlEncode(dataType) + "\" local=\"" + (isLocal ? 1 : 0) + "\" scheduled=\"" + (isScheduled ? 1 : 0)
                + "\" details=\"" + WebUtility.HtmlEncode(Convert.ToString(details, CultureInfo.InvariantCulture) ?? string.Empty) + "\"/>";
            // GetFileName removes any folders from session, so the file stays in Session.
            // ChangeExtension turns "run.1" into "run.xml", and null gives "session.xml".
            string name = Path.GetFileName(FixPath(session ?? "session"));
            return WriteFile(JoinPath(UserFolder(userName), "Session"), Path.ChangeExtension(name, ".xml"), xml, Encoding.UTF8);
        }
    }
}
