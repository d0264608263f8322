// Stand-in for the sync engine "valvotro.exe" (native code, kept out of the build: vc), which
// the tray (LorsaRel's SyncTrayHelper) starts from the "Sync" folder beside it with the user name.
// It finds the user's sync configuration as the engine does (Sync.PathEngine: IBLocalAppPath.txt of
// the parent folder) and, every two seconds while not paused, mirrors the sync folder (SYNCROOT)
// into the cloud account of the backup engine stand-in: <IDEVSUTIL_ACCOUNT_ROOT, by default
// <ApplicationData>/idevsutil-account>/<user>/sync. After a pass it tells the tray "1014" (files
// up to date) on the tray's pipe SyncReceiver<profile>; on SyncReceiver<profile>2 it hears the
// tray: TBIPC101 pause, TBIPC102 resume, TBIPC104 exit, TBIPC105 (tray started) report again.
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using IDComponent.NamedPipes;
using IDComponent.Utility;
using Sync;

namespace SyncEngineStub
{
    internal static class Program
    {
        private static volatile bool paused, report = true;
        private static readonly ManualResetEvent exit = new ManualResetEvent(false);

        private static int Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += FromParentFolder;
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: valvotro.exe <user>");
                return 1;
            }
            return Run(args[0]);
        }

        /// <summary>The libraries are those of the program in the parent folder.</summary>
        private static Assembly FromParentFolder(object sender, ResolveEventArgs e)
        {
            string file = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')), new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        private static int Run(string user)
        {
            string config = PathEngine.GetSyncConfigFullFilePath(user);
            string source = UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.SYNCROOT);
            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
            {
                Console.Error.WriteLine("valvotro: no sync folder for " + user);
                return 2;
            }
            string root = Environment.GetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "idevsutil-account");
            string target = Path.Combine(root, user, "sync");

            string profile = Util.CurrentUser(Util.GetLocalPath());
            NamedPipe listener = new NamedPipe { PipeName = @"\\.\pipe\SyncReceiver" + profile + "2" };
            listener.DataReceived += message =>
            {
                switch (message.Trim())
                {
                    case "TBIPC101": paused = true; break;
                    case "TBIPC102": paused = false; report = true; break;
                    case "TBIPC104": exit.Set(); break;
                    case "TBIPC105": report = true; break;
                }
            };
            listener.Start();

            do
            {
                if (paused)
                    continue;
                if (Mirror(source, target) || report)
                    report = !Tell("SyncReceiver" + profile, "1014");
            }
            while (!exit.WaitOne(2000));
            return 0;
        }

        /// <summary>One line to the tray's pipe; false when the tray does not listen.</summary>
        private static bool Tell(string pipeName, string message)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    using (StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)))
                        writer.WriteLine(message);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Copies new and changed files of the sync folder to the account; true when something was copied.</summary>
        private static bool Mirror(string source, string target)
        {
            bool copied = false;
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                if (File.Exists(to) && File.GetLastWriteTimeUtc(to) >= File.GetLastWriteTimeUtc(file))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
                copied = true;
            }
            return copied;
        }
    }
}
