/*
 * Saves Hyper-V and VMware backup sets under the fixture's folders, runs each through
 * ApplicationCommandRunner as a StartBackupSet command from the main UI, and checks what lands in
 * dest. Backup writes the set's XML and content file, builds the command line from StructParams
 * and returns the runner's result. A false Result means the run succeeded, and Errors then carries
 * the failure text for the assert. The Hyper-V host is the folder named by HYPERV_HOST_DIR, which
 * Dispose clears before the base fixture tears down. The VMware host is created under root by
 * Vim25Host.Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The Hyper-V and VMware tabs' backup requests (sets saved as the tabs save them, then
    /// StartBackupSet) as they reach the service's job runner, against the Hyper-V host stand-in
    /// (HYPERV_HOST_DIR) and the vSphere host stand-in (stubs/Vim25).
    /// </summary>
    [Collection("stubs/Vim25 host (one root folder per process)")]
    public class VirtualMachineJobsTests : ServiceAppFolder
    {
        private readonly string dest;

        public VirtualMachineJobsTests() : base("brimerel-vm-")
        {
            dest = Path.Combine(root, "dest");
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", null);
            base.Dispose();
        }

        private BackupRestoreResult Backup(string setName, BackupSetType type, string item)
        {
            util.WriteBackupSetXML(setName, User, type);
            util.WriteBackupSetContent(setName, User, new List<string> { item }, 0, false, false);
            GlobalType.StructParams sp = new GlobalType.StructParams { sUsername = User, sBksetName = setName, sBksetFile = "-", sDestination = dest };
            return new ApplicationCommandRunner(appPath, exePath).Run(Profile, new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, new CommandBuilder(sp).ToString(), 1, User, setName));
        }

        [Fact]
        public void HyperVSetOfTheTabIsBackedUpThenIncrementally()
        {
            string host = Path.Combine(root, "host"), vmid = Guid.NewGuid().ToString().ToUpperInvariant();
            string disk = Path.Combine(host, vmid, "web.vhdx");
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
            Directory.CreateDirectory(Path.Combine(host, vmid));
            // A 128 KB disk filled with 7s, so the byte at offset 100 KB later shows which copy
            // the destination holds.
            File.WriteAllBytes(disk, Enumerable.Repeat((byte)7, 128 * 1024).ToArray());
            // the host names its disk rooted, in Windows form (MONO_IOMAP maps it)
            File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=web", "State=3", "Version=9.0", "Disk=" + disk.Replace('/', '\\') });
            // The runner keeps per-VM state in an ini inside a folder named from the VM name and
            // its id; Backupcount there counts the runs.
            string ini = Path.Combine(dest, "web_" + vmid, "Hypervbackup.ini");

            BackupRestoreResult full = Backup("IDHyperVBkset", BackupSetType.HyperV, "web\b" + vmid);
            Assert.False(full.Result, full.Errors);
            Assert.Equal("1", Util.ReadIniValue(ini, vmid, "Backupcount"));
            Assert.Equal(7, File.ReadAllBytes(Path.Combine(dest, "web_" + vmid, "web.vhdx"))[100 * 1024]);

            using (FileStream fs = new FileStream(disk, FileMode.Open))
            {
                fs.Seek(100 * 1024, SeekOrigin.Begin);
                // One byte changes at 100 KB, so the second run must carry it over: the copy then
                // reads 9 and Backupcount rises from 1 to 2.
                fs.WriteByte(9);
            }
            BackupRestoreResult inc = Backup("IDHyperVBkset", BackupSetType.HyperV, "web\b" + vmid);
            Assert.False(inc.Result, inc.Errors);
            Assert.Equal("2", Util.ReadIniValue(ini, vmid, "Backupcount"));
            Assert.Equal(9, File.ReadAllBytes(Path.Combine(dest, "web_" + vmid, "web.vhdx"))[100 * 1024]);
        }

        [Fact]
        public void VMwareSetOfTheTabIsBackedUpWithTheHostSignInItCarries()
        {
            File.WriteAllBytes(Vim25Host.Create(root), Enumerable.Repeat((byte)5, 64 * 1024).ToArray());
            // as VMwareBackupViewModel.BackupNow saves it: ip|name|size|vmx|backup path|user|password|port
            Assert.True(Backup("IDVMwareBkset(127.0.0.1)", BackupSetType.VMware, string.Join("|", "127.0.0.1", "web01", "", "", dest, "root", Util.EncryptPwd("wrong"), "443")).Result);

            BackupRestoreResult result = Backup("IDVMwareBkset(127.0.0.1)", BackupSetType.VMware, string.Join("|", "127.0.0.1", "web01", "", "", dest, "root", Util.EncryptPwd("secret"), "443"));
            Assert.False(result.Result, result.Errors);
            // A successful run writes the disk as web01.vmdk_0 inside a folder named for the disk,
            // under full in a folder named from host and VM.
            Assert.True(File.Exists(Path.Combine(dest, "127.0.0.1 web01", "full", "web01.vmdk", "web01.vmdk_0")));
        }
    }
}
