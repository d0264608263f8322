/*
 * Checks how vmbackup.getFull_IncStatus chooses between full and incremental for a Hyper-V machine
 * from its ini record and the current disk sizes. With a backup count of 3 and unchanged sizes it
 * picks incremental. At 15 it starts over with a full backup and resets the count to 1. A changed
 * disk size forces a full backup.
 */
using System.Collections;
using System.IO;
using Hyperv;
using Xunit;

public class BackupTypeRuleTests
{
    [Fact]
    public void IncrementalUntilTheChainCapOrAChangedDisk()
    {
        string dir = Path.Combine(Path.GetTempPath(), "hvini_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string ini = Path.Combine(dir, "Hypervbackup.ini");
        string vmid = "5a8c0d6e-1111-2222-3333-444455556666";
        var disks = new Hashtable { { @"C:\VMs\web\disk.vhdx", "1024" } };
        vmbackup.writeini(ini, vmid, "status", "success");
        // The disk's path is written as a key with each backslash replaced by a space, together
        // with the recorded size 1024 that matches the disks table.
        vmbackup.writeini(ini, vmid, @"C: VMs web disk.vhdx", "1024");
        vmbackup.writeini(ini, "Allvhds", "list", "disk.vhdx\u0006");
        // The file named in the Allvhds list is created in dir, with the path joined by a
        // backslash.
        File.WriteAllText(dir + "\\" + "disk.vhdx", "");
        var vm = new vmbackup();
        string type = "", count = "", changeId = "";

        vmbackup.writeini(ini, vmid, "Backupcount", "3");
        vm.getFull_IncStatus("web", vmid, ini, vmid, ref type, ref count, disks, dir, ref changeId);
        Assert.Equal("INCBACKUP", type);

        vmbackup.writeini(ini, vmid, "Backupcount", "15");
        vm.getFull_IncStatus("web", vmid, ini, vmid, ref type, ref count, disks, dir, ref changeId);
        Assert.Equal("FULLBACKUP", type);
        Assert.Equal("1", count);

        vmbackup.writeini(ini, vmid, "Backupcount", "3");
        // The new size 2048 in the table, set against the 1024 still in the ini, is the only
        // difference from the first call.
        disks[@"C:\VMs\web\disk.vhdx"] = "2048";
        vm.getFull_IncStatus("web", vmid, ini, vmid, ref type, ref count, disks, dir, ref changeId);
        Assert.Equal("FULLBACKUP", type);

        File.Delete(dir + "\\" + "disk.vhdx");
        Directory.Delete(dir, true);
    }
}
