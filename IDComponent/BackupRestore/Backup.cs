using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IDComponent.Utility;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Backs up the items of one backup set through the engine and totals what went up.
    /// </summary>
    public class Backup
    {
        /// <summary>Bytes sent by the last backup.</summary>
        public long TotBackedupSize { get; set; }
        /// <summary>Items of the set that were not found on this computer.</summary>
        public List<string> MissingItems { get; } = new List<string>();
        public string sErrors = string.Empty;

        /// <summary>
        /// Expands the set's items (one path a line; folders bring their files), leaves out and
        /// records those that no longer exist, and backs up the rest under the destination.
        /// Returns false when nothing could be backed up or the engine failed.
        /// </summary>
        public bool StartBackup(EVSOperations objEvs, EVSAPIParameters objParams, IEnumerable<string> lstItems)
        {
            Util objUtil = new Util(objParams.sAppPath, string.Empty);
            this.TotBackedupSize = 0;
            this.MissingItems.Clear();
            List<string> lstFiles = new List<string>();
            foreach (string sItem in lstItems)
            {
                string sPath = Util.FixPath(sItem.Trim());
                if (sPath == string.Empty)
                    continue;
                if (File.Exists(sPath))
                    lstFiles.Add(sPath);
                else if (Directory.Exists(sPath))
                    lstFiles.AddRange(Directory.GetFiles(sPath, "*", SearchOption.AllDirectories));
                else
                {
                    this.MissingItems.Add(sItem.Trim());
                    objUtil.Write_Trace("Backup: item of the backup set does not exist, skipped: " + sItem.Trim());
                }
            }
            if (lstFiles.Count == 0)
            {
                this.sErrors = "No items to back up";
                return false;
            }
            string sTemp = Util.FixPath((objParams.sAppPath ?? string.Empty).TrimEnd('\\', '/') + "\\" + objParams.sLocalTemp);
            Directory.CreateDirectory(sTemp);
            if (string.IsNullOrEmpty(objParams.sFilesFrom))
                objParams.sFilesFrom = "BackupFilesFrom.txt";
            File.WriteAllLines(EnginePath.Under(sTemp, objParams.sFilesFrom), lstFiles, new UTF8Encoding(false));
            objParams.strucOptType = new GlobalType.OperationTypes { backup = true };
            objParams.sSourcePath = "/";

            long nBytes = 0;
            EVSOperations.AuthListOutputHandler onRecord = sRecord =>
            {
                Match m = Regex.Match(sRecord, "bytes=\"(\\d+)\"");
                if (sRecord.Contains("op=\"summary\"") && m.Success)
                    nBytes = long.Parse(m.Groups[1].Value);
            };
            objEvs.AuthListOutputReceived += onRecord;
            bool bResult;
            try
            {
                bResult = objEvs.EVS_API_EXECUTE(objParams, false);
            }
            finally
            {
                objEvs.AuthListOutputReceived -= onRecord;
            }
            this.TotBackedupSize = nBytes;
            this.sErrors = objParams.sErrors;
            return bResult;
        }
    }
}
