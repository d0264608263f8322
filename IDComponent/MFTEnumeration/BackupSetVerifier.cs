using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent.Utility;

namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// Checks a backup set's selection against the disk: counts the files and bytes it would
    /// back up (without excluded items) and notes the items that no longer exist.
    /// </summary>
    public class BackupSetVerifier
    {
        public static BackupSetVerifier Instance { get; } = new BackupSetVerifier();

        /// <summary>Items of the last verified set that were not found.</summary>
        public List<string> MissingItems { get; private set; } = new List<string>();

        /// <summary>
        /// Enumerates the set and stores its totals in EnumerationStatistics. With
        /// bRemoveMissing the items not found are also taken out of the set file.
        /// </summary>
        public Statistics VerifySelection(EnumReqeuestData objData, bool bRemoveMissing)
        {
            string sAppPath = Util.FixPath(string.IsNullOrEmpty(objData.AppPath) ? Util.GetAppDataPath() : objData.AppPath);
            Util objUtil = new Util(sAppPath, string.Empty);
            string sSetFile = Path.Combine(sAppPath, "IBCOMMON", objData.UserName, objUtil.GetBackupsetFilename(objData.BackupSetName, objData.UserName, false) + ".txt");
            Statistics statistics = new Statistics();
            List<string> missing = new List<string>();
            List<string> items = File.Exists(sSetFile) ? File.ReadAllLines(sSetFile, Encoding.UTF8).Where(l => l.Trim() != string.Empty).ToList() : new List<string>();
            foreach (string sItem in items)
            {
                string sPath = Util.FixPath(sItem.Trim());
                if (ExcludedItems.Instance.IsExcluded(sPath))
                    continue;
                IEnumerable<string> files;
                if (File.Exists(sPath))
                    files = new[] { sPath };
                else if (Directory.Exists(sPath))
                    files = Directory.EnumerateFiles(sPath, "*", SearchOption.AllDirectories).Where(f => !ExcludedItems.Instance.IsExcluded(f));
                else
                {
                    missing.Add(sItem.Trim());
                    continue;
                }
                foreach (string sFile in files)
                {
                    statistics.Count++;
                    statistics.Size += new FileInfo(sFile).Length;
                }
            }
            statistics.Missing = missing.Count;
            if (bRemoveMissing && missing.Count > 0)
            {
                File.WriteAllLines(sSetFile, items.Where(i => !missing.Contains(i.Trim())), new UTF8Encoding(false));
                objUtil.Write_Trace("BackupSetVerifier: removed " + missing.Count + " missing item(s) from " + objData.BackupSetName);
            }
            this.MissingItems = missing;
            EnumerationStatistics.Instance.SetTotalStatistics(objData.UserName, objData.BackupSetName, statistics);
            return statistics;
        }
    }
}
