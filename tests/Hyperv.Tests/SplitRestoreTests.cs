/*
 * Tests the Hyper-V split restore in vmbackup. RestoreVm takes split files named disk_<n>.vhdx
 * from a dump folder, writes each one at n chunks into the destination disk file and then deletes
 * it. Each split here is filled with its own byte value (n + 1) so that every chunk's position can
 * be read back. A failed call must leave the splits in place so a retry can still finish.
 * MergeSplitFileIntoMasterHyperv is checked against a dynamic VHD built with DiscUtils and against
 * a file whose format it refuses.
 */
using System.IO;
using System.Linq;
using DiscUtils.Streams;
using Hyperv;
using Xunit;

public class SplitRestoreTests
{
    static string NewDir()
    {
        // A random name under the temp folder keeps runs of these tests apart.
        string dir = Path.Combine(Path.GetTempPath(), "hvtest_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void RestoreVmWritesEachSplitAtItsOffsetAndRemovesIt()
    {
        string dump = NewDir();
        string dest = Path.Combine(NewDir(), "disk.vhdx");
        // The destination is pre-sized to 3 chunks × 1024 = 3072 zero bytes.
        File.WriteAllBytes(dest, new byte[3 * 1024]);
        for (int i = 0; i < 3; i++)
        {
            File.WriteAllBytes(Path.Combine(dump, "disk_" + i + ".vhdx"), Enumerable.Repeat((byte)(i + 1), 1024).ToArray());
        }

        // With 3 splits of 1024 bytes, split 2 (value 3) lands at bytes 2048–3071, so byte 3071
        // reads 3.
        new vmbackup().RestoreVm(dump, "vm1", dest, 3, 1024);

        byte[] restored = File.ReadAllBytes(dest);
        Assert.Equal(1, restored[0]);
        Assert.Equal(2, restored[1024]);
        Assert.Equal(3, restored[3 * 1024 - 1]);
        // Every split is removed once it has been written.
        Assert.Empty(Directory.GetFiles(dump));
        Directory.Delete(dump, true);
        Directory.Delete(Path.GetDirectoryName(dest), true);
    }

    [Fact]
    public void RestoreVmRetriedAfterAMissingDiskRestoresEachSplitOnce()
    {
        string dump = NewDir();
        string dest = Path.Combine(NewDir(), "disk.vhdx");
        for (int i = 0; i < 3; i++)
        {
            File.WriteAllBytes(Path.Combine(dump, "disk_" + i + ".vhdx"), Enumerable.Repeat((byte)(i + 1), 1024).ToArray());
        }
        var vm = new vmbackup();
        // The destination does not exist yet, so this call throws. The splits must survive it for
        // the retry below.
        Assert.ThrowsAny<System.Exception>(() => vm.RestoreVm(dump, "vm1", dest, 3, 1024));
        File.WriteAllBytes(dest, new byte[3 * 1024]);

        vm.RestoreVm(dump, "vm1", dest, 3, 1024);

        // After the retry the last chunk is in place and the dump folder is empty, so each split
        // was written and removed exactly once.
        Assert.Equal(3, File.ReadAllBytes(dest)[3 * 1024 - 1]);
        Assert.Empty(Directory.GetFiles(dump));
        Directory.Delete(dump, true);
        Directory.Delete(Path.GetDirectoryName(dest), true);
    }

    [Fact]
    public void MergeSplitIntoVhdPlacesChunkAndRefusesOtherFormats()
    {
        string dir = NewDir();
        string vhd = Path.Combine(dir, "disk.vhd");
        using (FileStream fs = File.Create(vhd))
        using (DiscUtils.Vhd.Disk.InitializeDynamic(fs, Ownership.None, 64L * 1024 * 1024)) { }
        string split = Path.Combine(dir, "disk_0");
        File.WriteAllBytes(split, Enumerable.Repeat((byte)7, 4096).ToArray());
        bool aborted = false;
        string error = "";

        // The 4096-byte split of 7s must fill disk content bytes 0–4095 while byte 4096 stays
        // zero. The error text doubles as the assert message.
        Assert.True(vmbackup.MergeSplitFileIntoMasterHyperv(split, vhd, 1024, 4, 0, ref aborted, ref error), error);
        using (var disk = new DiscUtils.Vhd.Disk(vhd, FileAccess.Read))
        {
            byte[] head = new byte[4097];
            disk.Content.Read(head, 0, head.Length);
            Assert.Equal(7, head[4095]);
            Assert.Equal(0, head[4096]);
        }
        // A .img target is refused and returns false rather than throwing.
        Assert.False(vmbackup.MergeSplitFileIntoMasterHyperv(split, Path.Combine(dir, "disk.img"), 1024, 4, 0, ref aborted, ref error));
        Directory.Delete(dir, true);
    }
}
