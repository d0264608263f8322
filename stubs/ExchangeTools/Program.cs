// Stands in for the Exchange 2010/2013 helper programs (id_exch2010.exe, id_exch2013.exe) that the
// GUI runs: there is no Exchange server here, so they read the stand-in host folder named by the
// setting EXCHANGE_HOST_DIR (laid out as stubs/ExchangeCom describes):
//   0                             server and databases to ExchTreeInfo.ini (EXCHANGE=0 without a server)
//   4                             server, databases and mailboxes to ExchTreeInfo.ini
//   InitiateBkRs                  checks the server is there (exit code 1 when not)
//   ClusterRestore "mbx" "dest"   copies the mailbox's items to dest\mbx, writing the progress
//                                 to IBCOMMON\ExchBrickRestoreProgress.txt
using System;
using System.IO;
using System.Linq;
using IDComponent.AppResource;
using IDComponent.Utility;

namespace ExchangeTools
{
    public static class Program
    {
        private const string TREEINI = "ExchTreeInfo.ini";

        public static int Main(string[] args)
        {
            string sHost = Environment.GetEnvironmentVariable("EXCHANGE_HOST_DIR");
            if (string.IsNullOrEmpty(sHost))
                sHost = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeHost");
            string sCommand = args.Length > 0 ? args[0].Trim() : string.Empty;
            bool bServer = Directory.Exists(sHost);
            if (sCommand == "0" || sCommand == "4")
                return WriteTree(sHost, bServer, sCommand == "4");
            if (sCommand == "InitiateBkRs")
                return bServer ? 0 : 1;
            if (sCommand == "ClusterRestore" && args.Length >= 3 && bServer)
                return RestoreMailbox(sHost, args[1], args[2]);
            Console.Error.WriteLine("usage: 0 | 4 | InitiateBkRs | ClusterRestore <mailbox> <destination>");
            return 2;
        }

        /// <summary>Mailbox store folders of the host: &lt;host&gt;\&lt;group&gt;\Mailbox\&lt;db&gt;.</summary>
        private static string[] Databases(string sHost)
        {
            return Directory.GetDirectories(sHost).SelectMany(g => Directory.Exists(Path.Combine(g, "Mailbox")) ? Directory.GetDirectories(Path.Combine(g, "Mailbox")) : new string[0]).OrderBy(d => d).ToArray();
        }

        private static int WriteTree(string sHost, bool bServer, bool bMailboxes)
        {
            Util util = new Util();
            string sFolder = Util.GetAppDataPath();
            File.Delete(Path.Combine(sFolder, TREEINI));
            util.WriteUserProfile(sFolder, TREEINI, "IBEXCHINFO", "EXCHANGE", bServer ? "1" : "0");
            if (!bServer)
                return 1;
            string sServer = Environment.MachineName;
            string[] arrDbs = Databases(sHost);
            util.WriteUserProfile(sFolder, TREEINI, "IBEXCHINFO", "EXCHServer", sServer);
            if (!bMailboxes)
            {
                util.WriteUserProfile(sFolder, TREEINI, "IBEXCHINFO", "EXCHDatabaseNames", string.Join("#", arrDbs.Select(Path.GetFileName)));
                return 0;
            }
            util.WriteUserProfile(sFolder, TREEINI, "IBEXCHINFO", sServer, string.Join("\b", arrDbs.Select(Path.GetFileName)));
            foreach (string sDb in arrDbs)
                util.WriteUserProfile(sFolder, TREEINI, sServer, Path.GetFileName(sDb), string.Join("\b", Directory.GetDirectories(sDb).Select(Path.GetFileName).OrderBy(m => m)));
            return 0;
        }

        private static int RestoreMailbox(string sHost, string sMailbox, string sDestination)
        {
            string sSource = Databases(sHost).Select(d => Path.Combine(d, sMailbox)).FirstOrDefault(Directory.Exists);
            if (sSource == null)
            {
                Console.Error.WriteLine("Mailbox not found: " + sMailbox);
                return 1;
            }
            string[] arrItems = Directory.GetFiles(sSource, "*", SearchOption.AllDirectories);
            long nTotal = arrItems.Sum(f => new FileInfo(f).Length), nDone = 0;
            string sProgress = Util.JoinPath(Util.JoinPath(Util.GetAppDataPath(), ResourceDictionary.Resources.GetResource("IBCOMMON")), "ExchBrickRestoreProgress.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(sProgress));
            string sTarget = Path.Combine(Util.FixPath(sDestination), sMailbox);
            for (int i = 0; i < arrItems.Length; i++)
            {
                string sItem = Path.Combine(sTarget, arrItems[i].Substring(sSource.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(sItem));
                File.Copy(arrItems[i], sItem, true);
                nDone += new FileInfo(arrItems[i]).Length;
                File.WriteAllText(sProgress, string.Join("|", "Restore", nTotal == 0 ? 100 : nDone * 100 / nTotal, nTotal, nDone, i + 1, arrItems.Length - i - 1));
            }
            return 0;
        }
    }
}
