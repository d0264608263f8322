extern alias app;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using app::BriveDor.ViewModels.ServerBackup.BrickExchange;
using app::BriveDor.ViewModels.ServerBackup.ExchangeServer;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The Exchange database restore tab (ExchangeServerRestoreViewModel → MSExchangeServer.ExchangeRestore) on a
    /// backup that the service's Exchange job made: the backup folder's ExchBackupINI.ini lists what can be restored,
    /// and the ticked database goes back over the store of the Exchange host stand-in (EXCHANGE_HOST_DIR).
    /// </summary>
    public class ExchangeRestoreTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "exchrst-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EXCHANGE_HOST_DIR", null);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void DatabaseBackedUpThroughTheServiceIsListedAndTheTickedOneIsRestored()
        {
            string host = Path.Combine(root, "host", "First Storage Group", "Mailbox"), backup = Path.Combine(root, "backup"), appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(host);
            File.WriteAllText(Path.Combine(host, "MailboxDB.edb"), "backed up");
            Environment.SetEnvironmentVariable("EXCHANGE_HOST_DIR", Path.Combine(root, "host"));
            // the database tab's set, as ExchangeServerBackupViewModel.BackupNow saves and sends it, run by the service's job runner
            Util util = new Util(appPath, AppDomain.CurrentDomain.BaseDirectory);
            util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "ExchVersion", "2010");
            util.WriteBackupSetXML(Constants.EXCH_BKPSET, "tester", BackupSetType.Exchange);
            util.WriteBackupSetContent(Constants.EXCH_BKPSET, "tester", new List<string> { "First Storage Group\\MailboxDB" }, 0, false, false);
            BackupRestoreResult result = new BrimeRel.ApplicationCommandRunner(appPath, AppDomain.CurrentDomain.BaseDirectory).Run(string.Empty, new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet,
                new CommandBuilder(new GlobalType.StructParams { sUsername = "tester", sBksetName = Constants.EXCH_BKPSET, sBksetFile = "-", sDestination = backup }).ToString(), 1, "tester", Constants.EXCH_BKPSET));
            Assert.False(result.Result, result.Errors);
            File.WriteAllText(Path.Combine(host, "MailboxDB.edb"), "damaged");

            ExchangeServerRestoreViewModel vm = new ExchangeServerRestoreViewModel();
            vm.RestoreFolder = backup;

            var server = Assert.Single(vm.BackedUpDatabases);
            Assert.Equal(Environment.MachineName, server.Name);
            Assert.Equal(new[] { "MailboxDB" }, server.Children.Select(d => d.Name));
            Assert.False(vm.RestoreNow());

            server.Children[0].IsChecked = true;
            Assert.True(vm.RestoreNow());
            Assert.Equal("backed up", File.ReadAllText(Path.Combine(host, "MailboxDB.edb")));
        }

        /// <summary>Runs the message box that MSExchangeServer sends to the UI context, reads it and closes it as the user would.</summary>
        private class MessageBoxContext : SynchronizationContext
        {
            public readonly List<string> Shown = new List<string>();
            public readonly ManualResetEventSlim Sent = new ManualResetEventSlim();

            public override void Send(SendOrPostCallback d, object state)
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => { Shown.Add(string.Concat(f.Controls[0].Controls.OfType<Label>().Select(l => l.Text))); f.Close(); });
                    timer.Start();
                    d(state);
                }
                Sent.Set();
            }
        }

        [Fact]
        public void BrickRestoreWhoseHelperCannotBeStartedIsNotReportedAsCompleted()
        {
            // the brick level helper is not beside the program here, so the restore cannot run
            ExchangeServerControlViewModel.Instance.exchangeServer = new app::BriveDor.ViewModels.ServerBackup.MSExchangeServer(1);
            BrickExchangeRestoreViewModel vm = BrickExchangeControlViewModel.Instance.BrickExchangeRestoreVM;
            vm.ExchangeBrickLevelSelectedItem = new ExchangeBrickLevelModel("alice", new ExchangeBrickLevelModel("DB1", new ExchangeBrickLevelModel("EX1", null)));
            vm.RestoreDestination = Path.Combine(root, "restored");
            var ui = new MessageBoxContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                Assert.True(vm.RestoreNow());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.True(ui.Sent.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal(new[] { "Mailbox restore failed." }, ui.Shown);
        }

        [Fact]
        public void HelperThatPrintsMoreThanThePipeHoldsIsWaitedOutToItsEnd()
        {
            // the helper's output is redirected: one that prints past the pipe's buffer must still end
            Task run = Task.Run(() => app::BriveDor.ViewModels.ServerBackup.MSExchangeServer.ShellExecuteforSQlExchange("/bin/sh", "-c \"seq 1 100000\""));
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)));
        }
    }
}
