/*
 * Opens the file version form for a synced file and checks the listed versions and sizes. An
 * environment variable points the sync engine at a temporary account holding one older version (11
 * bytes) and the current data (20 bytes). A local copy, credentials and the sync root are also
 * configured. The theory repeats this with a folder name that contains a space.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Sync.Tests
{
    public class VersionListTests
    {
        [Theory]
        [InlineData("docs")]
        [InlineData("my docs")]
        public void VersionFormListsTheEngineVersionsOfAFile(string folder)
        {
            // the engine stand-in's account: <root>/<user>/data (current file), versions/<path>/<n> (older ones)
            string accountRoot = Path.Combine(Path.GetTempPath(), "syncengine_" + Guid.NewGuid().ToString("N"));
            // This sets a process-wide variable, read by the engine the form runs.
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", accountRoot);
            Directory.CreateDirectory(Path.Combine(accountRoot, "carol", "versions", folder, "plan.txt"));
            // The older version is named "1" with 11 bytes, and the current file has 20 bytes. The
            // list must show them as "1 11" and then "2 20", the current file numbered after the
            // older one.
            File.WriteAllBytes(Path.Combine(accountRoot, "carol", "versions", folder, "plan.txt", "1"), new byte[11]);
            Directory.CreateDirectory(Path.Combine(accountRoot, "carol", "data", folder));
            File.WriteAllBytes(Path.Combine(accountRoot, "carol", "data", folder, "plan.txt"), new byte[20]);

            string config = ConfigurationTests.PrepareAccount("carol");
            string syncRoot = Path.Combine(accountRoot, "local");
            Directory.CreateDirectory(Path.Combine(syncRoot, folder));
            File.WriteAllText(Path.Combine(syncRoot, folder, "plan.txt"), "local copy");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SYNCROOT, syncRoot);
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SUserId, "carol");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SPassword, "s3cret");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SyncServerDNS, "evs.example");

            // the engine ships beside the program (here the test host) as utils.exe
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "utils.exe"), Path.Combine(PathEngine.GetApplicationPath(), "utils.exe"), true);

            using (var form = new FormFileVersionList("carol", Path.Combine(syncRoot, folder, "plan.txt"), config))
            using (var timer = new Timer { Interval = 200 })
            {
                // an empty list shows a message box: closed so that the test fails instead of waiting
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
                timer.Start();
                form.Show();
                // Single also fails the test if the form holds anything but exactly one ListView.
                ListView list = form.Controls.OfType<ListView>().Single();
                Assert.Equal(new[] { "1 11", "2 20" }, list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text));
            }
        }
    }
}
