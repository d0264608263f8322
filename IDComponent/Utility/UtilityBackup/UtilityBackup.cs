/*
 * Uploads the application's trace logs and each account's thumbnails through backup engine jobs.
 * Upload writes a list of relative file names, builds backup parameters naming the source folder,
 * the remote destination and that list, then runs the engine. Last-upload times are kept as INI
 * values keyed by app id: the log time in the shared IBCOMMON profile, and the thumbnail time in
 * each user's folder. Both are written and parsed with the same invariant MM/dd/yyyy HH:mm:ss
 * format, so a stored value always reads back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IDComponent.BackupRestore;

namespace IDComponent.Utility.UtilityBackup
{
    /// <summary>
    /// Backs up the application's own files to each account: its trace logs once a day to
    /// /&lt;computer&gt;_logs/, and new thumbnails of IBCOMMON\&lt;user&gt;\Thumbnails to
    /// /&lt;computer&gt;_thumbnails/.
    /// </summary>
    public class UtilityBackup
    {
        /// <summary>
        /// Used only for the INI reads and writes and for trace lines.
        /// </summary>
        private readonly Util objUtil;

        public UtilityBackup(string sAppPath, string sExePath)
        {
            this.objUtil = new Util(sAppPath, sExePath);
        }

        private void Upload(string sAppPath, string sExePath, string sUser, string sJob, string sFolder, string[] files, string sDest)
        {
            // Each path loses the sFolder prefix and its leading separator: with sFolder
            // "X/Thumbnails", "X/Thumbnails/a/b.jpg" becomes "a/b.jpg". Every file must therefore
            // lie under sFolder.
            EngineJob.WriteList(sAppPath, sJob + "_list.txt", files.Select(f => f.Substring(sFolder.Length).TrimStart(Path.DirectorySeparatorChar)));
            EVSAPIParameters p = EngineJob.Params(sAppPath, sUser, sJob, new GlobalType.OperationTypes { backup = true }, sFolder, sDest, sJob + "_list.txt");
            EngineJob.Run(sAppPath, sExePath, p);
        }

        /// <summary>
        /// Uploads the trace logs (*.txt of the app folder) when the last upload is a day old.
        /// </summary>
        public void AutoLogUpload(string sAppPath, string sExePath, string sCaller, string sAppId)
        {
            // Built with backslashes whatever the platform's separator is.
            string sCommon = sAppPath.TrimEnd('\\', '/') + "\\IBCOMMON\\";
            string sLast = string.Empty;
            this.objUtil.ReadUserProfile(sCommon, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "LastLogUpload_" + sAppId, ref sLast);
            // A last upload at 09:00 with the time now 08:59 the next day skips the run; a missing
            // or unparseable value lets it proceed.
            if (DateTime.TryParseExact(sLast, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtLast) && dtLast.AddDays(1) > DateTime.Now)
                return;
            string sFolder = Util.FixPath(sAppPath.TrimEnd('\\', '/'));
            // Only top-level *.txt files are taken, not subfolders.
            string[] logs = Directory.Exists(sFolder) ? Directory.GetFiles(sFolder, "*.txt") : new string[0];
            if (logs.Length > 0)
                foreach (string sUser in EngineJob.Users(sAppPath))
                    this.Upload(sAppPath, sExePath, sUser, "LogUpload", sFolder, logs, "/" + Environment.MachineName + "_logs/");
            // The time is written even when no logs or users were found, so the next attempt waits
            // another day.
            this.objUtil.WriteUserProfile(sCommon, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "LastLogUpload_" + sAppId, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            this.objUtil.Write_Trace("UtilityBackup (" + sCaller + "): " + logs.Length + " log file(s) uploaded");
        }

        /// <summary>
        /// Uploads each account's thumbnails that changed since its last thumbnail upload.
        /// </summary>
        public void AutoThumbNailUpload(string sAppPath, string sExePath, string sAppId, string sCaller)
        {
            foreach (string sUser in EngineJob.Users(sAppPath))
            {
                string sFolder = Path.Combine(EngineJob.UserFolder(sAppPath, sUser), "Thumbnails");
                if (!Directory.Exists(sFolder))
                    continue;
                string sUserFolder = EngineJob.UserFolder(sAppPath, sUser) + Path.DirectorySeparatorChar;
                string sLast = string.Empty;
                this.objUtil.ReadUserProfile(sUserFolder, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "LastThumbUpload_" + sAppId, ref sLast);
                // With no stored time, MinValue makes every file count as changed on the first
                // run.
                DateTime dtLast = DateTime.TryParseExact(sLast, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : DateTime.MinValue;
                string[] changed = Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories).Where(f => File.GetLastWriteTime(f) > dtLast).ToArray();
                if (changed.Length == 0)
                    continue;
                // The time is taken before the upload, so files written during it are newer than
                // the stored time and go up on the next run.
                DateTime dtNow = DateTime.Now;
                this.Upload(sAppPath, sExePath, sUser, "ThumbUpload", sFolder, changed, "/" + Environment.MachineName + "_thumbnails/");
                // Written only after a non-empty upload for this user, so a user with no changes
                // keeps the older time.
                this.objUtil.WriteUserProfile(sUserFolder, this.objUtil.IBWINIDRIVEINI, this.objUtil.ELMERAIDRIVE, "LastThumbUpload_" + sAppId, dtNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                this.objUtil.Write_Trace("UtilityBackup (" + sCaller + "): " + changed.Length + " thumbnail(s) of " + sUser + " uploaded");
            }
        }
    }
}
