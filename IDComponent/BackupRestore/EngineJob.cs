using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent.Utility;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Background jobs of the service run the engine for the accounts signed in on this
    /// computer: each has IBCOMMON\&lt;user&gt;\&lt;user&gt;.txt with its stored password.
    /// </summary>
    internal static class EngineJob
    {
        internal static string UserFolder(string sAppPath, string sUsername)
        {
            return Util.FixPath((sAppPath ?? string.Empty).TrimEnd('\\', '/') + "\\IBCOMMON\\" + sUsername);
        }

        internal static IEnumerable<string> Users(string sAppPath)
        {
            string sCommon = Util.FixPath((sAppPath ?? string.Empty).TrimEnd('\\', '/') + "\\IBCOMMON");
            if (!Directory.Exists(sCommon))
                return Enumerable.Empty<string>();
            return Directory.GetDirectories(sCommon).Select(Path.GetFileName).Where(u => File.Exists(Path.Combine(sCommon, u, u + ".txt"))).ToList();
        }

        internal static string Password(string sAppPath, string sUsername)
        {
            string sFile = Path.Combine(UserFolder(sAppPath, sUsername), sUsername + ".txt");
            return File.Exists(sFile) ? File.ReadAllText(sFile, Encoding.Unicode).Trim('\n', '\r') : string.Empty;
        }

        /// <summary>
        /// Parameters of one engine run for the user; the run's files are named after the job.
        /// </summary>
        internal static EVSAPIParameters Params(string sAppPath, string sUsername, string sJob, GlobalType.OperationTypes op, string sSourcePath, string sDestPath, string sFilesFrom, string sProfile = "")
        {
            EVSAPIParameters p = new EVSAPIParameters();
            p.IntialiseEVSAPIParameters(new EVSGlobals(), op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(),
                sUsername, Password(sAppPath, sUsername), sJob + "_term.txt", sFilesFrom, sSourcePath, "OutputFile_" + sJob + ".txt", "ErrorFile_" + sJob + ".txt", string.Empty,
                sJob + "_Args.txt", sDestPath, "IDTEMP", string.Empty, string.Empty, string.Empty, 1, false,
                100, true, DateTime.Now.ToString("yyyyMMddHHmmss"), sAppPath, sJob, false, string.Empty, string.Empty, false,
                string.Empty, string.Empty, 0, false, sProfile, false, false,
                false, false, false, string.Empty, false, false, false);
            return p;
        }

        /// <summary>Runs the engine and returns its output records (empty when it failed).</summary>
        internal static List<string> Run(string sAppPath, string sExePath, EVSAPIParameters p)
        {
            List<string> records = new List<string>();
            EVSOperations objEvs = new EVSOperations(sAppPath, sExePath, false);
            objEvs.AuthListOutputReceived += r => records.Add(r);
            if (!objEvs.EVS_API_EXECUTE(p, false))
                new Util(sAppPath, sExePath).Write_Trace("Engine job " + p.sOpType + " for " + p.sUsername + " failed: " + p.sErrors);
            return records;
        }

        /// <summary>Writes a list file for --files-from into the run's temp folder.</summary>
        internal static void WriteList(string sAppPath, string sName, IEnumerable<string> items)
        {
            string sTemp = Util.FixPath((sAppPath ?? string.Empty).TrimEnd('\\', '/') + "\\IDTEMP");
            Directory.CreateDirectory(sTemp);
            File.WriteAllLines(Path.Combine(sTemp, sName), items, new UTF8Encoding(false));
        }
    }
}
