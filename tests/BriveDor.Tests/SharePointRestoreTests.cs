/*
 * Tests the SharePoint restore view model end to end on plain folders. Each test builds a farm
 * folder and a backup-set folder under its own temp root, with one file per site, and writes the
 * set's spbackup.ini index. It points SHAREPOINT_FARM at the farm, then parses the index into a
 * tree with ParseBackupData and MSSharePointDataLoad. After choosing one backed-up site and one
 * live site, it runs the restore command. It polls IsRestoreButtonEnabled until the restore is
 * over and then reads back the farm files. Dispose undoes the process-wide environment variable
 * and synchronization context and deletes the temp root.
 */
extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using app::BriveDor.ViewModels.ServerBackup;
using app::BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The SharePoint restore tab (MSSharePointServerRestoreViewModel → Sharepoint.RestoreSPData):
    /// the backup set's spbackup.ini lists what can be restored, and the chosen site goes back over
    /// the farm stand-in (SHAREPOINT_FARM). The folder picker is WPF: the test takes the set folder
    /// as the picker hands it on.
    /// </summary>
    public class SharePointRestoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own GUID-named root
        /// and no farm or set folder is shared.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "sp-rst-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The environment variable and the synchronization context belong to the whole
            // process, so they are cleared here to keep them out of later tests.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", null);
            SynchronizationContext.SetSynchronizationContext(null);
            // An IOException from a still-open file is swallowed so that cleanup never fails a
            // test that already passed.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void ChosenSiteOfTheBackupSetIsRestoredIntoTheFarm()
        {
            string farm = Path.Combine(root, "farm"), set = Path.Combine(root, "IBSharePointBkset");
            Directory.CreateDirectory(Path.Combine(farm, "http_intranet", "http_hr"));
            // The farm copy says "changed" and the set copy says "backed up", so reading the file
            // afterwards shows which one won.
            File.WriteAllText(Path.Combine(farm, "http_intranet", "http_hr", "Documents"), "changed");
            Directory.CreateDirectory(Path.Combine(set, "http_intranet", "http_hr"));
            File.WriteAllText(Path.Combine(set, "http_intranet", "http_hr", "Documents"), "backed up");
            // Index lines are Kind|path with slash-separated paths, one each for the web
            // application, the site and the list. Parsed, they give one root whose only child is
            // http_hr.
            File.WriteAllText(Path.Combine(set, MSSharePointServerRestoreViewModel.SPBKPINI), "WebApplication|http_intranet\nSite|http_intranet/http_hr\nList|http_intranet/http_hr/Documents\n");
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
            // The base SynchronizationContext posts work to the thread pool, so anything captured
            // from SynchronizationContext.Current still runs without a UI dispatcher.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            MSSharePointServerRestoreViewModel vm = new MSSharePointServerRestoreViewModel();
            vm.MsSharePointServerRestoreTempPath = set;
            // The parsed entries become a tree whose roots are web applications and whose children
            // are sites.
            var backedUp = MSSharePointModel.MSSharePointDataLoad(vm.SharepointInstance.ParseBackupData(set + "\\" + MSSharePointServerRestoreViewModel.SPBKPINI));
            Assert.Equal("http_hr", backedUp.Single().Children.Single().Name);

            vm.LocalSelectedSharePointWebsite = backedUp.Single().Children.Single();
            // The live tree here holds one web application with one site, so Single() picks the
            // only target.
            vm.OnlineSelectedSharePointWebsite = vm.OnlineSharePointWebsite.Single().Children.Single();
            vm.MSSharePointServerRestore.Execute(null);
            // Polls up to 100 times at 50 ms, about 5 seconds, for the restore button to come back
            // on, which marks the end of the restore.
            for (int i = 0; i < 100 && !vm.IsRestoreButtonEnabled; i++)
                Thread.Sleep(50);

            Assert.True(vm.IsRestoreButtonEnabled);
            // The farm file must now hold the set's content, showing the backed-up list was copied
            // over the changed one.
            Assert.Equal("backed up", File.ReadAllText(Path.Combine(farm, "http_intranet", "http_hr", "Documents")));
        }

        [Fact]
        public void BackedUpSiteChosenIsTheOneRestoredNotTheLiveSiteChosen()
        {
            string farm = Path.Combine(root, "farm"), set = Path.Combine(root, "IBSharePointBkset");
            // Two sites get distinct backup contents ("http_hr backed up", "http_it backed up")
            // and the same live content, so the result shows which backup was copied.
            foreach (string site in new[] { "http_hr", "http_it" })
            {
                Directory.CreateDirectory(Path.Combine(farm, "http_intranet", site));
                File.WriteAllText(Path.Combine(farm, "http_intranet", site, "Documents"), "live");
                Directory.CreateDirectory(Path.Combine(set, "http_intranet", site));
                File.WriteAllText(Path.Combine(set, "http_intranet", site, "Documents"), site + " backed up");
            }
            File.WriteAllText(Path.Combine(set, MSSharePointServerRestoreViewModel.SPBKPINI), "WebApplication|http_intranet\nSite|http_intranet/http_hr\nSite|http_intranet/http_it\n");
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            MSSharePointServerRestoreViewModel vm = new MSSharePointServerRestoreViewModel();
            vm.MsSharePointServerRestoreTempPath = set;
            var backedUp = MSSharePointModel.MSSharePointDataLoad(vm.SharepointInstance.ParseBackupData(set + "\\" + MSSharePointServerRestoreViewModel.SPBKPINI));
            // The backed-up choice (http_hr) and the live choice (http_it) differ on purpose.
            vm.LocalSelectedSharePointWebsite = backedUp.Single().Children.Single(s => s.Name == "http_hr");
            vm.OnlineSelectedSharePointWebsite = vm.OnlineSharePointWebsite.Single().Children.Single(s => s.Name == "http_it");
            vm.MSSharePointServerRestore.Execute(null);
            for (int i = 0; i < 100 && !vm.IsRestoreButtonEnabled; i++)
                Thread.Sleep(50);

            Assert.True(vm.IsRestoreButtonEnabled);
            // Reads every file under the farm wherever it landed, so the checks concern only which
            // backup content came back, not its destination.
            string[] restored = Directory.GetFiles(farm, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();
            Assert.Contains("http_hr backed up", restored);
            // The http_it backup must not appear: the backed-up site alone decides what is
            // restored.
            Assert.DoesNotContain("http_it backed up", restored);
        }
    }
}
