using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;

namespace IDComponent.AdvanceBackup.SQL
{
    /// <summary>
    /// A SQL Server instance as the service reads it: GetDatabaseFromDLL lists its databases into
    /// the output file (one "name|size in KB" a line, as the SQL screen shows it) or writes the failure into the error file;
    /// GetDatabaseList reads the output file back.
    /// </summary>
    public class SQLInstance
    {
        public string ServerName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string TraceFile { get; set; }
        public string ErrorLog { get; set; }
        public string OutputLog { get; set; }
        public string Error { get; set; }
        public string AppPath { get; set; }

        /// <summary>The service's app data folder.</summary>
        public string LocalAppPath
        {
            get { return Utility.Util.GetAppDataPath().TrimEnd('\\', '/'); }
        }

        private string PathOf(string sFile)
        {
            return Utility.Util.FixPath((AppPath ?? string.Empty) + sFile);
        }

        public void GetDatabaseFromDLL()
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder { DataSource = ServerName, ConnectTimeout = 15 };
            if (string.IsNullOrEmpty(Username))
                csb.IntegratedSecurity = true;
            else
            {
                csb.UserID = Username;
                csb.Password = Password;
            }
            try
            {
                List<string> lines = new List<string>();
                using (SqlConnection con = new SqlConnection(csb.ConnectionString))
                using (SqlCommand cmd = new SqlCommand("SELECT d.name, SUM(CAST(f.size AS BIGINT)) * 8192 FROM sys.databases d JOIN sys.master_files f ON f.database_id = d.database_id GROUP BY d.name", con))
                {
                    con.Open();
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            lines.Add(r.GetString(0) + "|" + Convert.ToInt64(r.GetValue(1)) / 1024);
                }
                File.WriteAllLines(PathOf(OutputLog), lines);
            }
            catch (Exception ex)
            {
                File.WriteAllText(PathOf(ErrorLog), ex.Message);
            }
        }

        public List<DatabaseDetail> GetDatabaseList()
        {
            string sFile = PathOf(OutputLog);
            if (!File.Exists(sFile))
                return new List<DatabaseDetail>();
            return File.ReadAllLines(sFile).Where(l => l.Contains("|")).Select(l => new DatabaseDetail { Name = l.Substring(0, l.LastIndexOf('|')), Size = l.Substring(l.LastIndexOf('|') + 1) }).ToList();
        }
    }
}
