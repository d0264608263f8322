// Stands in for the SQL Server backup/restore helper program id_sqlbackup.exe that SQLWrapperdll.SQLDetails
// starts with the path of its job file IBCOMMON\SQLcmd.txt, one value a line: option, server, [database], user,
// password, folder of the dumps, folder of the result files, output, error, status and trace file names, new
// database name, data folder, log folder, dump number, "Recovery"/"No Recovery", "Debug"/"No Debug".
// It runs the job on that server through SqlClient (SQL sign-in when a user is given):
//   1 full backup to <folder>[db].dmp, 6 differential to <folder>[db]_<n>.dmp, 7 log to <folder>[db]_<n>.log;
//   2 restore <folder>[db].dmp as itself, 5 as the new database with its files moved to the data/log folders;
//   9 restore the full (no number) or differential dump as itself or the new name, 12 the same moved;
//   15 and 16 restore the log dump <n> onto the database or the new one; 18 bring the database back online (recovery).
// Any failure appends its message to the error file, which SQLDetails reads as the job's failure.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using IDComponent.Utility;

namespace SqlTools
{
    public static class Program
    {
        private static string[] job;

        private static string Line(int i) { return i < job.Length ? job[i].Trim() : string.Empty; }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(Util.FixPath(args[0].Trim('"'))))
            {
                Console.Error.WriteLine("usage: id_sqlbackup <SQLcmd.txt>");
                return 2;
            }
            job = File.ReadAllLines(Util.FixPath(args[0].Trim('"')));
            string option = Line(0), db = Line(2), dest = Line(5), number = Line(14);
            string name = db.Trim('[', ']'), target = Line(11).Length > 0 ? Line(11).Trim('[', ']') : name;
            bool recovery = Line(15) == "Recovery";
            try
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder { DataSource = Line(1), IntegratedSecurity = Line(3).Length == 0 };
                if (!csb.IntegratedSecurity)
                {
                    csb.UserID = Line(3);
                    csb.Password = job.Length > 4 ? job[4] : string.Empty;
                }
                using (SqlConnection sql = new SqlConnection(csb.ConnectionString))
                {
                    sql.InfoMessage += (s, e) => Output(e.Message);
                    sql.Open();
                    switch (option)
                    {
                        case "1": Run(sql, "BACKUP DATABASE @db TO DISK = @file", name, Util.JoinPath(dest, db + ".dmp")); break;
                        case "6": Run(sql, "BACKUP DATABASE @db TO DISK = @file WITH DIFFERENTIAL", name, Util.JoinPath(dest, db + "_" + number + ".dmp")); break;
                        case "7": Run(sql, "BACKUP LOG @db TO DISK = @file", name, Util.JoinPath(dest, db + "_" + number + ".log")); break;
                        case "2": Restore(sql, name, Util.JoinPath(dest, db + ".dmp"), false, true); break;
                        case "5": Restore(sql, target, Util.JoinPath(dest, db + ".dmp"), true, true); break;
                        case "9":
                        case "12": Restore(sql, target, Util.JoinPath(dest, db + (number.Length > 0 ? "_" + number : string.Empty) + ".dmp"), option == "12", recovery); break;
                        case "15":
                        case "16": Run(sql, "RESTORE LOG @db FROM DISK = @file WITH " + (recovery ? "RECOVERY" : "NORECOVERY"), target, Util.JoinPath(dest, db + "_" + number + ".log")); break;
                        case "18": Run(sql, "RESTORE DATABASE @db WITH RECOVERY", name, null); break;
                        default: throw new ArgumentException("Unknown option " + option);
                    }
                }
                Output("Option " + option + " completed for " + db);
                return 0;
            }
            catch (Exception ex)
            {
                File.AppendAllText(Util.JoinPath(Line(6), Line(8)), ex.Message + Environment.NewLine);
                Output("Option " + option + " failed for " + db + ": " + ex.Message);
                return 1;
            }
        }

        private static void Output(string text)
        {
            File.AppendAllText(Util.JoinPath(Line(6), Line(7)), text + Environment.NewLine);
        }

        private static void Run(SqlConnection sql, string text, string database, string file, params SqlParameter[] more)
        {
            using (SqlCommand command = new SqlCommand(text, sql) { CommandTimeout = 0 })
            {
                command.Parameters.AddWithValue("@db", database);
                if (file != null)
                    command.Parameters.AddWithValue("@file", file);
                command.Parameters.AddRange(more);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Restores a dump over the database (REPLACE); moved, its data and log files go to the job's data and log
        /// folders under the database's name; "No Recovery" leaves it restoring for the next dump.
        /// </summary>
        private static void Restore(SqlConnection sql, string database, string file, bool move, bool recovery)
        {
            string text = "RESTORE DATABASE @db FROM DISK = @file WITH REPLACE";
            List<SqlParameter> more = new List<SqlParameter>();
            if (move)
            {
                string dataName = null, dataPath = null, logName = null, logPath = null;
                using (SqlCommand command = new SqlCommand("RESTORE FILELISTONLY FROM DISK = @file", sql))
                {
                    command.Parameters.AddWithValue("@file", file);
                    using (SqlDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            string ext = Path.GetExtension(Util.FixPath(reader["PhysicalName"].ToString()));
                            if (reader["Type"].ToString() == "L")
                            {
                                logName = reader["LogicalName"].ToString();
                                logPath = Util.JoinPath(Line(13), database + "_log" + ext);
                            }
                            else if (dataName == null)
                            {
                                dataName = reader["LogicalName"].ToString();
                                dataPath = Util.JoinPath(Line(12), database + ext);
                            }
                        }
                }
                if (dataName == null || logName == null)
                    throw new InvalidDataException("No data and log file in " + file);
                text += ", MOVE @dataName TO @dataPath, MOVE @logName TO @logPath";
                more.Add(new SqlParameter("@dataName", dataName));
                more.Add(new SqlParameter("@dataPath", dataPath));
                more.Add(new SqlParameter("@logName", logName));
                more.Add(new SqlParameter("@logPath", logPath));
            }
            Run(sql, text + (recovery ? ", RECOVERY" : ", NORECOVERY"), database, file, more.ToArray());
        }
    }
}
