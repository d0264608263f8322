/*
 * Saves throttle, auto-pause and exclusion settings through SettingsStore and reads them back the
 * way the service does, from IBCOMMON under a per-test temp app path. Each test instance gets a
 * fresh GUID-named folder, and Dispose deletes it. The second test writes a lock string for the
 * user. It then checks that locked saves return false and keep the stored values, while the CPU
 * throttle, which has no lock bit, is still written.
 */
using System;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.Settings;
using IDComponent.AppResource;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    public class SettingsStoreTests : IDisposable
    {
        private const string User = "settingsuser";
        /// <summary>
        /// The trailing separator matters because the paths below are built by appending names to
        /// it.
        /// </summary>
        private readonly string appPath = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            if (Directory.Exists(appPath))
                Directory.Delete(appPath, true);
        }

        /// <summary>Reads a value the way the service does: IBCOMMON\ + the INI named in the resources.</summary>
        private string ServiceRead(string section, string key)
        {
            string value = string.Empty;
            // The INI name and section come from ResourceDictionary, as the service takes them,
            // not from copied literals.
            new Util(appPath, appPath).ReadUserProfile(appPath + "IBCOMMON\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), section, key, ref value);
            return value;
        }

        [Fact]
        public void ThrottleAndExclusionsAreSavedWhereTheServiceReadsThem()
        {
            SettingsStore store = new SettingsStore(new Util(appPath, appPath), User);
            PreferencesLockSettings locks = store.ReadLocks();

            // Going by the checks below, this is CPU throttle 40 switched on, bandwidth 70, and
            // auto-pause values 30 and 90.
            Assert.True(store.SaveThrottle(true, 40, 70, true, 30, 90, locks));
            // Entries are trimmed and the empty one dropped: the read-back is C:\Temp and *.tmp.
            Assert.True(store.SaveExcludeItems(new[] { @"C:\Temp", " *.tmp ", "" }, locks));

            string elmera = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            Assert.Equal("40", ServiceRead(elmera, "CPUTHROTTLE"));
            Assert.Equal("1", ServiceRead(elmera, "ISCPUTHROTTLE"));
            Assert.Equal("70", ServiceRead(elmera, "BANDWIDTH"));
            Assert.Equal("30", ServiceRead("AUTOPAUSE", "BANDWIDTHPAUSE"));
            Assert.Equal("90", ServiceRead("AUTOPAUSE", "PCNOTINUSE"));
            Assert.Equal(new[] { @"C:\Temp", "*.tmp" }, new Util(appPath, appPath).ReadExcludeItems(false).ToArray());
        }

        [Fact]
        public void LockedPreferencesAreRefusedAndKeepTheirValues()
        {
            Util util = new Util(appPath, appPath);
            SettingsStore store = new SettingsStore(util, User);
            Assert.True(store.SaveExcludeItems(new[] { "keep.me" }, store.ReadLocks()));
            // Remote management locks bit 6 (auto pause and throttle) and bit 9 (exclude list).
            util.WriteUserServerProfile("LOCKSETTINGS", "0000001001", User);

            // ReadLocks is called again so the lock string just written is seen.
            PreferencesLockSettings locks = store.ReadLocks();
            Assert.True(locks.IsAutoPauseCheckLocked);
            Assert.True(locks.IsExcludeLocked);
            Assert.False(locks.IsCDPLocked);
            Assert.False(store.SaveExcludeItems(new[] { "other" }, locks));
            Assert.False(store.SaveThrottle(false, 10, 10, false, 10, 10, locks));
            Assert.Equal(new[] { "keep.me" }, util.ReadExcludeItems(false).ToArray());
            string elmera = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            // Bandwidth and PC-not-in-use were never saved in this test, so they stay empty
            // although SaveThrottle was given 10.
            Assert.Equal(string.Empty, ServiceRead(elmera, "BANDWIDTH"));
            Assert.Equal(string.Empty, ServiceRead("AUTOPAUSE", "PCNOTINUSE"));
            // CPU throttle has no lock bit of its own.
            Assert.Equal("10", ServiceRead(elmera, "CPUTHROTTLE"));
        }
    }
}
