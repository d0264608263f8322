using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IDComponent.BackupRestore;

namespace IDComponent.Utility.AutoSync
{
    /// <summary>
    /// Automatic archive cleanup: removes from the account (into its trash) the backed-up files
    /// that no longer exist on this computer. Per account, in its server INI: AUTOARCHIVE "1"
    /// turns it on, ARCHIVEDAYS is the days between runs (30), ARCHIVEPER the largest share of
    /// the account's files (percent, 10) a run may remove; LASTARCHIVE keeps the last run.
    /// </summary>
    public class ArchiveCleanup
    {
        private readonly string sAppPath;
        private readonly string sExePath;
        private readonly string sAppId;
        private readonly Util objUtil;

        public ArchiveCleanup(string sAppPath, string sExePath, string sAppId)
        {
            this.sAppPath = sAppPath ?? string.Empty;
            this.sExePath = sExePath ?? string.Empty;
            this.sAppId = sAppId;
            this.objUtil = new Util(this.sAppPath, this.sExePath);
        }

        /// <summary>
        /// Runs the cleanup of every account that is due; only the service instance ("brimerel")
        /// does it.
        /// </summary>
        public void AutoArchiveCleanup(string sGuid)
        {
            if (!string.Equals(sGuid, "brimerel", StringComparison.OrdinalIgnoreCase))
                return;
            foreach (string sUser in EngineJob.Users(this.sAppPath))
            {
                try
                {
                    this.CleanupAccount(sUser);
                }
                catch (Exception ex)
                {
                    this.objUtil.Write_Trace("ArchiveCleanup for " + sUser + " failed: " + ex.Message);
                }
            }
        }

        private string Setting(string sUserFolder, string sKey, string sDefault)
        {
            string sValue = string.Empty;
            this.objUtil.ReadUserProfile(sUserFolder, this.objUtil.IBWINSERVERINI, this.objUtil.ELMERAIDRIVE, sKey, ref sValue);
            return sValue == string.Empty ? sDefault : sValue;
        }

        /// <summary>
        /// Account path ("/C/dir/file" or "/home/file") back to the local path it was taken from; an AI
        /// assistant's upload ("/&lt;device&gt;/AI/&lt;name&gt;/C/dir/file") was taken from the path below its folder.
        /// </summary>
        private static string LocalPathOf(string sAccountPath, string sDevice)
        {
            foreach (string sName in AiAssistantPathScanner.GetRegisteredProviderNames())
            {
                Match a = Regex.Match(sAccountPath, "^" + Regex.Escape(sDevice + AiAssistantPathScanner.GetBackupDestination(sName)) + "(/.*)$", RegexOptions.IgnoreCase);
                if (a.Success)
                {
                    sAccountPath = a.Groups[1].Value;
                    break;
                }
            }
            Match m = Regex.Match(sAccountPath, "^/([A-Za-z])/(.*)$");
            if (Path.DirectorySeparatorChar == '\\' && m.Success)
                return m.Groups[1].Value + ":\\" + m.Groups[2].Value.Replace('/', '\\');
            return sAccountPath;
        }

        private void CleanupAccount(string sUser)
        {
            string sUserFolder = EngineJob.UserFolder(this.sAppPath, sUser) + Path.DirectorySeparatorChar;
            if (this.Setting(sUserFolder, "AUTOARCHIVE", "0") != "1")
                return;
            int nDays = int.TryParse(this.Setting(sUserFolder, "ARCHIVEDAYS", "30"), out int d) ? d : 30;
            int nPercent = int.TryParse(this.Setting(sUserFolder, "ARCHIVEPER", "10"), out int p) ? p : 10;
            if (DateTime.TryParseExact(this.Setting(sUserFolder, "LASTARCHIVE", string.Empty), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtLast)
                && dtLast.AddDays(nDays) > DateTime.Now)
                return;

            // the service's own temp uploads (online server backups made in IDTEMP\<set type>, emptied before each job) stay
            string sTemp = Util.FixPath(this.sAppPath.TrimEnd('\\', '/') + "\\IDTEMP\\");
            string sEncryption = string.Empty;
            string sDevice = this.objUtil.BuildBackupDestination(sUser, false, ref sEncryption, this.objUtil.GetCompName(sUser), string.Empty);
            EVSAPIParameters objList = EngineJob.Params(this.sAppPath, sUser, "ArchiveList", new GlobalType.OperationTypes { reindex = true }, "/", string.Empty, string.Empty);
            List<string> files = EngineJob.Run(this.sAppPath, this.sExePath, objList)
                .Where(r => r.Contains("restype=\"F\""))
                .Select(r => Regex.Match(r, "fname=\"([^\"]*)\"").Groups[1].Value.Replace("&amp;", "&"))
                .Where(f => !f.StartsWith("/.trash/") && !LocalPathOf(f, sDevice).StartsWith(sTemp, StringComparison.OrdinalIgnoreCase)).ToList();
            List<string> gone = files.Where(f => !File.Exists(LocalPathOf(f, sDevice))).ToList();
            this.objUtil.WriteUserProfile(sUserFolder, this.objUtil.IBWINSERVERINI, this.objUtil.ELMERAIDRIVE, "LASTARCHIVE", DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            if (gone.Count == 0)
                return;
            if (gone.Count * 100 > files.Count * nPercent)
            {
                this.objUtil.Write_Trace("ArchiveCleanup for " + sUser + ": " + gone.Count + " of " + files.Count + " files are gone, more than " + nPercent + "%; nothing removed");
                return;
            }
            EngineJob.WriteList(this.sAppPath, "ArchiveCleanup_list.txt", gone);
            EVSAPIParameters objDelete = EngineJob.Params(this.sAppPath, sUser, "ArchiveCleanup", new GlobalType.OperationTypes { delete = true }, "/", string.Empty, "ArchiveCleanup_list.txt");
            EngineJob.Run(this.sAppPath, this.sExePath, objDelete);
            this.objUtil.Write_Trace("ArchiveCleanup (app " + this.sAppId + ") for " + sUser + ": removed " + gone.Count + " file(s) no longer on this computer");
        }
    }
}
