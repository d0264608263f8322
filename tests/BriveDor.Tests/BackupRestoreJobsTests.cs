using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using IDComponent;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriveDor.Tests
{
    /// <summary>
    /// Backup now, pause, stop and restore as the main application sends them (ExecuteThread.BackupThread,
    /// BackupGridViewModel, RestoreGridViewModel.RestoreNow): the service side here runs the job through
    /// the engine stand-in and reports progress the way AdvMonitor does; the application parses it with
    /// ProgressParser.
    /// </summary>
    public class BackupRestoreJobsTests : IDisposable
    {
        private const string User = "dave";
        private readonly string root = Path.Combine(Path.GetTempPath(), "brivedor-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string appPath;
        private readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;

        public BackupRestoreJobsTests()
        {
            // The service (TCPIP on a free port) is started once, by the other test class.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(appPath);
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
        }

        public void Dispose()
        {
            TCPIP.Instance.ApplicationCommandProcessor = null;
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        private static T WaitFor<T>(Func<T> poll) where T : class
        {
            for (int i = 0; i < 200 && poll() == null; i++)
                Thread.Sleep(50);
            return poll();
        }

        /// <summary>The service's job runner: backs up the set file's items and sends one progress item per file.</summary>
        private BackupRestoreResult RunBackup(string profile, ApplicationCommand command)
        {
            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            List<string> items = File.ReadAllLines(sp.sBksetFile).ToList();
            long total = items.Where(File.Exists).Sum(f => new FileInfo(f).Length), done = 0;
            EVSOperations ops = new EVSOperations(sp.sAppDataPath, exePath, false);
            ops.AuthListOutputReceived += record =>
            {
                Match m = Regex.Match(record, "op=\"backup\" status=\"transferred\" fname=\"([^\"]*)\" size=\"(\\d+)\"");
                if (!m.Success)
                    return;
                done += long.Parse(m.Groups[2].Value);
                string item = string.Format("<item desc=\"\" fname=\"{0}\" type=\"F\" size=\"{1}\" cumsize=\"{2}\" totrfsize=\"{3}\" trfrate=\"0\" username=\"{4}\" bkpSetName=\"{5}\"/>",
                    m.Groups[1].Value, m.Groups[2].Value, done, total, sp.sUsername, sp.sBksetName);
                TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, (int)ProgressType.Backup + "::" + item, OpType.BkpBriveDor, sp.sUsername, string.Empty));
            };
            EVSAPIParameters p = Params(sp.sOpType, sp, profile, "/", "/", "", "");
            Backup backup = new Backup();
            bool ok = backup.StartBackup(ops, p, items);
            return new BackupRestoreResult(!ok, backup.sErrors, string.Empty, sp.sOpType, false, false, sp.sUsername, false);
        }

        private EVSAPIParameters Params(string opType, GlobalType.StructParams sp, string profile, string source, string dest, string filesFrom, string version)
        {
            GlobalType.OperationTypes op = new GlobalType.OperationTypes();
            new EVSOperations(sp.sAppDataPath, exePath, false).InitializeOpStruct(opType, ref op);
            EVSAPIParameters p = new EVSAPIParameters();
            p.IntialiseEVSAPIParameters(new EVSGlobals(), op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), sp.sUsername, sp.sPassword, "term.txt", filesFrom,
                source, "OutputFile_" + opType + ".txt", "ErrorFile_" + opType + ".txt", "", "Args_" + opType + ".txt", dest, "IDTEMP", "", version, "", 1, false,
                0, true, "", sp.sAppDataPath, opType, false, "443", "", false, "", "", 0, false, profile ?? string.Empty, false, false, false, false, false, "", false, false, false);
            return p;
        }

        /// <summary>
        /// The service's restore runner: the set file lists the items under sSourcePath; they go to
        /// sDestination, or back where they came from when org_loc_restore is set; sRestoreVersion
        /// picks an older version.
        /// </summary>
        private BackupRestoreResult RunRestore(string profile, ApplicationCommand command)
        {
            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            string account = "/" + sp.sSourcePath.Replace('\\', '/').TrimStart('/');
            string dest = sp.org_loc_restore ? sp.sSourcePath : sp.sDestination;
            Directory.CreateDirectory(Path.Combine(sp.sAppDataPath, "IDTEMP"));
            File.Copy(sp.sBksetFile, Path.Combine(sp.sAppDataPath, "IDTEMP", "Restore_list.txt"), true);
            EVSOperations ops = new EVSOperations(sp.sAppDataPath, exePath, false);
            ops.AuthListOutputReceived += record =>
            {
                Match m = Regex.Match(record, "op=\"restore\" status=\"transferred\" fname=\"([^\"]*)\" size=\"(\\d+)\"");
                if (m.Success)
                    TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, (int)ProgressType.Files + "::" + string.Format("<item desc=\"\" fname=\"{0}\" type=\"F\" size=\"{1}\" cumsize=\"{1}\" totrfsize=\"{1}\" trfrate=\"0\"/>", m.Groups[1].Value, m.Groups[2].Value),
                        OpType.RestoreBrivedor, sp.sUsername, string.Empty));
            };
            EVSAPIParameters p = Params("Restore", sp, profile, account, dest, "Restore_list.txt", sp.sRestoreVersion == "0" ? "" : sp.sRestoreVersion);
            bool ok = ops.EVS_API_EXECUTE(p, false);
            return new BackupRestoreResult(!ok, p.sErrors, string.Empty, "Restore", false, false, sp.sUsername, false);
        }

        [Fact]
        public void BackupNowRunsTheSetThroughTheEngineAndItsProgressIsParsed()
        {
            string file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "quarterly numbers");
            string setFile = Path.Combine(root, "DefaultBackupSet.txt");
            File.WriteAllLines(setFile, new[] { file });
            TCPIP.Instance.ApplicationCommandProcessor = RunBackup;

            var parsed = new List<AttributeDetails>();
            BackupRestoreResult completed = null;
            EventHandler<ProgressResponse> onProgress = (s, e) =>
            {
                if (e.UserName == User)
                    lock (parsed) parsed.Add(ProgressParser.GetAttributeDetailsFromXml(e.Contents.Split(new[] { "::" }, StringSplitOptions.None), "backup"));
            };
            EventHandler<BackupRestoreResult> onDone = (s, e) => { if (e.UserName == User) completed = e; };
            TCPClientOperations.Instance.BackupProgressResponseReceived += onProgress;
            TCPClientOperations.Instance.BackupCompletedMessageReceived += onDone;
            try
            {
                // As ExecuteThread.BackupThread sends a backup to the service.
                var sp = new GlobalType.StructParams { sUsername = User, sPassword = "secret", sOpType = "Backup", sBksetName = "DefaultBackupSet", sBksetFile = setFile, sAppDataPath = appPath };
                TCPClientOperations.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_BACKUP, new CommandBuilder(sp).ToString(),
                    System.Diagnostics.Process.GetCurrentProcess().Id, User, sp.sBksetName));

                Assert.NotNull(WaitFor(() => completed));
                Assert.False(completed.Result, completed.Errors);
                Assert.Equal("DefaultBackupSet", completed.BackupSetName);
                AttributeDetails progress;
                lock (parsed) progress = parsed.Single();
                Assert.NotNull(progress);
                Assert.Equal(17, progress.FileTotalTransferRate);
                Assert.Equal("DefaultBackupSet", progress.fBackUpsetName);
                Assert.EndsWith("report.txt", progress.FileName);
            }
            finally
            {
                TCPClientOperations.Instance.BackupProgressResponseReceived -= onProgress;
                TCPClientOperations.Instance.BackupCompletedMessageReceived -= onDone;
            }
        }

        [Fact]
        public void PauseAndStopReachTheServiceAndThePauseComesBack()
        {
            PauseCommand pause = null;
            BkpRestStopCommand stop = null;
            object paused = null;
            MessageReceivedEventHandler atService = (s, m) =>
            {
                if (m is PauseCommand p && p.UserName == User) { pause = p; TCPIP.Instance.SendMessage(new PauseCommand(p.Pausetype, p.UserName, p.Contents)); }
                if (m is BkpRestStopCommand c && c.UserName == User) stop = c;
            };
            EventHandler<bool> onPause = (s, e) => paused = e;
            TCPIP.Instance.MessageReceived += atService;
            TCPClientOperations.Instance.PauseCommandReceived += onPause;
            try
            {
                // As BackupGridViewModel pauses a running backup and BackupNow stops the other job.
                TCPClientOperations.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, User, "1"));
                Assert.NotNull(WaitFor(() => pause));
                Assert.Equal(PauseType.PauseBackup, pause.Pausetype);
                Assert.Equal(true, WaitFor(() => paused));

                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(User, true, "0"));
                Assert.NotNull(WaitFor(() => stop));
                Assert.True(stop.IsBackup);
            }
            finally
            {
                TCPIP.Instance.MessageReceived -= atService;
                TCPClientOperations.Instance.PauseCommandReceived -= onPause;
            }
        }

        private void BackedUp(string file)
        {
            var sp = new GlobalType.StructParams { sUsername = User, sPassword = "secret", sAppDataPath = appPath };
            Backup backup = new Backup();
            Assert.True(backup.StartBackup(new EVSOperations(appPath, exePath, false), Params("Backup", sp, "", "/", "/", "", ""), new[] { file }), backup.sErrors);
        }

        /// <summary>Sends a restore as RestoreGridViewModel.RestoreNow/ExecuteThread do and waits for its result; returns the parsed progress.</summary>
        private List<AttributeDetails> Restore(string sourceFolder, string name, string destination, bool original, string version)
        {
            string list = Path.Combine(root, "ListViewRestoreSet.txt");
            File.WriteAllLines(list, new[] { name });
            var sp = new GlobalType.StructParams { sUsername = User, sPassword = "secret", sOpType = "Restore", sSourcePath = sourceFolder, sDestination = destination,
                org_loc_restore = original, sRestoreVersion = version, sBksetFile = list, sAppDataPath = appPath };
            TCPIP.Instance.ApplicationCommandProcessor = RunRestore;
            var parsed = new List<AttributeDetails>();
            BackupRestoreResult completed = null;
            EventHandler<ProgressResponse> onProgress = (s, e) =>
            {
                if (e.UserName == User)
                    lock (parsed) parsed.Add(ProgressParser.GetAttributeDetailsFromXml(e.Contents.Split(new[] { "::" }, StringSplitOptions.None), "restore"));
            };
            EventHandler<BackupRestoreResult> onDone = (s, e) => { if (e.UserName == User) completed = e; };
            TCPClientOperations.Instance.RestoreProgressResponseReceived += onProgress;
            TCPClientOperations.Instance.RestoreCompletedMessageReceived += onDone;
            try
            {
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(User, false, "0"));
                TCPClientOperations.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.START_RESTORE, new CommandBuilder(sp).ToString(),
                    System.Diagnostics.Process.GetCurrentProcess().Id, User, string.Empty));
                Assert.NotNull(WaitFor(() => completed));
                Assert.False(completed.Result, completed.Errors);
                lock (parsed) return parsed.ToList();
            }
            finally
            {
                TCPClientOperations.Instance.RestoreProgressResponseReceived -= onProgress;
                TCPClientOperations.Instance.RestoreCompletedMessageReceived -= onDone;
            }
        }

        [Fact]
        public void RestoreBringsAFileToAnotherFolderAndBackToItsOriginalPlace()
        {
            string folder = Path.Combine(root, "docs");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "letter.txt");
            File.WriteAllText(file, "dear reader");
            BackedUp(file);

            string other = Path.Combine(root, "restored");
            List<AttributeDetails> progress = Restore(folder, "letter.txt", other, false, "0");
            Assert.Equal("dear reader", File.ReadAllText(Path.Combine(other, "letter.txt")));
            Assert.EndsWith("letter.txt", Assert.Single(progress).FileName);

            File.Delete(file);
            Restore(folder, "letter.txt", other, true, "0");
            Assert.Equal("dear reader", File.ReadAllText(file));
        }

        [Fact]
        public void RestoreOfAnOlderVersionGivesThatVersion()
        {
            string folder = Path.Combine(root, "work");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "plan.txt");
            File.WriteAllText(file, "first draft");
            BackedUp(file);
            File.WriteAllText(file, "second draft, longer");
            BackedUp(file);

            string other = Path.Combine(root, "v1");
            Restore(folder, "plan.txt", other, false, "1");
            Assert.Equal("first draft", File.ReadAllText(Path.Combine(other, "plan.txt")));
        }

        [Fact]
        public void ProgressWithoutTransferTotalIsDropped()
        {
            // long.Parse of the missing totrfsize throws, so a per-file message without it yields null.
            Assert.Null(ProgressParser.GetAttributeDetailsFromXml(new[] { "1", "<item desc=\"\" fname=\"a.txt\" size=\"3\" cumsize=\"3\"/>" }, "backup"));
        }
    }
}
