/*
 * Runs backups and restores with Vmware against a host folder tree that Vim25Host builds under a
 * per-test root. The constructor gives web01 a 160 MB zero-filled disk with 4096-byte blocks
 * written at 0 and at 140 MB, so the contents are known. Hash compares whole disks through SHA-1.
 * The tests chain calls: Vm_backup writes a full dump and then incremental dumps,
 * Get_Vm_For_Restore or create_vm prepare a receiving VM and map each source disk name to its
 * target disk, and Restorevm writes a dump into the mapped disk. The collection attribute keeps
 * these tests from running at the same time as others that set the same root variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VmwareBackup;
using Xunit;

/// <summary>Backup jobs against the local-folder host of stubs/Vim25 and its transfer tool.</summary>
[Collection("stubs/Vim25 host (one root folder per process)")]
public class VmwareJobTests : IDisposable
{
    /// <summary>
    /// These must match the user and password that Vim25Host writes into host.ini.
    /// </summary>
    const string Ip = "127.0.0.1", User = "root", Password = "secret", Port = "443";
    const long Mb = 1024 * 1024;
    readonly string root = Path.Combine(Path.GetTempPath(), "vmwtest_" + Path.GetRandomFileName());
    readonly string vmDisk;

    public VmwareJobTests()
    {
        // The extra .vmx lines give web01 two CPUs, 2048 MB of memory and a guest OS type;
        // restores later carry numvcpus into the new VM's .vmx.
        vmDisk = Vim25Host.Create(root, "numvcpus = \"2\"", "memsize = \"2048\"", "guestOS = \"windows9Server64Guest\"");
        using (FileStream fs = File.Create(vmDisk))
        {
            // SetLength grows the empty file to 160 MB, filled with zeros.
            fs.SetLength(160 * Mb);
        }
        // Writes two non-zero regions, at 0 and at 140 MB, so a full backup has exactly these to
        // copy.
        WriteAt(vmDisk, 0, 1);
        WriteAt(vmDisk, 140 * Mb, 2);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    static void WriteAt(string file, long offset, byte value)
    {
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write))
        {
            fs.Seek(offset, SeekOrigin.Begin);
            // Writes 4096 bytes, each equal to value, starting at offset.
            fs.Write(Enumerable.Repeat(value, 4096).ToArray(), 0, 4096);
        }
    }

    static string Hash(string file)
    {
        using (var sha = System.Security.Cryptography.SHA1.Create())
        using (FileStream fs = File.OpenRead(file))
        {
            // The Base64 digest is compared only for equality.
            return Convert.ToBase64String(sha.ComputeHash(fs));
        }
    }

    [Fact]
    public void ListsTheHostsVmsAndReportsAWrongPassword()
    {
        var vmware = new Vmware();
        // CLONE_MOREF_all maps VM names to managed object references; web01 maps to "vm-web01".
        Assert.Equal("vm-web01", vmware.CLONE_MOREF_all(Ip, User, Password, Port, null, null)["web01"]);

        // A wrong password makes Vm_backup return false and put the host's login error text in
        // error.
        Assert.False(vmware.Vm_backup(Ip, User, "wrong", Port, "web01", "", "", root + "/dest/", "", out string error));
        Assert.Equal("Cannot complete login due to an incorrect user name or password.", error);
    }

    [Fact]
    public void FullThenIncrementalBackupRestoresAsNewAndAsSameVm()
    {
        var vmware = new Vmware();
        string dest = root + "/dest/";
        string vmFolder = Path.Combine(root, "dest", Ip + " web01");
        // Each backup goes into its own subfolder ("full", then "inc1") of the "ip vm" folder.
        string Dump(string name) => Path.Combine(vmFolder, name, "web01.vmdk");

        Assert.True(vmware.Vm_backup(Ip, User, Password, Port, "web01", "", "", dest, "", out string error), error);
        // The full dump holds only two pieces, with suffixes _0 and _2, one for each written
        // region; the zero ranges produce none.
        Assert.Equal(new[] { "web01.vmdk_0", "web01.vmdk_2" }, Directory.GetFiles(Dump("full")).Select(Path.GetFileName).OrderBy(n => n));

        // Changes 4096 bytes at 141 MB, next to the block already written at 140 MB.
        WriteAt(vmDisk, 141 * Mb, 3);
        Assert.True(vmware.Vm_backup(Ip, User, Password, Port, "web01", "", "", dest, "", out error), error);
        // The incremental dump holds only the _2 piece, so the 141 MB change falls in the same
        // piece as the 140 MB block.
        Assert.Equal(new[] { "web01.vmdk_2" }, Directory.GetFiles(Dump("inc1")).Select(Path.GetFileName));
        // Taken after the change, so a full dump followed by inc1 must reproduce the disk as it is
        // now.
        string expected = Hash(vmDisk);

        // New VM from the backup: full dump, then the incremental one.
        var disks = new Dictionary<string, long> { { "[datastore1] web01/web01.vmdk", 160 * Mb } };
        // Get_Vm_For_Restore fills this map with the receiving VM's disk for each source disk
        // name.
        var mapped = new Dictionary<string, string>();
        string moref = "";
        string ini = Path.Combine(vmFolder, "backup.ini");
        // Creates web01-new from backup.ini, with each listed disk at its given size in
        // datastore1, and returns its reference through moref.
        Assert.True(vmware.Get_Vm_For_Restore(Ip, User, Password, Port, "web01", ini, "web01-new", ref moref, disks, "datastore1", ref error, ref mapped, new StreamingRestoreSettings()), error);
        Assert.Equal("vm-web01-new", moref);
        Assert.Contains("numvcpus = \"2\"", File.ReadAllText(Path.Combine(root, Ip, "datastores", "datastore1", "web01-new", "web01-new.vmx")));
        foreach (string dump in new[] { "full", "inc1" })
        {
            // The order matters: the full dump goes first and inc1 then rewrites the changed
            // piece.
            Assert.True(vmware.Restorevm(Ip, User, Password, Dump(dump), moref, mapped["[datastore1] web01/web01.vmdk"], 0, 160 * Mb, true));
        }
        Assert.Equal(expected, Hash(Path.Combine(root, Ip, "datastores", "datastore1", "web01-new", "web01.vmdk")));

        // Same VM: refused unless overwriting is allowed; then the running VM is powered off first.
        mapped.Clear();
        Assert.False(vmware.Get_Vm_For_Restore(Ip, User, Password, Port, "web01", ini, "web01", ref moref, disks, "datastore1", ref error, ref mapped, new StreamingRestoreSettings()));
        Assert.Equal("Restoring to existing virtual machine is failed, as overwriting virtual machine is disabled", error);
        // Changing the live disk means the same-VM restore must really rewrite data to match the
        // expected hash.
        WriteAt(vmDisk, 0, 9);
        var overwrite = new StreamingRestoreSettings { overWriteExistingVM = true, powerOffAndContinue = true };
        // With overwriting and powering off both allowed, the running VM is powered off, so its
        // .vmx no longer says poweredOn.
        Assert.True(vmware.Get_Vm_For_Restore(Ip, User, Password, Port, "web01", ini, "web01", ref moref, disks, "datastore1", ref error, ref mapped, overwrite), error);
        Assert.DoesNotContain("poweredOn", File.ReadAllText(Path.Combine(root, Ip, "datastores", "datastore1", "web01", "web01.vmx")));
        Assert.True(vmware.Restorevm(Ip, User, Password, Dump("full"), moref, mapped["[datastore1] web01/web01.vmdk"], 0, 160 * Mb, true));
        Assert.True(vmware.Restorevm(Ip, User, Password, Dump("inc1"), moref, mapped["[datastore1] web01/web01.vmdk"], 0, 160 * Mb, true));
        Assert.Equal(expected, Hash(vmDisk));
    }

    /// <summary>
    /// The restore screen's local-folder reader (VMwareRestoreViewModel.FillRestoreTreeEsx, a WPF file, so
    /// its calls are made here) lists "server vm" folders whose backup.ini says BackupStatus=success and
    /// names "#datastore# path" disks with a copy beside it; its two-step restore gets the receiving VM
    /// from create_vm and writes each copy into it.
    /// </summary>
    [Fact]
    public void BackupIsListedByTheLocalRestoreReaderAndItsCopyRestores()
    {
        var vmware = new Vmware();
        string dest = root + "/dest/";
        Assert.True(vmware.Vm_backup(Ip, User, Password, Port, "web01", "", "", dest, "", out string error), error);
        WriteAt(vmDisk, 141 * Mb, 3);
        Assert.True(vmware.Vm_backup(Ip, User, Password, Port, "web01", "", "", dest, "", out error), error);

        var util = new IDComponent.Utility.Util(root, root);
        // The destination holds one folder per backed-up VM; the one containing backup.ini is
        // chosen.
        string vmFolder = Directory.GetDirectories(dest).Single(d => File.Exists(Path.Combine(d, "backup.ini")));
        Assert.Equal(Ip + " web01", Path.GetFileName(vmFolder));
        string status = "", cpus = "";
        // With && the CPU count is read only if the status was read.
        Assert.True(util.ReadUserProfile(vmFolder, "backup.ini", "web01", "BackupStatus", ref status) && util.ReadUserProfile(vmFolder, "backup.ini", "web01", "numcpu", ref cpus));
        Assert.Equal("success", status);
        // Disks are listed as "#datastore# path=size in bytes"; 160 * Mb is 167772160.
        Assert.Contains("#datastore1# web01/web01.vmdk=" + 160 * Mb, File.ReadAllLines(Path.Combine(vmFolder, "backup.ini")));
        var copies = new List<string>();
        util.GetUpdatedVmdkDetailsList(vmFolder, ref copies);
        Assert.Equal(new[] { Path.Combine(vmFolder, "web01.vmdk") }, copies);

        // The CPU count read from backup.ini becomes the numcpu setting of the new VM.
        var settings = new System.Collections.Specialized.OrderedDictionary { { "numcpu", cpus } };
        string store = "", newName = "", power = "";
        var map = new System.Collections.Hashtable();
        Assert.True(vmware.create_vm(Ip, User, Password, Port, "web01", copies.ToArray(), true, "web01-new", ref store, ref map, ref newName, ref power, ref error, ref settings), error);
        // create_vm does not return the reference, so it is looked up by the new name.
        string moref = (string)vmware.CLONE_MOREF_all(Ip, User, Password, Port, null, null)["web01-new"];
        // The single copy is written whole, from offset 0 over 160 MB, into the disk mapped for
        // the source.
        Assert.True(vmware.Restorevm(Ip, User, Password, copies[0], moref, (string)map["[datastore1] web01/web01.vmdk"], 0, 160 * Mb, false));
        Assert.Equal(Hash(vmDisk), Hash(Path.Combine(root, Ip, "datastores", "datastore1", "web01-new", "web01.vmdk")));
    }
}
