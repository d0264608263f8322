/*
 * Writes the user's sync setup to disk and then runs the tray's sync menu. The setup consists of
 * the user in the ibwin INI, SyncEnabled in the user's server INI, the local app path file in both
 * the PathEngine application path and the test binary folder, and a sync config holding root,
 * email and password. The test opens the context menu, runs StartStopSyncCommand, reads SyncProcID
 * back as the engine's process id, and waits for a.txt to appear under the account root named by
 * IDEVSUTIL_ACCOUNT_ROOT. Dispose kills that process and deletes the temp root, ignoring failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;
using LorsaRel.ViewModels;
using Sync;
using Xunit;
using static Poll;

namespace LorsaRel.Tests
{
    /// <summary>The tray menu's sync items against the sync engine stand-in (Sync/valvotro.exe beside the tray).</summary>
    public class SyncTrayTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "tray-sync-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The value stays -1 until a pid is read, so when no engine started, GetProcessById in
        /// Dispose throws and the exception is swallowed.
        /// </summary>
        private int engine = -1;

        public void Dispose()
        {
            try { Process.GetProcessById(engine).Kill(); } catch (Exception) { }
            // Only IOException is swallowed here, unlike the kill above, which swallows any
            // exception.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void SyncMenuStartRunsTheSyncEngineOnTheSyncFolder()
        {
            // appPath is the shared location from GetAppDataPath, not the temp root, so the INI
            // writes below land there.
            string appPath = Util.GetAppDataPath(), user = "syncuser";
            Util util = new Util(appPath, AppDomain.CurrentDomain.BaseDirectory);
            string common = appPath + ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\";
            util.WriteUserProfile(common, ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "UserName", user);
            util.WriteUserProfile(common + user + "\\", ResourceDictionary.Resources.GetResource("IBWINSERVERINI"), "Sync", "SyncEnabled", "1");
            // the local app path, as the tray and the engine in its Sync folder read it (PathEngine)
            File.WriteAllText(PathEngine.GetApplicationPath() + @"\IBLocalAppPath.txt", appPath, Encoding.Unicode);
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + @"\IBLocalAppPath.txt", appPath, Encoding.Unicode);
            string config = PathEngine.GetSyncConfigFullFilePath(user);
            Directory.CreateDirectory(Path.Combine(root, "folder"));
            File.WriteAllText(Path.Combine(root, "folder", "a.txt"), "synced");
            // The sync root is the temp folder holding a.txt, which is the file expected in the
            // account folder afterwards.
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SYNCROOT, Path.Combine(root, "folder"));
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.EMAIL, "syncuser@example.test");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.PWD, "secret");
            // The variable is set in this process before the tray starts the engine.
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));

            TrayViewModel tray = new TrayViewModel(user);
            // The context menu is opened before the sync command runs.
            tray.ContextMenuOpen.Execute(null);
            tray.StartStopSyncCommand.Execute(null);

            string pid = string.Empty;
            util.ReadUserProfile(common + user, ResourceDictionary.Resources.GetResource("IBWINSERVERINI"), "Sync", "SyncProcID", ref pid);
            // Parsing stores the pid in the engine field, so Dispose can kill the process even if
            // the later asserts fail.
            Assert.True(int.TryParse(pid, out engine));
            string synced = Path.Combine(root, "account", user, "sync", "a.txt");
            // The copy is waited for for up to ten seconds, in 50 ms steps.
            Assert.NotNull(Await(() => File.Exists(synced) ? "synced" : null));
            Assert.Equal("synced", File.ReadAllText(synced));
        }
    }
}
