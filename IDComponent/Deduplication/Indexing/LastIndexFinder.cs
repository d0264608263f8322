using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IDComponent.BackupRestore;
using IDComponent.Utility;

namespace IDComponent.Deduplication.Indexing
{
    /// <summary>
    /// Finds the account's last file index (how many files it holds) and the time of its
    /// newest file, and keeps them in the profile's LastIndex.txt ("index|time").
    /// </summary>
    public class LastIndexFinder
    {
        public string FilePath { get; } = "LastIndex.txt";

        /// <summary>Product data folder; empty means Util.GetAppDataPath().</summary>
        public string AppPath { get; set; }
        /// <summary>Folder of the engine; empty means this process's folder.</summary>
        public string ExePath { get; set; }

        private string App => string.IsNullOrEmpty(this.AppPath) ? Util.GetAppDataPath() : this.AppPath;

        /// <summary>
        /// Lists the account through the engine and writes the last index file of the profile.
        /// </summary>
        public void ExecuteLastIndexCommand(string sUsername, string sProfileName)
        {
            string sExePath = string.IsNullOrEmpty(this.ExePath) ? AppDomain.CurrentDomain.BaseDirectory : this.ExePath;
            EVSAPIParameters p = EngineJob.Params(this.App, sUsername, "LastIndex", new GlobalType.OperationTypes { reindex = true }, "/", string.Empty, string.Empty, sProfileName);
            var files = EngineJob.Run(this.App, sExePath, p).Where(r => r.Contains("restype=\"F\"")).ToList();
            DateTime dtNewest = files.Select(r => Regex.Match(r, "mod_time=\"([^\"]*)\""))
                .Select(m => DateTime.TryParseExact(m.Groups[1].Value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : DateTime.MinValue)
                .DefaultIfEmpty(DateTime.MinValue).Max();
            string sFile = Util.FixPath(this.App.TrimEnd('\\', '/') + "\\" + sProfileName + "\\" + this.FilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            File.WriteAllText(sFile, files.Count + "|" + (files.Count == 0 ? string.Empty : dtNewest.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)));
        }

        public void GetLastIndexNumber(string sFile, ref string sIndexNumber, ref string sDateTime)
        {
            sIndexNumber = string.Empty;
            sDateTime = string.Empty;
            sFile = Util.FixPath(sFile);
            if (!File.Exists(sFile))
                return;
            string[] parts = File.ReadAllText(sFile).Trim().Split('|');
            sIndexNumber = parts[0];
            sDateTime = parts.Length > 1 ? parts[1] : string.Empty;
        }

        /// <summary>
        /// Finds the user's last index and stores it as FileIndexNumber in the user's server INI.
        /// </summary>
        public void FindLastIndexAndSave(string sUsername)
        {
            string sProfile = Util.StripSpecialChars(Util.GetCurrentProfilename());
            this.ExecuteLastIndexCommand(sUsername, sProfile);
            string sIndex = string.Empty, sTime = string.Empty;
            this.GetLastIndexNumber(this.App.TrimEnd('\\', '/') + "\\" + sProfile + "\\" + this.FilePath, ref sIndex, ref sTime);
            Util objUtil = new Util(this.App, string.Empty);
            string sUserFolder = this.App.TrimEnd('\\', '/') + "\\IBCOMMON\\" + sUsername + "\\";
            objUtil.WriteUserProfile(sUserFolder, objUtil.IBWINSERVERINI, objUtil.ELMERAIDRIVE, "FileIndexNumber", sIndex);
        }
    }
}
