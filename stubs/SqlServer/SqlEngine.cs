// Stands in for SQL Server's engine: the databases of a data folder and the statements the
// project sends, recognised by their shape. The folder holds logins.txt (user=password lines),
// catalog.txt ("database|name|recovery model|state|data file|log file" lines, file paths absolute
// or relative to the folder, and the backup history as "backup|name|D, I or L|finish date" lines)
// and the databases' files. A backup file is the stand-in's own format: a header, then the files' bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerHost
{
    public class SqlEngine
    {
        private const string V = @"(@\w+|N?'(?:[^']|'')*'|\[(?:[^\]]|\]\])+\]|""(?:[^""]|"""")+""|\w+)";
        private const string Magic = "SQL Server stand-in backup 1";
        private readonly string folder;
        private readonly object sync = new object();

        private class Db
        {
            public string Name, Recovery, State, Data, Log;
        }

        private List<Db> dbs;
        private List<string[]> history;

        public SqlEngine(string dataFolder)
        {
            folder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(folder);
        }

        public bool CheckLogin(string user, string password)
        {
            string file = Path.Combine(folder, "logins.txt");
            // Passwords sit in plain user=password lines and must match exactly, whereas SQL
            // Server checks its own logins, which it keeps hashed.
            return File.Exists(file) && File.ReadAllLines(file).Contains(user + "=" + password);
        }

        private void Load()
        {
            string file = Path.Combine(folder, "catalog.txt");
            string[][] lines = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('|')).ToArray() : new string[0][];
            dbs = lines.Where(l => l[0] == "database" && l.Length == 6).Select(l => new Db { Name = l[1], Recovery = l[2].ToUpperInvariant(), State = l[3].ToUpperInvariant(), Data = l[4], Log = l[5] }).ToList();
            history = lines.Where(l => l[0] == "backup" && l.Length == 4).ToList();
        }

        private void Save()
        {
            File.WriteAllLines(Path.Combine(folder, "catalog.txt"), dbs.Select(d => string.Join("|", "database", d.Name, d.Recovery, d.State, d.Data, d.Log))
                .Concat(history.Select(h => string.Join("|", h))));
        }

        private string FullPath(string path)
        {
            return Path.Combine(folder, path);
        }

        private long Pages(string path)
        {
            FileInfo f = new FileInfo(FullPath(path));
            return f.Exists ? (f.Length + 8191) / 8192 : 0;
        }

        private Db Open(string name)
        {
            Db db = dbs.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (db == null)
                throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            return db;
        }

        private DateTime? Last(string name, string type)
        {
            return history.Where(h => h[1].Equals(name, StringComparison.OrdinalIgnoreCase) && h[2] == type)
                .Select(h => (DateTime?)DateTime.Parse(h[3], CultureInfo.InvariantCulture)).Max();
        }

        /// <summary>A value: a parameter, a quoted string or a (bracketed) name.</summary>
        private static string Value(string token, Dictionary<string, object> args)
        {
            object v;
            if (token.StartsWith("@"))
            {
                if (!args.TryGetValue(token, out v))
                    throw new SqlError(137, "Must declare the scalar variable \"" + token + "\".");
                token = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
                return token.StartsWith("[") && token.EndsWith("]") ? token.Substring(1, token.Length - 2).Replace("]]", "]") : token;
            }
            if (token.StartsWith("N'") || token.StartsWith("n'"))
                token = token.Substring(1);
            if (token.StartsWith("'"))
                return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (token.StartsWith("["))
                return token.Substring(1, token.Length - 2).Replace("]]", "]");
            return token.StartsWith("\"") ? token.Substring(1, token.Length - 2).Replace("\"\"", "\"") : token;
        }

        public List<Table> Execute(string sql, Dictionary<string, object> args)
        {
            string s = Regex.Replace(sql, @"\s+", " ").Trim().TrimEnd(';').Trim();
            Match m;
            lock (sync)
            {
                Load();
                // Statements are matched whole against a few fixed shapes after whitespace is
                // collapsed. Anything else, even a valid variant of one of them, falls through to
                // error 102, where SQL Server would run it.
                if (Regex.IsMatch(s, @"^select d\.name ?, ?sum\(cast\(f\.size as bigint\)\) ?\* ?8192 from sys\.databases d (inner )?join sys\.master_files f on f\.database_id ?= ?d\.database_id group by d\.name$", RegexOptions.IgnoreCase))
                {
                    Table t = new Table("SB", "name", "");
                    t.Rows.AddRange(dbs.Select(d => new object[] { d.Name, (Pages(d.Data) + Pages(d.Log)) * 8192 }));
                    return new List<Table> { t };
                }
                if ((m = Regex.Match(s, @"^select name ?, ?recovery_model_desc ?, ?state_desc ?, ?d as '([^']*)' ?, ?i as '([^']*)' ?, ?l as '([^']*)' from \( ?select .* from (master\.)?sys\.databases db left outer join msdb\.dbo\.backupset a on a\.database_name ?= ?db\.name ?\) as \w+ pivot ?\( ?max\(backup_finish_date\) for type in ?\( ?d ?, ?i ?, ?l ?\) ?\) as \w+$", RegexOptions.IgnoreCase)).Success)
                {
                    Table t = new Table("SSSTTT", "name", "recovery_model_desc", "state_desc", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
                    t.Rows.AddRange(dbs.Select(d => new object[] { d.Name, d.Recovery, d.State, Last(d.Name, "D"), Last(d.Name, "I"), Last(d.Name, "L") }));
                    return new List<Table> { t };
                }
                if ((m = Regex.Match(s, "^use " + V + " exec(ute)? sp_spaceused$", RegexOptions.IgnoreCase)).Success)
                {
                    Db db = Open(Value(m.Groups[1].Value, args));
                    long data = Pages(db.Data) * 8, log = Pages(db.Log) * 8;
                    Table size = new Table("SSS", "database_name", "database_size", "unallocated space");
                    // Unallocated space, index size and unused are fixed at zero and reserved
                    // equals data, unlike sp_spaceused, which reports the actual allocation.
                    size.Rows.Add(new object[] { db.Name, ((data + log) / 1024.0).ToString("0.00", CultureInfo.InvariantCulture) + " MB", "0.00 MB" });
                    Table used = new Table("SSSS", "reserved", "data", "index_size", "unused");
                    used.Rows.Add(new object[] { data + " KB", data + " KB", "0 KB", "0 KB" });
                    return new List<Table> { size, used };
                }
                // WITH DIFFERENTIAL is the only option recognised; a backup with any other option,
                // such as INIT or COMPRESSION, gets error 102.
                if ((m = Regex.Match(s, "^backup (database|log) " + V + " to disk ?= ?" + V + "( with differential)?$", RegexOptions.IgnoreCase)).Success)
                {
                    Backup(Value(m.Groups[2].Value, args), Value(m.Groups[3].Value, args), m.Groups[1].Value.ToLowerInvariant() == "log" ? 2 : m.Groups[4].Success ? 5 : 1);
                    return new List<Table>();
                }
                if ((m = Regex.Match(s, "^restore (filelistonly|headeronly) from disk ?= ?" + V + "$", RegexOptions.IgnoreCase)).Success)
                    return new List<Table> { ReadBackup(Value(m.Groups[2].Value, args), m.Groups[1].Value.ToLowerInvariant() == "headeronly", null) };
                if ((m = Regex.Match(s, "^restore database " + V + " with recovery$", RegexOptions.IgnoreCase)).Success)
                {
                    // a database left restoring (NORECOVERY) comes online
                    Db db = dbs.FirstOrDefault(d => d.Name.Equals(Value(m.Groups[1].Value, args), StringComparison.OrdinalIgnoreCase));
                    if (db == null)
                        throw new SqlError(911, "Database '" + Value(m.Groups[1].Value, args) + "' does not exist. Make sure that the name is entered correctly.");
                    db.State = "ONLINE";
                    Save();
                    return new List<Table>();
                }
                if ((m = Regex.Match(s, "^restore (?:database|log) " + V + " from disk ?= ?" + V + "(?: with (.+))?$", RegexOptions.IgnoreCase)).Success)
                {
                    Restore(Value(m.Groups[1].Value, args), Value(m.Groups[2].Value, args), m.Groups[3].Value, args);
                    return new List<Table>();
                }
            }
            throw new SqlError(102, "The SQL Server stand-in does not answer this statement: " + (s.Length > 80 ? s.Substring(0, 80) + "..." : s));
        }

        private void Backup(string name, string file, int type)
        {
            Db db = Open(name);
            DateTime finish = DateTime.Now;
            try
            {
                // File.Create overwrites an existing file, where SQL Server by default appends a
                // new backup set. Every backup type copies the whole data and log files, and a log
                // backup is taken whatever the recovery model, though SQL Server refuses one under
                // SIMPLE.
                using (BinaryWriter w = new BinaryWriter(File.Create(file)))
                {
                    w.Write(Magic);
                    w.Write(db.Name);
                    w.Write(type);
                    w.Write(finish.ToBinary());
                    w.Write(db.Recovery);
                    foreach (string[] f in new[] { new[] { "D", db.Name, db.Data }, new[] { "L", db.Name + "_log", db.Log } })
                    {
                        byte[] bytes = File.Exists(FullPath(f[2])) ? File.ReadAllBytes(FullPath(f[2])) : new byte[0];
                        w.Write(f[0]);
                        w.Write(f[1]);
                        w.Write(FullPath(f[2]));
                        w.Write(bytes.Length);
                        w.Write(bytes);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new SqlError(3201, "Cannot open backup device '" + file + "'. " + e.Message);
            }
            history.Add(new[] { "backup", db.Name, type == 1 ? "D" : type == 5 ? "I" : "L", finish.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) });
            Save();
        }

        /// <summary>
        /// Reads a backup file: HEADERONLY's row or FILELISTONLY's rows; with files given, each file's
        /// bytes (by logical name) go into it as well.
        /// </summary>
        private Table ReadBackup(string file, bool header, Dictionary<string, byte[]> files)
        {
            try
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
                {
                    if (r.ReadString() != Magic)
                        throw new SqlError(3241, "The media family on device '" + file + "' is incorrectly formed. SQL Server cannot process this media family.");
                    string name = r.ReadString();
                    int type = r.ReadInt32();
                    DateTime finish = DateTime.FromBinary(r.ReadInt64());
                    string recovery = r.ReadString();
                    Table t = header ? new Table("SHTS", "DatabaseName", "BackupType", "BackupFinishDate", "RecoveryModel") : new Table("SSS", "LogicalName", "PhysicalName", "Type");
                    if (header)
                        t.Rows.Add(new object[] { name, type, finish, recovery });
                    for (int i = 0; i < 2 && !header; i++)
                    {
                        string kind = r.ReadString(), logical = r.ReadString(), physical = r.ReadString();
                        byte[] bytes = r.ReadBytes(r.ReadInt32());
                        if (files != null)
                            files[logical] = bytes;
                        t.Rows.Add(new object[] { logical, physical, kind });
                    }
                    return t;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new SqlError(3201, "Cannot open backup device '" + file + "'. " + e.Message);
            }
        }

        /// <summary>Options: REPLACE, RECOVERY or NORECOVERY, MOVE logical name TO path.</summary>
        private void Restore(string name, string file, string options, Dictionary<string, object> args)
        {
            Dictionary<string, string> move = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool recovery = true;
            // REPLACE and any other option not matched here are ignored, so a restore overwrites
            // an existing database without the checks SQL Server makes before replacing one.
            foreach (string o in options.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim()))
            {
                Match m = Regex.Match(o, "^move " + V + " to " + V + "$", RegexOptions.IgnoreCase);
                if (m.Success)
                    move[Value(m.Groups[1].Value, args)] = Value(m.Groups[2].Value, args);
                else if (Regex.IsMatch(o, "^(no)?recovery$", RegexOptions.IgnoreCase))
                    recovery = o.Length == 8;
            }
            Table head = ReadBackup(file, true, null);
            Dictionary<string, byte[]> bytes = new Dictionary<string, byte[]>();
            Table list = ReadBackup(file, false, bytes);
            Db db = dbs.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            // Beyond the database being in RESTORING state, no backup chain is checked, so a
            // differential or log backup of any database, taken at any point, is applied.
            if (Convert.ToInt32(head.Rows[0][1]) != 1 && (db == null || db.State != "RESTORING"))
                throw new SqlError(3117, "The log or differential backup cannot be restored because no files are ready to rollforward.");
            // a differential or log backup goes onto the restoring database's own files unless moved
            bool onto = Convert.ToInt32(head.Rows[0][1]) != 1;
            string[] paths = list.Rows.Select((r, i) => move.ContainsKey((string)r[0]) ? Path.GetFullPath(move[(string)r[0]]) : onto ? FullPath(i == 0 ? db.Data : db.Log) : (string)r[1]).ToArray();
            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    File.WriteAllBytes(paths[i], bytes[(string)list.Rows[i][0]]);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new SqlError(3156, "File '" + list.Rows[i][0] + "' cannot be restored to '" + paths[i] + "'. Use WITH MOVE to identify a valid location for the file. " + e.Message);
                }
            }
            dbs.Remove(db);
            dbs.Add(new Db { Name = name, Recovery = (string)head.Rows[0][3], State = recovery ? "ONLINE" : "RESTORING", Data = paths[0], Log = paths[1] });
            Save();
        }
    }
}
