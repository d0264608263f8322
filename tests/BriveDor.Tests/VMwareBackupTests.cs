/*
 * Drives the VMware backup view model against a local host built in a temporary folder. A wrong
 * password must fail with the host's own message and list no machines. A correct sign-in lists the
 * host's machines and refuses a backup while nothing is ticked. With one machine ticked it issues
 * a start-backup command whose saved set names that machine, and a later sign-in comes back with
 * it ticked.
 */
using System;
using System.IO;
using BriveDor.ViewModels.ServerBackup.VMWare;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>The VMware backup tab against the local-folder host of stubs/Vim25.</summary>
    public class VMwareBackupTests : IDisposable
    {
        const string Ip = "127.0.0.1", User = "root", Password = "secret", Port = "443";
        /// <summary>
        /// A new random folder for each test instance, and xUnit makes one instance per test, so
        /// tests never share a host.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "vmwgui_" + Path.GetRandomFileName());

        public VMwareBackupTests()
        {
            // Fills the file whose path Vim25Host.Create returns with 4096 bytes of content.
            File.WriteAllBytes(Vim25Host.Create(root), new byte[4096]);
        }

        /// <summary>
        /// Runs after each test and removes the whole host folder recursively.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void WrongHostPasswordIsReportedWithTheHostsMessage()
        {
            var backup = new VMwareBackupViewModel();
            Assert.False(backup.ConnectToHost(Ip, User, "wrong", Port, out string error));
            Assert.Equal("Cannot complete login due to an incorrect user name or password.", error);
            Assert.Empty(backup.HostVirtualMachines);
        }

        [Fact]
        public void ListsTheHostsVmsAndSendsTheBackupOfTheTickedOne()
        {
            var backup = new VMwareBackupViewModel();
            Assert.True(backup.ConnectToHost(Ip, User, Password, Port, out string error), error);
            Assert.Equal("vm-web01", backup.HostVirtualMachines["web01"]);
            backup.CheckedVMs.Clear();
            Assert.False(backup.BackupNow());

            backup.CheckedVMs.Add("web01");
            // ServerBackupRequestTests.Capture returns the command that is issued while BackupNow
            // runs, so its command line can be parsed below.
            ApplicationCommand command = ServerBackupRequestTests.Capture(() => backup.BackupNow());

            Assert.Equal(ApplicationCommands.StartBackupSet, command.Command);
            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            Assert.Equal("IDVMwareBkset(127.0.0.1)", sp.sBksetName);
            Assert.Equal(BackupSetType.VMware, new Util().GetBackupsetType(sp.sBksetName, sp.sUsername));
            Util.VMListDetails vm = Assert.Single(new Util().GetVMwareBackupsetContent(sp.sUsername, sp.sBksetName));
            Assert.Equal(Ip + "/web01", vm.VMIP + "/" + vm.VMName);

            // The next sign-in ticks the saved set's VM: the same request again, which the engine runs as incremental.
            var again = new VMwareBackupViewModel();
            Assert.True(again.ConnectToHost(Ip, User, Password, Port, out error), error);
            Assert.Equal(new[] { "web01" }, again.CheckedVMs);
        }
    }
}
