/*
 * Tests DiskImageBackupModel with a Util on the temp folder. UpdateHDDBackupListView orders disks
 * by Index as text ("0" < "10" < "2"), and disk 2, which comes last and has the size "unknown", is
 * not listed. GetRequiredSizeHDD sums the sizes of the listed rows: 1024 + 2048 = 3072. The second
 * test checks that the locally read volume list includes a drive named "/".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IDComponent.Utility;
using IxteZo.DiskImage;
using Xunit;

namespace IxteZo.Tests
{
    public class DiskImageBackupModelTests
    {
        [Fact]
        public void DiskListIsOrderedByIndexTextAndStopsAtASizeThatIsNoNumber()
        {
            var model = new DiskImageBackupModel(new Util(Path.GetTempPath(), string.Empty));
            var disks = new List<DiskData>
            {
                new DiskData { Index = "2", DeviceID = @"\\.\PHYSICALDRIVE2", Size = "unknown", MediaType = "Removable" },
                new DiskData { Index = "10", DeviceID = @"\\.\PHYSICALDRIVE10", Size = "2048", MediaType = "Fixed" },
                new DiskData { Index = "0", DeviceID = @"\\.\PHYSICALDRIVE0", Size = "1024", MediaType = "Fixed" },
            };

            List<SystemImgListViewDetails> rows = model.UpdateHDDBackupListView(disks);

            // Rows are named "Disk " plus the Index text, and "Disk 10" sorts before "Disk 2"
            // would because the comparison is textual.
            Assert.Equal(new[] { "Disk 0", "Disk 10" }, rows.Select(r => r.DiskName));
            Assert.Equal(@"\\.\PHYSICALDRIVE10", rows[1].DiskDeviceId);
            Assert.Equal(3072, model.GetRequiredSizeHDD(rows));
        }

        [Fact]
        public void VolumeListWithoutTheServiceKeepsEachDriveWhereTheVolumeNameQueryFails()
        {
            // no service here, so the list is read locally; kernel32's volume-name query can't be made
            var model = new DiskImageBackupModel(new Util(Path.GetTempPath(), string.Empty));
            // Result blocks until the task finishes.
            Assert.Contains(model.GetDriveImageDetails().Result, d => d.Name == "/");
        }
    }
}
