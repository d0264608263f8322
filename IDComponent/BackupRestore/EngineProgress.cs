using System;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using IDComponent.TCP;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Sends the engine's transfer records of a running backup or restore to the clients as the
    /// progress records they parse ("&lt;progress type&gt;::&lt;item .../&gt;"): file, size, bytes done of
    /// the total, percentage, elapsed time, files done and left, user and backup set. It also
    /// counts the files for the run's session record.
    /// </summary>
    public class EngineProgress
    {
        private readonly string sUsername, sBackupSetName;
        private readonly bool bRestore;
        private readonly OpType opType;
        private readonly long nTotalBytes;
        private readonly int nTotalFiles;
        private readonly Stopwatch elapsed = Stopwatch.StartNew();
        private long nDoneBytes;

        public int Transferred { get; private set; }
        public int Failed { get; private set; }
        public int Skipped { get; private set; }

        public EngineProgress(string sUsername, string sBackupSetName, bool bRestore, OpType opType, int nTotalFiles, long nTotalBytes)
        {
            this.sUsername = sUsername ?? string.Empty;
            this.sBackupSetName = sBackupSetName ?? string.Empty;
            this.bRestore = bRestore;
            this.opType = opType;
            this.nTotalFiles = nTotalFiles;
            this.nTotalBytes = nTotalBytes;
        }

        /// <summary>For EVSOperations.AuthListOutputReceived: one engine record.</summary>
        public void OnRecord(string sRecord)
        {
            string sStatus = Attribute(sRecord, "status");
            if (Attribute(sRecord, "op") != (this.bRestore ? "restore" : "backup") || sStatus == string.Empty)
                return;
            if (sStatus == "failed")
            {
                this.Failed++;
                return;
            }
            if (sStatus == "unchanged")
                this.Skipped++;
            else
                this.Transferred++;
            long nSize;
            long.TryParse(Attribute(sRecord, "size"), out nSize);
            this.nDoneBytes += nSize;
            long nTotal = Math.Max(this.nTotalBytes, this.nDoneBytes);
            int nDone = this.Transferred + this.Skipped;
            TimeSpan t = this.elapsed.Elapsed;
            string sItem = string.Format(CultureInfo.InvariantCulture,
                "<item desc=\"{0}\" fname=\"{1}\" type=\"F\" size=\"{2}\" cumsize=\"{3}\" totrfsize=\"{4}\" trfrate=\"{5}\" totpers=\"{6}\" telapse=\"{7:D2}:{8:D2}:{9:D2}\" backedupFilesCount=\"{10}\" remainingFilesCount=\"{11}\" username=\"{12}\" bkpSetName=\"{13}\"/>",
                // the restore screen shows the records whose desc tells of the restore's progress
                this.bRestore ? "PREP_RESTORE" : string.Empty, SecurityElement.Escape(Attribute(sRecord, "fname")), nSize, this.nDoneBytes, nTotal,
                (long)(this.nDoneBytes / Math.Max(1, t.TotalSeconds)), nTotal == 0 ? 100 : this.nDoneBytes * 100 / nTotal,
                (int)t.TotalHours, t.Minutes, t.Seconds, nDone, Math.Max(0, this.nTotalFiles - nDone), SecurityElement.Escape(this.sUsername), SecurityElement.Escape(this.sBackupSetName));
            ProgressType type = this.bRestore ? ProgressType.Files : ProgressType.Backup;
            TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, (int)type + "::" + sItem, this.opType, this.sUsername, string.Empty));
        }

        /// <summary>Files and bytes of a backup's items, folders with their files, as Backup sends them.</summary>
        public static void Totals(System.Collections.Generic.IEnumerable<string> lstItems, out int nFiles, out long nBytes)
        {
            nFiles = 0;
            nBytes = 0;
            foreach (string sItem in lstItems)
            {
                string sPath = Utility.Util.FixPath(sItem.Trim());
                string[] files = System.IO.File.Exists(sPath) ? new[] { sPath }
                    : System.IO.Directory.Exists(sPath) ? System.IO.Directory.GetFiles(sPath, "*", System.IO.SearchOption.AllDirectories) : new string[0];
                nFiles += files.Length;
                foreach (string sFile in files)
                    nBytes += new System.IO.FileInfo(sFile).Length;
            }
        }

        private static string Attribute(string sRecord, string sName)
        {
            return System.Net.WebUtility.HtmlDecode(Utility.Util.GetAttributeValue(" " + sName + "=\"", sRecord));
        }
    }
}
