/*
 * Calls create_vm three times against one host to check its three outcomes. Restoring into the
 * same VM powers it off and maps each disk to itself. Restoring as a new VM creates it with the
 * given settings. A new VM whose name is already taken is refused. The constructor writes a
 * 4096-byte zero disk for web01 and a matching copy under "copies/ip web01".
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using VmwareBackup;
using Xunit;

/// <summary>The receiving VM of the GUI's two-step restore, against the local-folder host of stubs/Vim25.</summary>
[Collection("stubs/Vim25 host (one root folder per process)")]
public class VmwareTwoStepRestoreTests : IDisposable
{
    const string Ip = "127.0.0.1", User = "root", Password = "secret", Port = "443";
    readonly string root = Path.Combine(Path.GetTempPath(), "vmw2step_" + Path.GetRandomFileName());
    readonly string copy;

    public VmwareTwoStepRestoreTests()
    {
        // Create returns web01's disk path; only the default .vmx lines are written.
        File.WriteAllBytes(Vim25Host.Create(root), new byte[4096]);
        copy = Path.Combine(root, "copies", Ip + " web01", "web01.vmdk");
        Directory.CreateDirectory(Path.GetDirectoryName(copy));
        File.WriteAllBytes(copy, new byte[4096]);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    [Fact]
    public void SameVmIsPoweredOffAndNewVmIsCreatedUnlessItsNameIsTaken()
    {
        var vmware = new Vmware();
        // Used only when a VM is created; numcpu 2 shows up as numvcpus = "2" in the new .vmx.
        var settings = new OrderedDictionary { { "numcpu", 2 }, { "memoryMB", 2048 }, { "SCSI controller 0", "lsilogic" } };
        string store = "", newName = "", power = "", error = "";
        var map = new Hashtable();

        // false with an empty name restores into web01 itself; power reports the state the VM was
        // in before being powered off.
        Assert.True(vmware.create_vm(Ip, User, Password, Port, "web01", new[] { copy }, false, "", ref store, ref map, ref newName, ref power, ref error, ref settings), error);
        Assert.Equal("poweredOn", power);
        Assert.Equal("[datastore1] web01/web01.vmdk", map["[datastore1] web01/web01.vmdk"]);
        Assert.DoesNotContain("poweredOn", File.ReadAllText(Path.Combine(root, Ip, "datastores", "datastore1", "web01", "web01.vmx")));

        // Cleared so that the next call's entries are checked on their own.
        map.Clear();
        Assert.True(vmware.create_vm(Ip, User, Password, Port, "web01", new[] { copy }, true, "web02", ref store, ref map, ref newName, ref power, ref error, ref settings), error);
        Assert.Equal("web02", newName);
        // The mapped target now lies inside the new VM's folder.
        Assert.Contains("web02", (string)map["[datastore1] web01/web01.vmdk"]);
        Assert.Contains("numvcpus = \"2\"", File.ReadAllText(Path.Combine(root, Ip, "datastores", "datastore1", "web02", "web02.vmx")));

        // The previous call created web02, so asking for that name again must fail.
        Assert.False(vmware.create_vm(Ip, User, Password, Port, "web01", new[] { copy }, true, "web02", ref store, ref map, ref newName, ref power, ref error, ref settings));
        Assert.Equal("A virtual machine named web02 already exists", error);
    }
}
