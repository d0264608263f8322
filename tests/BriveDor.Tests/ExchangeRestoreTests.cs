extern alias app;
using System;
using System.IO;
using System.Linq;
using app::BriveDor.ViewModels.ServerBackup.ExchangeServer;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The Exchange database restore tab (ExchangeServerRestoreViewModel → MSExchangeServer.ExchangeRestore):
    /// the backup folder's ExchBackupINI.ini lists what can be restored, and the ticked database goes
    /// back over the store of the Exchange host stand-in (EXCHANGE_HOST_DIR).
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
        public void BackedUpDatabasesAreListedAndTheTickedOneIsRestored()
        {
            string host = Path.Combine(root, "host", "First Storage Group", "Mailbox"), backup = Path.Combine(root, "backup");
            Directory.CreateDirectory(host);
            Directory.CreateDirectory(backup);
            File.WriteAllText(Path.Combine(host, "MailboxDB.edb"), "damaged");
            File.WriteAllText(Path.Combine(backup, "MailboxDB.edb"), "backed up");
            Environment.SetEnvironmentVariable("EXCHANGE_HOST_DIR", Path.Combine(root, "host"));
            Util util = new Util();
            util.WriteUserProfile(backup, ExchangeServerRestoreViewModel.EXCHBACKUPINI, "Microsoft Exchange Server", "SNAME", "EX1");
            util.WriteUserProfile(backup, ExchangeServerRestoreViewModel.EXCHBACKUPINI, "EXCHDB_BACKUP", "VSS_NOSPLIT", "yes");
            util.WriteUserProfile(backup, ExchangeServerRestoreViewModel.EXCHBACKUPINI, "BACKEDUP Databases", "DB", "MailboxDB#PublicDB");

            ExchangeServerRestoreViewModel vm = new ExchangeServerRestoreViewModel();
            vm.RestoreFolder = backup;

            var server = Assert.Single(vm.BackedUpDatabases);
            Assert.Equal("EX1", server.Name);
            Assert.Equal(new[] { "MailboxDB", "PublicDB" }, server.Children.Select(d => d.Name));
            Assert.False(vm.RestoreNow());

            server.Children[0].IsChecked = true;
            Assert.True(vm.RestoreNow());
            Assert.Equal("backed up", File.ReadAllText(Path.Combine(host, "MailboxDB.edb")));
        }
    }
}
