/*
 * These tests check the Hyperv vmbackup operations against a host laid out as folders. The folder
 * is named by the HYPERV_HOST_DIR environment variable, with one folder per VM holding a vm.ini
 * and its disk. NewVm creates a fresh host folder with one VM for every test, so no VM state is
 * shared between tests. Export runs exportsnapshot into a backup set and copies the disk beside
 * it, which the two restore tests build on. The tests cover listing a VM's disks, taking a full
 * checkpoint and then reading incremental changes, refusing an export once the VM is gone, and
 * restoring under a new id or the same id.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Hyperv;
using Xunit;

// Against the folder host stand-in (stubs/HyperVHost): one VM folder with one disk.
public class HostTests
{
    static string NewVm(out string disk)
    {
        // Each call points HYPERV_HOST_DIR at a new random temp folder. Because the variable is
        // process-wide, this replaces any host folder set earlier.
        string host = Path.Combine(Path.GetTempPath(), "hvhost_" + Path.GetRandomFileName());
        Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
        // The upper-case GUID is both the VM id and its folder name. Later lookups upper-case an
        // id before using it.
        string vmid = Guid.NewGuid().ToString().ToUpperInvariant();
        Directory.CreateDirectory(Path.Combine(host, vmid));
        disk = Path.Combine(host, vmid, "web.vhdx");
        // The disk is 128 * 1024 = 131072 zero bytes.
        File.WriteAllBytes(disk, new byte[128 * 1024]);
        // The asserts read Version and Disk back from these key=value lines.
        File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=web", "State=2", "Version=9.0", "Disk=" + disk });
        return vmid;
    }

    [Fact]
    public void VmDisksAreListedAndAWrongVmHasNone()
    {
        string vmid = NewVm(out string disk);
        var chains = new Hashtable();
        // The keys of chains are the disk paths found for the VM.
        vmbackup.GetVMMachinesvhdrecursive("web", vmid, ref chains);
        Assert.Equal(disk, chains.Keys.Cast<string>().Single());
        string error = "";
        Assert.Equal("9.0", vmbackup.get_VmConfigurationVersion(vmid, ref error));

        var none = new Hashtable();
        // An unknown name and a fresh id give no disks, an empty configuration version, and an
        // error that starts with "No settings found".
        vmbackup.GetVMMachinesvhdrecursive("nosuch", Guid.NewGuid().ToString(), ref none);
        Assert.Empty(none);
        Assert.Equal("", vmbackup.get_VmConfigurationVersion("nosuch", ref error));
        Assert.StartsWith("No settings found", error);
    }

    [Fact]
    public void FullBackupCheckpointExportThenIncrementalChangesSinceItsReferencePoint()
    {
        string vmid = NewVm(out string disk);
        string set = Path.Combine(Path.GetTempPath(), "hvset_" + Path.GetRandomFileName());
        string ini = Path.Combine(set, "Hypervbackup.ini");
        Directory.CreateDirectory(set);
        string status = "", point = "";

        // The export leaves a recovery checkpoint whose name, read back by CreateSnapshot_list,
        // starts with "web - Backup".
        Assert.True(new vmbackup().exportsnapshot("web", vmid, Path.Combine(set, "configuration"), ini, ref status));
        vmbackup.CreateSnapshot_list(vmid, ini, ref point);
        Assert.StartsWith("web - Backup", point);
        Assert.True(vmbackup.IsRecoveryCheckPointExist("web", vmid, false));

        // Converting the checkpoint gives exactly one reference point, and afterwards the
        // checkpoint no longer exists.
        string rct = vmbackup.convert_referencepoint(new HypervDiskData { snapshotId = point }, vmid).Single();
        Assert.False(vmbackup.IsRecoveryCheckPointExist("web", vmid, false));

        using (FileStream fs = new FileStream(disk, FileMode.Open))
        {
            // Offset 70000 lies inside the 131072-byte disk, so one block changes after the
            // reference point.
            fs.Seek(70000, SeekOrigin.Begin);
            fs.WriteByte(1);
        }
        // nchange starts true, so the assert shows that the call set it to false once it found the
        // written byte.
        bool nchange = true;
        Assert.True(vmbackup.GetIncrementalChanges(disk, 128 * 1024, rct, ref nchange));
        Assert.False(nchange);
    }

    [Fact]
    public void ExportOfAVmTheHostNoLongerHasFailsWhereAnEarlierExportLies()
    {
        string vmid = NewVm(out string disk);
        string set = Path.Combine(Path.GetTempPath(), "hvset_" + Path.GetRandomFileName());
        string ini = Path.Combine(set, "backup.ini");
        string status = "";
        Assert.True(new vmbackup().exportsnapshot("web", vmid, Path.Combine(set, "configuration"), ini, ref status));

        // the streaming backup's configuration folder outlives a full backup
        vmbackup.remove_vm_new(vmid, "web");
        // The earlier export's configuration folder is still there, but the VM is gone, so the
        // export returns false.
        Assert.False(new vmbackup().exportsnapshot("web", vmid, Path.Combine(set, "configuration"), ini, ref status));
    }

    static string Export(string vmid, string disk, out string set)
    {
        set = Path.Combine(Path.GetTempPath(), "hvset_" + Path.GetRandomFileName());
        string status = "";
        new vmbackup().exportsnapshot("web", vmid, Path.Combine(set, "configuration"), Path.Combine(set, "Hypervbackup.ini"), ref status);
        File.Copy(disk, Path.Combine(set, "web.vhdx"));
        // The restore tests take the exported .vmcx from this path, with the disk copy lying in
        // the set folder.
        return Path.Combine(set, "configuration", "web", "Virtual Machines", vmid + ".vmcx");
    }

    [Fact]
    public void RestoreAsNewVmCopiesTheDisksUnderANewIdAndRenamesItBesideTheOriginal()
    {
        string vmid = NewVm(out string disk);
        string vmcx = Export(vmid, disk, out string set);
        string dest = Path.Combine(set, "restored");
        string newid = "", error = "";

        // The error is passed as the assert message. The new id is compared without regard to
        // case.
        Assert.True(new vmbackup().power_vmrestore_newid(set, vmid, "web", vmcx, set, dest, dest, ref newid, ref error), error);
        Assert.NotEqual(vmid, newid, StringComparer.OrdinalIgnoreCase);
        var chains = new Hashtable();
        // The restored VM is looked up under the name "web_Restored", and its disk is the copy
        // placed in dest.
        vmbackup.GetVMMachinesvhdrecursive("web_Restored", newid.ToUpperInvariant(), ref chains);
        Assert.Equal(Path.Combine(dest, "web.vhdx"), chains.Keys.Cast<string>().Single());
    }

    [Fact]
    public void RestoreAsSameVmIsRefusedWhileItExistsAndRegistersItOnceRemoved()
    {
        string vmid = NewVm(out string disk);
        string vmcx = Export(vmid, disk, out string set);
        string error = "";

        Assert.False(new vmbackup().power_vmrestore_sameconfig(vmcx, ref error));
        Assert.Contains("already exists", error);
        vmbackup.remove_vm_new(vmid, "web");
        // The error is cleared so that a failure message comes from the second call only.
        error = "";
        Assert.True(new vmbackup().power_vmrestore_sameconfig(vmcx, ref error), error);
        var chains = new Hashtable();
        vmbackup.GetVMMachinesvhdrecursive("web", vmid, ref chains);
        // Once registered again, the VM lists the original disk path.
        Assert.Equal(disk, chains.Keys.Cast<string>().Single());
    }
}
