/*
 * Each test points HYPERV_HOST_DIR at a fresh temp host holding one VM. It then has the shared
 * HyperVControlViewModel.Instance query the VM list and checks the backup tab. Because the list is
 * read at query time, each test queries after creating its own host.
 */
using System;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    // The Hyper-V backup tab against the folder host stand-in (stubs/HyperVHost).
    public class HyperVBackupTests
    {
        /// <summary>
        /// The VM folder is named by an upper-case GUID and holds a vm.ini with Name, State and
        /// Version. The environment variable is set as a side effect, and the folder is never
        /// deleted.
        /// </summary>
        private static string NewHostWithVm(string name)
        {
            string host = Path.Combine(Path.GetTempPath(), "hvhost_" + Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
            string vmid = Guid.NewGuid().ToString().ToUpperInvariant();
            Directory.CreateDirectory(Path.Combine(host, vmid));
            File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=" + name, "State=2", "Version=9.0" });
            return vmid;
        }

        [Fact]
        public void HostVMsAreListedForTheBackupTab()
        {
            string vmid = NewHostWithVm("web");
            // Wait blocks until the query ends, so IsHyperVListQuerying is already false when it
            // is checked.
            HyperVControlViewModel.Instance.GetHyperVVMList().Wait();

            Assert.Contains(HyperVControlViewModel.Instance.HyperVBackupVM.GetDisplayedVMs(), vm => vm.Name == "web" && vm.VMID == vmid);
            Assert.False(HyperVControlViewModel.Instance.IsHyperVListQuerying);
        }

        [Fact]
        public void TickedVMBackupReachesServiceAsHyperVSet()
        {
            string vmid = NewHostWithVm("db");
            HyperVControlViewModel.Instance.GetHyperVVMList().Wait();
            HyperVBackupViewModel backup = HyperVControlViewModel.Instance.HyperVBackupVM;
            // Before any VM is ticked, BackupNow returns false.
            Assert.False(backup.BackupNow());

            backup.SetVMChecked(vmid, true);
            ApplicationCommand atService = ServerBackupRequestTests.Capture(() => backup.BackupNow());
            GlobalType.StructParams sp = CommandBuilder.Parse(atService.CommandLine);
            Assert.Equal(HyperVBackupViewModel.HyperVSetName, sp.sBksetName);
            // The set line is the VM name, a backspace character, then its id. Blank lines are
            // skipped, and Single demands exactly one entry.
            Assert.Equal("db\b" + vmid, File.ReadAllLines(Util.FixPath(sp.sBksetFile)).Single(l => l.Length > 0));
            Assert.Equal(BackupSetType.HyperV, new Util().GetBackupsetType(HyperVBackupViewModel.HyperVSetName, sp.sUsername));
        }
    }
}
