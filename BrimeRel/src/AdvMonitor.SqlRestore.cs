using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.Utility;

namespace BrimeRel
{
    /// <summary>The SQL screens' restore requests, as OnClientRequest hands them on: a dump read, then its restore.</summary>
    internal partial class AdvMonitor
    {
        private IDComponent.TCP.SQLParseDMP sqlRestoreLogin;

        /// <summary>
        /// The dump's database (bracketed) and its data and log files, as the server reads them from the dump; the
        /// restore goes by default to the same database and files.
        /// </summary>
        private bool ReadSQLDump(IDComponent.TCP.SQLParseDMP parse, out DMPDetails dump)
        {
            dump = new DMPDetails { sDMPName = parse.DMPFile };
            try
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder { DataSource = parse.Server, IntegratedSecurity = string.IsNullOrEmpty(parse.UserName) };
                if (!csb.IntegratedSecurity)
                {
                    csb.UserID = parse.UserName;
                    csb.Password = parse.Password;
                }
                using (SqlConnection sql = new SqlConnection(csb.ConnectionString))
                using (SqlCommand header = new SqlCommand("RESTORE HEADERONLY FROM DISK = @file", sql))
                using (SqlCommand files = new SqlCommand("RESTORE FILELISTONLY FROM DISK = @file", sql))
                {
                    header.Parameters.AddWithValue("@file", Util.FixPath(parse.DMPFile));
                    files.Parameters.AddWithValue("@file", Util.FixPath(parse.DMPFile));
                    sql.Open();
                    using (SqlDataReader r = header.ExecuteReader())
                        if (r.Read())
                            dump.sRstDataBaseName = "[" + r["DatabaseName"] + "]";
                    using (SqlDataReader r = files.ExecuteReader())
                        while (r.Read())
                        {
                            if (r["Type"].ToString() == "L")
                                dump.sDMPLogPath = dump.sRstLogPath = r["PhysicalName"].ToString();
                            else if (dump.sDMPDataPath == null)
                                dump.sDMPDataPath = dump.sRstDataPath = r["PhysicalName"].ToString();
                        }
                }
                return dump.sRstDataBaseName != null && dump.sDMPDataPath != null && dump.sDMPLogPath != null;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in AdvMonitor.ReadSQLDump " + parse.DMPFile + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Restores the dumps of the screen's list (a List of DMPDetails) one by one through SQLDetails.Restoredatabase
        /// on the server they were read from: as the same database, or as the new name / into the new folders given;
        /// the screen gets each dump's progress, and at the end the answer it takes for the end of the restore.
        /// </summary>
        private void RestoreSQLDumps(string user, string listFile, string profile)
        {
            bool restoredAll = true;
            try
            {
                List<DMPDetails> dumps;
                using (Stream stream = File.OpenRead(Util.FixPath(listFile)))
                    dumps = (List<DMPDetails>)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
                foreach (DMPDetails dump in dumps)
                {
                    SendSQLRestoreProgress(user, profile, dump.sDMPName, "0%");
                    string file = Util.FixPath(dump.sDMPName), folder = Path.GetDirectoryName(file);
                    // the dumps are named [<database>].dmp; one in its backup set's folder (beside <database>.linc) is
                    // restored from the set, with the differential and log dumps that Restoredatabase finds there
                    string database = Path.GetFileNameWithoutExtension(file).Trim('[', ']');
                    if (Path.GetFileName(folder) == database && File.Exists(Path.Combine(folder, database + ".linc")))
                        folder = Path.GetDirectoryName(folder);
                    string name = (dump.sRstDataBaseName ?? string.Empty).Trim('[', ']');
                    string dataFolder = SQLRestoreFolder(dump.sRstDataPath, dump.sDMPDataPath), logFolder = SQLRestoreFolder(dump.sRstLogPath, dump.sDMPLogPath);
                    bool elsewhere = name != database || dataFolder != SQLRestoreFolder(null, dump.sDMPDataPath) || logFolder != SQLRestoreFolder(null, dump.sDMPLogPath);
                    string errorFile = Util.FixPath(strLocalPath + "\\" + IBCOMMON + "\\SQLErrorAttachFile.txt");
                    new SQLWrapperdll.SQLDetails().Restoredatabase(sqlRestoreLogin.Server, sqlRestoreLogin.UserName, sqlRestoreLogin.Password, database, folder, dataFolder, logFolder, name, elsewhere);
                    bool restored = !File.Exists(errorFile);
                    restoredAll &= restored;
                    objUtil.Write_Trace("SQL restore of " + dump.sDMPName + " as " + name + (restored ? " done" : " failed"));
                    SendSQLRestoreProgress(user, profile, dump.sDMPName, restored ? "100%" : "Failed");
                }
            }
            catch (Exception ex)
            {
                restoredAll = false;
                objUtil.Write_Trace("Error in AdvMonitor.RestoreSQLDumps " + listFile + ": " + ex.Message);
            }
            IDComponent.TCPIP.Instance.SendMessage(new IDComponent.TCP.AdvanceBackupResponse(IDComponent.TCP.AdvanceCommands.ProductKeyValidation, restoredAll, null) { ProfileName = profile });
        }

        /// <summary>The folder a data or log file is restored to: the one chosen, else the dump's own file's folder.</summary>
        private static string SQLRestoreFolder(string chosen, string dumpFile)
        {
            string file = Util.FixPath(dumpFile ?? string.Empty);
            if (string.IsNullOrEmpty(chosen) || Util.FixPath(chosen) == file)
                return Path.GetDirectoryName(file) ?? string.Empty;
            return Util.FixPath(chosen).TrimEnd('\\', '/');
        }

        private void SendSQLRestoreProgress(string user, string profile, string dump, string status)
        {
            IDComponent.TCPIP.Instance.SendMessage(new IDComponent.TCP.ProgressResponse(string.Empty, IDComponent.TCP.ProgressType.PrecopySQL + "::mDmpName=" + dump + "|sStatus=" + status, IDComponent.TCP.OpType.RestoreBrivedor, user, string.Empty) { ProfileName = profile });
        }
    }
}
