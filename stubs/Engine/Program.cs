// Stand-in for the backup engine "idevsutil", a separate program outside this product that
// the client runs as a process (Sync EVSAPI/FolderListExplorer, BackupTray EVSGetTrayQuota, and
// IDComponent.BackupRestore.EVSOperations for BriveDor ExecuteThread and the service).
// The cloud account is a local folder: IDEVSUTIL_ACCOUNT_ROOT, or by default
// <ApplicationData>/idevsutil-account; each user has <root>/<user>/data (current files) and
// <root>/<user>/versions/<path>/<n> (older versions). IDEVSUTIL_TOTAL_QUOTA sets the quota.
// Reads the arguments its callers build (also through --utf8-cmd=<file>) and writes plain
// text or, with --xml-output, one XML record a line. The device list (--list-device) is the
// account's buckets as the web service stand-in keeps them (its data file: IDEVSUTIL_DEVICES).
// A transfer given --pause-file=<file> holds before each file while that file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace EngineStub
{
    internal static class Program
    {
        private static bool xml;
        private static string accountRoot;
        private static string pauseFile;

        private static int Main(string[] argv)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            try
            {
                List<string> args = new List<string>(argv);
                string cmdFile = Option(args, "--utf8-cmd");
                if (cmdFile != null)
                    args = SplitCommandLine(File.ReadAllText(cmdFile, Encoding.UTF8));
                return Run(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("idevsutil: " + ex.Message);
                return 1;
            }
        }

        private static int Run(List<string> args)
        {
            string encode = Option(args, "--string-encode");
            if (encode != null)
            {
                Console.WriteLine("Encoded string=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(encode)));
                return 0;
            }
            xml = args.Contains("--xml-output");
            accountRoot = Environment.GetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT");
            if (string.IsNullOrEmpty(accountRoot))
                accountRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "idevsutil-account");

            List<string> positional = args.Where(a => !a.StartsWith("--")).ToList();
            int remoteIndex = positional.FindIndex(a => a.Contains("::"));
            if (remoteIndex < 0)
                return Fail(1, "syntax error: no account path given (user@server::path)");
            string remote = positional[remoteIndex];
            string user = remote.Substring(0, remote.IndexOf('@') < 0 ? remote.IndexOf("::") : remote.IndexOf('@'));
            string remotePath = Normalize(remote.Substring(remote.IndexOf("::") + 2));
            if (string.IsNullOrEmpty(user))
                return Fail(1, "syntax error: no user name given");
            string password = Option(args, "--password-file");
            if (string.IsNullOrEmpty(password))
                return Fail(2, "login failed: password is required");
            if (remotePath.StartsWith("/elmera", StringComparison.OrdinalIgnoreCase))
                remotePath = Normalize(remotePath.Substring("/elmera".Length));
            if (args.Contains("--trash"))
                remotePath = Normalize("/.trash" + remotePath);

            Account account = new Account(Path.Combine(accountRoot, user));
            string filesFrom = Option(args, "--files-from");
            pauseFile = Option(args, "--pause-file");

            if (args.Contains("--dbtype"))
            {
                // The account keeps one index of current files and versions, uncompressed.
                Record("db type: new db, compression: off", "op", "dbtype", "db", "new db", "n_acc", "0");
                return 0;
            }
            if (args.Contains("--get-quota"))
                return account.Quota(false);
            if (args.Contains("--quota-fromfile"))
                return account.Quota(true);
            if (args.Contains("--get-size"))
                return account.FolderSize(remotePath);
            if (args.Contains("--version-info"))
                return account.Versions(remotePath);
            if (args.Contains("--search"))
                return account.Search(remotePath, Option(args, "--search-key") ?? "*", Int(Option(args, "--start")), Int(Option(args, "--limit")));
            if (args.Contains("--delete-items"))
                return account.Delete(remotePath, ReadList(filesFrom));
            if (args.Contains("--empty-trash"))
                return account.EmptyTrash();
            if (args.Contains("--list-device"))
                return Devices(user);
            if (args.Contains("--auth-list"))
                return account.List(remotePath);
            if (filesFrom == null)
                return Fail(1, "syntax error: --files-from is required for a transfer");
            if (remoteIndex == positional.Count - 1 && remoteIndex > 0)
                return account.Upload(positional[remoteIndex - 1], remotePath, ReadList(filesFrom));
            if (remoteIndex < positional.Count - 1)
                return account.Download(remotePath, positional[remoteIndex + 1], ReadList(filesFrom), Option(args, "--version"));
            return Fail(1, "syntax error: no local path given");
        }

        /// <summary>
        /// The account's computers: the buckets that the web service stand-in keeps for the user
        /// in its data file (named by IDEVSUTIL_DEVICES), one record each; none without the file.
        /// </summary>
        private static int Devices(string user)
        {
            string file = Environment.GetEnvironmentVariable("IDEVSUTIL_DEVICES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return 0;
            Dictionary<string, object> data = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(file));
            object buckets;
            if (!data.TryGetValue("buckets", out buckets))
                return 0;
            foreach (Dictionary<string, object> b in ((object[])buckets).Cast<Dictionary<string, object>>())
            {
                Func<string, string> value = key => b.ContainsKey(key) ? Convert.ToString(b[key]) : string.Empty;
                if (!string.Equals(value("owner"), user, StringComparison.OrdinalIgnoreCase))
                    continue;
                Record(value("nick_name") + " " + value("server_root"), "device_id", value("device_id"), "nick_name", value("nick_name"), "server_root", value("server_root"),
                    "os", value("os"), "bucket_ctime", value("bucket_ctime"), "ip", value("ip"), "loc", value("location"), "uid", value("uid"), "bucket_type", value("bucket_type"));
            }
            return 0;
        }

        /// <summary>Holds a transfer while its pause file exists.</summary>
        internal static void HoldWhilePaused()
        {
            while (!string.IsNullOrEmpty(pauseFile) && File.Exists(pauseFile))
                System.Threading.Thread.Sleep(100);
        }

        internal static int Fail(int code, string message)
        {
            Console.Error.WriteLine(message);
            return code;
        }

        private static int Int(string s)
        {
            return int.TryParse(s, out int n) ? n : 0;
        }

        private static List<string> ReadList(string file)
        {
            if (string.IsNullOrEmpty(file))
                return new List<string>();
            return File.ReadAllLines(file, Encoding.UTF8).Select(l => l.Trim()).Where(l => l != string.Empty).ToList();
        }

        /// <summary>Account path form: '/' separators, leading '/', no drive colon.</summary>
        internal static string Normalize(string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/');
            path = Regex.Replace(path, "^/?([A-Za-z]):", "/$1");
            path = Regex.Replace(path, "/+", "/");
            if (!path.StartsWith("/"))
                path = "/" + path;
            return path;
        }

        private static string Option(List<string> args, string name)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(name + "="));
            return arg?.Substring(name.Length + 1);
        }

        /// <summary>Splits a command line into arguments; quotes group, \" is a quote.</summary>
        internal static List<string> SplitCommandLine(string line)
        {
            List<string> result = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\\' && i + 1 < line.Length && line[i + 1] == '"') { cur.Append('"'); i++; any = true; }
                else if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) result.Add(cur.ToString());
                    cur.Clear();
                    any = false;
                }
                else { cur.Append(c); any = true; }
            }
            if (any) result.Add(cur.ToString());
            return result;
        }

        internal static void Record(string plain, params string[] attributes)
        {
            Write("<item", plain, attributes);
        }

        internal static void Tree(string plain, params string[] attributes)
        {
            Write("<tree message=\"SUCCESS\"", plain, attributes);
        }

        /// <summary>The plain line, or with --xml-output one element: head, then the name/value pairs as attributes.</summary>
        private static void Write(string head, string plain, string[] attributes)
        {
            if (!xml)
            {
                Console.WriteLine(plain);
                return;
            }
            StringBuilder sb = new StringBuilder(head);
            for (int i = 0; i + 1 < attributes.Length; i += 2)
                sb.Append(" " + attributes[i] + "=\"" + SecurityElement.Escape(attributes[i + 1]) + "\"");
            Console.WriteLine(sb.Append("/>").ToString());
        }
    }
}
