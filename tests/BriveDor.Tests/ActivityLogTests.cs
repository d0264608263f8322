extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IDComponent;
using IDComponent.Utility;
using Xunit;
using ActivityLogViewModel = app::BriveDor.ViewModels.ActivityLog.ActivityLogViewModel;
using AppExecuteThread = app::Client.ClientEVSOperations.ExecuteThread;
using AppGlobalOperation = app::Client.Utility.GlobalOperation;

namespace BriveDor.Tests
{
    /// <summary>
    /// The activity log tab's rows: backups of the built app (ExecuteThread) run by the service's job
    /// runner, whose logs the app writes when the result comes in.
    /// </summary>
    public class ActivityLogTests : EngineAccountTests
    {
        public ActivityLogTests() : base("log")
        {
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            AIBackupJobTests.App.GetType("BriveDor.ViewModels.Utility.CurrentUserData").GetProperty("Username").SetValue(null, user);
        }

        public override void Dispose()
        {
            TCPIP.Instance.ApplicationCommandProcessor = null;
            base.Dispose();
        }

        /// <summary>The set file DefaultBackupSet.txt, naming notes.txt, in a fresh root; the service's own job runner takes the jobs.</summary>
        private string DefaultSet()
        {
            var runner = new BrimeRel.ApplicationCommandRunner(util.APPDATA_PATH, AppDomain.CurrentDomain.BaseDirectory);
            TCPIP.Instance.ApplicationCommandProcessor = runner.Run;
            Directory.CreateDirectory(root);
            string file = Path.Combine(root, "notes.txt");
            File.WriteAllText(file, "first");
            string setFile = Path.Combine(root, "DefaultBackupSet.txt");
            File.WriteAllLines(setFile, new[] { file });
            return setFile;
        }

        /// <summary>Backs up each set as the backup screen does (the same output file for each), then reads the log until it lists the runs; executed: whether each job ran.</summary>
        private ActivityLogViewModel BackUp(out bool[] executed, params string[] setFiles)
        {
            executed = setFiles.Select(set =>
            {
                var op = new AppGlobalOperation { OpType = "Backup", OpName = "backup", sUsername = user, sPassword = "secret", sBkpsetFile = set, sOutputLog = "OutputFile_Backup.txt" };
                return Task.Run(() => new AppExecuteThread().ThreadInterfaceAsync(op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail())).Result.isExecuted;
            }).ToArray();
            var log = new ActivityLogViewModel();
            for (int i = 0; i < 200 && log.Logs.Count(r => r.FilePath != null) < setFiles.Length; i++, Thread.Sleep(50))
                log.Reload();
            return log;
        }

        [Fact]
        public void TwoBackupsAreListedAsTwoRuns()
        {
            string setFile = DefaultSet();
            var log = BackUp(out bool[] executed, setFile, setFile);
            Assert.All(executed, Assert.True);
            Assert.Equal(2, log.Logs.Count);
            Assert.All(log.Logs, r => { Assert.Equal("backup", r.Operation); Assert.Equal("DefaultBackupSet", r.BackupSetName); Assert.Equal("Success", r.Status); Assert.Equal(1, r.Files); });
            log.OpenLast();
            Assert.Contains("notes.txt", log.LogText);
        }

        [Fact]
        public void BackupOfOnlyAMissingFileIsListedAsFailedWithItsOwnLog()
        {
            string setFile = DefaultSet();
            string missingSet = Path.Combine(root, "MissingSet.txt");
            File.WriteAllLines(missingSet, new[] { Path.Combine(root, "gone.txt") });

            var log = BackUp(out _, setFile, missingSet);
            log.SelectedLog = log.Logs.Single(r => r.BackupSetName == "MissingSet");
            Assert.Equal("Failure", log.SelectedLog.Status);
            Assert.Equal(0, log.SelectedLog.Files);
            Assert.Contains("No items to back up", log.LogText);
            Assert.DoesNotContain("notes.txt", log.LogText);
        }
    }
}
