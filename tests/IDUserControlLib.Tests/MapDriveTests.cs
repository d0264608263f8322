/*
 * Saves two open network map-drive entries for the same drive, once written as "Z:" and once as
 * "Z", then reads them back through a second Util on the same folder. A single entry results, with
 * local path "Z:", the later remote path and the Autenticate value 0. So both spellings of the
 * drive address one entry, and the later save replaces the earlier one.
 */
using System.IO;
using System.Linq;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Xunit;

namespace IDUserControlLib.Tests
{
    public class MapDriveTests
    {
        [Fact]
        public void SavedOpenShareIsWhatTheServiceReadsBackOncePerDrive()
        {
            string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var util = new Util(appData, appData);
            CheckMapDrive.SaveOpenNetworkMapDriveDetails("Z:", @"\\nas\old", util, false);
            CheckMapDrive.SaveOpenNetworkMapDriveDetails("Z", @"\\nas\photos", util, false);

            // Single fails if more than one entry was stored, which checks that the second save
            // did not add a duplicate.
            var saved = new Util(appData, appData).GetMapDriveDetails().Single();
            Assert.Equal("Z:", saved.LocalPath);
            Assert.Equal(@"\\nas\photos", saved.RemotePath);
            Assert.Equal(0, saved.Autenticate);
            Directory.Delete(appData, true);
        }
    }
}
