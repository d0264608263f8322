/*
 * Runs the hypervdisk.exe helper that sits beside the vmbackup assembly to get a change tracking
 * id for a blank disk, then checks GetIncrementalChanges. Before any write it sets nchange, after
 * one written byte it records the changed range, and with an unknown id it fails.
 */
using System.IO;
using Hyperv;
using Xunit;

public class ChangeTrackingTests
{
    [Fact]
    public void IncrementalChangesFollowTheDisksChangeTracking()
    {
        string toolDir = Path.GetDirectoryName(typeof(vmbackup).Assembly.Location);
        string disk = Path.Combine(Path.GetTempPath(), "hvrct_" + Path.GetRandomFileName() + ".vhdx");
        File.WriteAllBytes(disk, new byte[256 * 1024]);
        try
        {
            // The helper writes the id to hyperguid.txt in its own folder, which the next line
            // reads.
            vmbackup.executeprocess(Path.Combine(toolDir, "hypervdisk.exe"), "GetVirtualDiskInformation \"" + disk + "\" \"\" \"\" \"\"");
            string rct = File.ReadAllText(Path.Combine(toolDir, "hyperguid.txt"));
            bool nchange = false;

            Assert.True(vmbackup.GetIncrementalChanges(disk, 256 * 1024, rct, ref nchange));
            Assert.True(nchange);

            using (FileStream fs = new FileStream(disk, FileMode.Open))
            {
                fs.Seek(70000, SeekOrigin.Begin);
                fs.WriteByte(1);
            }
            Assert.True(vmbackup.GetIncrementalChanges(disk, 256 * 1024, rct, ref nchange));
            Assert.False(nchange);
            // Offset 70000 falls in the 64 KiB block that starts at 65536, so the change file
            // holds that offset and the length 65536.
            Assert.Equal("65536 65536", File.ReadAllText(Path.Combine(toolDir, "changefile.txt")).Trim());

            Assert.False(vmbackup.GetIncrementalChanges(disk, 256 * 1024, "no-such-id", ref nchange));
        }
        finally
        {
            File.Delete(disk);
        }
    }
}
