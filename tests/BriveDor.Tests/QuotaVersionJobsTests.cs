/*
 * Each test seeds files under root/user with Stored, in the data folder for current files and in
 * the versions folder for older copies, and then checks what the app reports from them. Quota and
 * CloudDriveQuota report the used space against a total taken from an environment variable,
 * VersionHistory lists a file's versions, and RestoreSearch finds files by name. The total is set
 * in the constructor and cleared in Dispose. RestoreSearch reads the signed-in user from static
 * properties set through reflection, so each test must set them before the search and reset any
 * flag it changes.
 */
extern alias app;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using BriveDor.ViewModels.Cloud_Drive;
using BriveDor.ViewModels.EVSOperations;
using IDComponent.BackupRestore;
using IDComponent.Utility;
using IxteZo.RestoreModel;
using Sync;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The quota and a file's version history as the main app asks the engine stand-in for them
    /// (Quota.GetQuota after sign-in, VersionHistory for the restore screen's version list), and the
    /// restore screen's search (RestoreSearch, in the built app). The
    /// account is seeded in the stand-in's layout: &lt;root&gt;/&lt;user&gt;/data and versions.
    /// </summary>
    public class QuotaVersionJobsTests : EngineAccountTests
    {
        public QuotaVersionJobsTests() : base("qv")
        {
            // The total is 1048576 bytes, which the asserts show as "1 MB".
            Environment.SetEnvironmentVariable("IDEVSUTIL_TOTAL_QUOTA", "1048576");
        }

        public override void Dispose()
        {
            // The variable is process-wide, so it is cleared before the base class disposes and
            // later tests start without it.
            Environment.SetEnvironmentVariable("IDEVSUTIL_TOTAL_QUOTA", null);
            base.Dispose();
        }

        /// <summary>
        /// Writes a zero-filled file of the given size under root/user, creating any missing
        /// folders first.
        /// </summary>
        private void Stored(string relative, int bytes)
        {
            string file = Path.Combine(root, user, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[bytes]);
        }

        [Fact]
        public void QuotaShowsUsedOfTotalAndTheFileCountReplyKeepsTheTotal()
        {
            // 262144 of 1048576 bytes is one quarter, hence "256 KB of 1 MB" and 25%.
            Stored("data/docs/plan.txt", 262144);
            Quota quota = new Quota();
            // Removing ".00" lets the expected text match whether or not the figures carry two
            // decimals.
            Assert.Equal("256 KB of 1 MB used", quota.GetQuota(false).Result.Replace(".00", ""));
            Assert.Equal("25%", quota.QuotaPercentage);

            // The file-count reply has no total: the one the first reply gave is used.
            Stored("versions/docs/plan.txt/1", 262144);
            // The version copy adds another 262144 bytes, giving 524288 bytes used: half the
            // total, so 50%. Versions count toward the used space.
            Assert.Equal("512 KB of 1 MB used", quota.GetQuota(true).Result.Replace(".00", ""));
            Assert.Equal("50%", quota.QuotaPercentage);
        }

        [Fact]
        public void CloudDriveQuotaShowsTheEngineFigures()
        {
            Stored("data/docs/plan.txt", 262144);
            // Sync finds its data folder and the engine (utils.exe) beside the program, here the test host
            File.WriteAllText(PathEngine.GetApplicationPath() + @"\IBLocalAppPath.txt", root + "/app/", Encoding.Unicode);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "utils.exe"), Path.Combine(PathEngine.GetApplicationPath(), "utils.exe"), true);
            // The user id, the encoded password and the server name are written to this user's
            // sync configuration, and CloudDriveQuota reads the account from there.
            string config = PathEngine.GetSyncConfigFullFilePath(user);
            Directory.CreateDirectory(root + "/app");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SUserId, user);
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.EncodedPassword, "secret");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SyncServerDNS, "evs.example");

            // The same seeded file gives the same text as Quota.GetQuota.
            Assert.Equal("256 KB of 1 MB used", new CloudDriveQuota().SetQuota().Replace(".00", ""));
        }

        [Fact]
        public void VersionHistoryListsEveryStoredVersion()
        {
            // One older version of 11 bytes and a current file of 20 bytes: the asserts expect the
            // older one as version 1 and the current one as version 2, in that order.
            Stored("versions/docs/plan.txt/1", 11);
            Stored("data/docs/plan.txt", 20);
            var versions = new ObservableCollection<VersionClass>();
            VersionHistory history = new VersionHistory(ref versions, "/docs/plan.txt", new EVSGlobals());
            bool failed = false;
            history.IsVersionLoadCompleted += path => { };
            history.IsVersionLoadCompletedWitherror += () => failed = true;

            history.cont_VersionHistory(false, string.Empty, false);
            // Versions arrive asynchronously. The loop polls up to 200 times at 50 ms, about ten
            // seconds, and stops early once two versions are listed or the error event has fired.
            for (int i = 0; i < 200 && versions.Count < 2 && !failed; i++)
                Thread.Sleep(50);

            Assert.False(failed);
            Assert.Equal(new[] { 1, 2 }, new[] { versions[0].Version, versions[1].Version });
            Assert.Equal(new[] { "11 bytes", "20 bytes" }, new[] { versions[0].Size, versions[1].Size });
        }

        [Fact]
        public void RestoreSearchListsEachFileOfASharedNameOnce()
        {
            Stored("data/docs/report.txt", 3);
            Stored("data/old/report.txt", 4);
            // CurrentUserData is reached through reflection, and SetValue with a null target
            // writes its static properties.
            Type signedIn = AIBackupJobTests.App.GetType("BriveDor.ViewModels.Utility.CurrentUserData");
            signedIn.GetProperty("Username").SetValue(null, user);
            signedIn.GetProperty("Password").SetValue(null, "secret");
            var search = new app::BriveDor.ViewModels.Utility.RestoreSearch("report", "/", "0", 0, false, new EVSGlobals(), null, null);

            search.cont_Search(false).Wait();

            // Two files share the name report.txt in different folders. Each is listed once, and
            // their Name values differ.
            Assert.Equal(2, search.SearchList.Count);
            Assert.NotEqual(search.SearchList[0].Name, search.SearchList[1].Name);

            // An rsync account whose database is not marked valid reads the engine's output line by line.
            signedIn.GetProperty("IsRsyncUser").SetValue(null, true);
            // IsRsyncUser is static, so the finally block resets it and the flag does not carry
            // over into other tests.
            try
            {
                var rsync = new app::BriveDor.ViewModels.Utility.RestoreSearch("report", "/", "0", 0, false, new EVSGlobals(), null, null);
                rsync.cont_Search(false).Wait();
                // With the null-conditional, a search that leaves SearchList null fails this
                // assert instead of throwing.
                Assert.Equal(2, rsync.SearchList?.Count);
            }
            finally
            {
                signedIn.GetProperty("IsRsyncUser").SetValue(null, false);
            }
        }
    }
}
