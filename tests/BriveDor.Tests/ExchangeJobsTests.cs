/*
 * Each test fills the data an Exchange view model reads, loads it, ticks one node and captures the
 * command that BackupNow sends. The data is either an ini written into a temp folder, one section
 * per storage group, or a hashtable of servers, databases and mailboxes. The command line is
 * parsed back into StructParams to check the set name and the file of selected paths. xUnit makes
 * a new instance for each test, so each test gets its own folder name, and Dispose removes it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// Exchange backup tabs: the storage groups and databases that MSExchangeServer.GetExchangeStatusinfo
    /// read from the server, the mailboxes that FillMailboxfortree lists, and their backup requests.
    /// </summary>
    public class ExchangeJobsTests : IDisposable
    {
        /// <summary>
        /// Only the first test creates this folder. The test that expects nothing to load depends
        /// on it not existing.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "exch-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // DirectoryNotFoundException derives from IOException, so a folder that was never
            // created is ignored here.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void DatabaseTabListsStorageGroupsAndBacksUpTheTickedDatabase()
        {
            // ExchSystemPathRestore.ini as GetExchangeStatusinfo writes it for one storage group
            Util util = new Util();
            // The folder must exist before the ini is written into it, because the constructor
            // never creates it.
            Directory.CreateDirectory(folder);
            util.WriteUserProfile(folder, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "EXCHDETAILS", "SG1", "First Storage Group");
            // NOSG=1 matches the single SG1 key, and NODB=2 matches DB1 and DB2. The assertions
            // below expect exactly one group holding two databases, in key order.
            util.WriteUserProfile(folder, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "EXCHDETAILS", "NOSG", "1");
            util.WriteUserProfile(folder, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "First Storage Group", "DB1", "Mailbox Database");
            util.WriteUserProfile(folder, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "First Storage Group", "DB2", "Public Folder Database");
            util.WriteUserProfile(folder, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "First Storage Group", "NODB", "2");

            ExchangeServerBackupViewModel vm = new ExchangeServerBackupViewModel();
            // The first argument is true here. The next test passes false, and there nothing is
            // listed and ErrorMessage mentions Exchange.
            vm.LoadDatabases(true, folder);

            ExchangeBrickLevelModel group = Assert.Single(vm.Databases);
            Assert.Equal(new[] { "Mailbox Database", "Public Folder Database" }, group.Children.Select(d => d.Name));
            // With nothing ticked, BackupNow returns false. This check must come before any
            // IsChecked is set.
            Assert.False(vm.BackupNow());

            group.Children[0].IsChecked = true;
            ApplicationCommand command = ServerBackupRequestTests.Capture(() => vm.BackupNow());

            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            Assert.Equal(Constants.EXCH_BKPSET, sp.sBksetName);
            // The set file holds one "group\database" path. Trim drops any trailing line break.
            Assert.Equal(@"First Storage Group\Mailbox Database", File.ReadAllText(Util.FixPath(sp.sBksetFile)).Trim());
            // The set is registered as an Exchange set under the user taken from the command line.
            Assert.Equal(BackupSetType.Exchange, new Util().GetBackupsetType(Constants.EXCH_BKPSET, sp.sUsername));
        }

        [Fact]
        public void ServerThatCannotBeReadShowsExchangeIsNotThere()
        {
            ExchangeServerBackupViewModel vm = new ExchangeServerBackupViewModel();
            vm.LoadDatabases(false, folder);

            Assert.Empty(vm.Databases);
            Assert.Contains("Exchange", vm.ErrorMessage);
        }

        [Fact]
        public void BrickLevelListsMailboxesOfTheDatabasesAndBacksUpTheTickedMailbox()
        {
            // FillMailboxfortree's table for a single 2010 server
            Hashtable exchange = new Hashtable { { "EX1", "DB1\bDB2\b" }, { "EX1\\DB1", "alice\bbob\b" } };
            BrickExchangeBackupViewModel vm = new BrickExchangeBackupViewModel();
            vm.ExchangeBrickLevelBackupData = ExchangeBrickLevelModel.Fill2010ExchangeTreeView("EX1", exchange);

            ExchangeBrickLevelModel server = Assert.Single(vm.ExchangeBrickLevelBackupData);
            Assert.Equal(new[] { "DB1", "DB2" }, server.Children.Select(d => d.Name));
            Assert.Equal(new[] { "alice", "bob" }, server.Children[0].Children.Select(m => m.Name));

            // Only the second mailbox of the first database is ticked.
            server.Children[0].Children[1].IsChecked = true;
            ApplicationCommand command = ServerBackupRequestTests.Capture(() => vm.BackupNow());

            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            Assert.Equal(Constants.EXCH_BRICK_BKPSET, sp.sBksetName);
            // The saved path is "database\mailbox", without the server name.
            Assert.Equal(@"DB1\bob", File.ReadAllText(Util.FixPath(sp.sBksetFile)).Trim());
        }
    }
}
