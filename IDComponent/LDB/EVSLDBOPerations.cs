using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IDComponent.Utility;

namespace IDComponent.LDB
{
    /// <summary>
    /// The local index (LDB) of what an account holds: one record a backed-up path with its
    /// size, time and deleted mark, kept in &lt;profile&gt;\LDBNEW\&lt;user&gt;.ldb of the app folder.
    /// </summary>
    public class EVSLDBOPerations
    {
        protected const int UCT_ISDELETED = 1;
        protected const int UCT_COMMITDELETE = 2;

        protected readonly string sAppPath;
        protected readonly string sExePath;
        protected readonly string sProfileName;
        protected string sDbFile;
        protected string sDbFinalFile;
        protected SortedDictionary<string, string[]> records;
        protected readonly List<string> pendingDeletes = new List<string>();

        protected EVSLDBOPerations(string sAppPath, string sExePath, string sProfileName)
        {
            this.sAppPath = sAppPath ?? string.Empty;
            this.sExePath = sExePath ?? string.Empty;
            this.sProfileName = sProfileName ?? string.Empty;
        }

        public static EVSLDBOPerations GetLDBObject(string sAppPath, string sExePath, string sProfileName)
        {
            return new EVSLDBOPerations(sAppPath, sExePath, sProfileName);
        }

        protected virtual string DbFolder(string sAppPath)
        {
            return Util.FixPath((sAppPath ?? this.sAppPath).TrimEnd('\\', '/') + "\\" + this.sProfileName + "\\LDBNEW");
        }

        /// <summary>
        /// Opens the user's index (or a fresh reindex database, which replaces the index when
        /// the rebuild completes). sServerRoot, when given, names the index instead of the user.
        /// </summary>
        public void DB_InitializeDB(string sAppPath, string sUsername, DBOpType opType, string sServerRoot = "")
        {
            string sFolder = this.DbFolder(sAppPath);
            Directory.CreateDirectory(sFolder);
            string sName = string.IsNullOrEmpty(sServerRoot) ? sUsername : sServerRoot;
            this.sDbFinalFile = Path.Combine(sFolder, sName + ".ldb");
            this.records = new SortedDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            if (opType == DBOpType.Open_ReindexDB)
            {
                this.sDbFile = Path.Combine(sFolder, sName + "_reindex.ldb");
                return;
            }
            this.sDbFile = this.sDbFinalFile;
            if (File.Exists(this.sDbFile))
                foreach (string sLine in File.ReadAllLines(this.sDbFile, Encoding.UTF8))
                {
                    string[] cols = sLine.Split('\t');
                    if (cols.Length == 4)
                        this.records[cols[0]] = cols;
                }
        }

        private void Save()
        {
            if (this.records != null && this.sDbFile != null)
                File.WriteAllLines(this.sDbFile, this.records.Values.Select(c => string.Join("\t", c)), new UTF8Encoding(false));
        }

        /// <summary>
        /// Adds or refreshes the record of one backed-up path.
        /// </summary>
        public void DB_InsertRecordDB(string sPath, long lSize, string sModTime)
        {
            string sKey = "/" + sPath.Replace('\\', '/').TrimStart('/');
            this.records[sKey] = new[] { sKey, lSize.ToString(CultureInfo.InvariantCulture), sModTime ?? string.Empty, "0" };
        }

        /// <summary>
        /// Marks a path (a folder with everything below it) as deleted; UCT_COMMITDELETE drops
        /// the marked records and saves the index.
        /// </summary>
        public void DB_DeleteRecordDB(string sPath, bool bFolder, int iColType)
        {
            if (iColType == UCT_COMMITDELETE)
            {
                foreach (string sKey in this.records.Where(r => r.Value[3] == "1").Select(r => r.Key).ToList())
                    this.records.Remove(sKey);
                this.Save();
                return;
            }
            string sItem = "/" + sPath.Replace('\\', '/').TrimStart('/');
            foreach (var record in this.records.Where(r => bFolder ? r.Key.StartsWith(sItem.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase) : string.Equals(r.Key, sItem, StringComparison.OrdinalIgnoreCase)).ToList())
                record.Value[3] = "1";
        }

        /// <summary>
        /// Takes one engine output record of a reindex run; returns true when the run's summary
        /// record arrives, after the rebuilt index has replaced the old one.
        /// </summary>
        public bool DB_RecreateDatabase(string sRecord)
        {
            if (sRecord.Contains("op=\"summary\""))
            {
                this.Save();
                if (this.sDbFile != this.sDbFinalFile)
                {
                    File.Copy(this.sDbFile, this.sDbFinalFile, true);
                    File.Delete(this.sDbFile);
                    this.sDbFile = this.sDbFinalFile;
                }
                return true;
            }
            Match name = Regex.Match(sRecord, "fname=\"([^\"]*)\"");
            Match size = Regex.Match(sRecord, "size=\"(\\d+)\"");
            Match time = Regex.Match(sRecord, "mod_time=\"([^\"]*)\"");
            if (sRecord.Contains("restype=\"F\"") && name.Success)
                this.DB_InsertRecordDB(name.Groups[1].Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&"), size.Success ? long.Parse(size.Groups[1].Value) : 0, time.Groups[1].Value);
            return false;
        }

        /// <summary>
        /// Searches the index below sPath for names matching the key (quotes and * ? allowed)
        /// and writes the matching paths, one a line, to the output file; honours nMaxLimit.
        /// </summary>
        public void DB_GetDatabaseOperations(string sAppPath, string sUsername, string sPath, string sTerminateFile, string sLocalTemp, string sOutputFile, string sSearchKey, string sOperation, string sPortablePath, GlobalType.SearchMethods strucSearch)
        {
            this.DB_InitializeDB(sAppPath, sUsername, DBOpType.Open_DB);
            string sKey = (sSearchKey ?? string.Empty).Trim('"', '\'');
            Regex pattern = new Regex("^" + Regex.Escape(sKey == string.Empty ? "*" : sKey).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            string sBase = "/" + (sPath ?? string.Empty).Replace('\\', '/').Trim('/');
            IEnumerable<string> found = this.records.Values.Where(c => c[3] == "0" && (sBase == "/" || c[0].StartsWith(sBase + "/", StringComparison.OrdinalIgnoreCase)) && pattern.IsMatch(c[0].Substring(c[0].LastIndexOf('/') + 1)))
                .Select(c => c[0]);
            if (strucSearch.nMaxLimit > 0)
                found = found.Skip((int)strucSearch.nStartVal).Take((int)strucSearch.nMaxLimit);
            File.WriteAllLines(Util.FixPath(sOutputFile), found, new UTF8Encoding(false));
        }

        /// <summary>Saves and closes the index.</summary>
        public void DB_UnInitializeDB()
        {
            this.Save();
            this.records = new SortedDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            this.sDbFile = null;
        }

        /// <summary>Removes a reindex database left behind by an unfinished rebuild.</summary>
        public void DB_CleanupDB(string sUsername)
        {
            string sLeft = Path.Combine(this.DbFolder(null), sUsername + "_reindex.ldb");
            if (File.Exists(sLeft))
                File.Delete(sLeft);
        }

        /// <summary>Keeps a copy of the user's index beside it (.bak).</summary>
        public void DB_BackupMerge(string sUsername)
        {
            string sDb = Path.Combine(this.DbFolder(null), sUsername + ".ldb");
            if (File.Exists(sDb))
                File.Copy(sDb, sDb + ".bak", true);
        }
    }
}
