/*
 * Tests of the sync settings code. PrepareAccount makes a new temp root and writes its path into
 * IBLocalAppPath.txt beside the running program, so every later PathEngine path (config file,
 * selective sync lists, trace file) for any account resolves under that root. Each test that
 * touches those files calls it first. The tests then write values and read them back through the
 * public readers, and check what comes back for a missing key, a cut-off XML list, an INI file and
 * the localized strings.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Sync.Tests
{
    public class ConfigurationTests
    {
        // The sync files live under the folder named in IBLocalAppPath.txt beside the running program.
        internal static string PrepareAccount(string user)
        {
            // The trailing separator makes the written text a folder path ending in one, e.g.
            // /tmp/synctest_<32 hex chars>/.
            string root = Path.Combine(Path.GetTempPath(), "synctest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            // The file is written as UTF-16 and its path is joined with a backslash whatever the
            // platform.
            File.WriteAllText(PathEngine.GetApplicationPath() + @"\IBLocalAppPath.txt", root, Encoding.Unicode);
            string config = PathEngine.GetSyncConfigFullFilePath(user);
            // The config path can contain backslashes. Turning them into the platform separator
            // lets GetDirectoryName find its folder on any system.
            Directory.CreateDirectory(Path.GetDirectoryName(config.Replace('\\', Path.DirectorySeparatorChar)));
            return config;
        }

        [Fact]
        public void ConfigurationValueIsWrittenAndReadBack_SecretsStoredEncrypted()
        {
            string config = PrepareAccount("alice");

            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.SYNCROOT, "/home/alice/Sync");
            UserSettingsReaderWriter.SetConfigurationValue(config, ConfigurationKey.Password, "s3cret");

            Assert.Equal("/home/alice/Sync", UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.SYNCROOT));
            Assert.Equal("s3cret", UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.Password));
            // Reading the raw entry skips the decoding the settings reader does, so a mismatch
            // shows the password is not kept as plain text.
            Assert.NotEqual("s3cret", MainReaderWriterofConfigurationFiles.Read(config, ConfigurationKey.Password.ToString()));
            // EVSPort was never written, so the reader answers with the name of NoFileorKey as a
            // marker, not with null.
            Assert.Equal(ConfigurationKey.NoFileorKey.ToString(), UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.EVSPort));

            // a dictionary write of other keys keeps the settings already in the file
            new MainReaderWriterofConfigurationFiles().WriteDictionary(config, new System.Collections.Generic.SortedDictionary<string, string> { { ConfigurationKey.EVSPort.ToString(), "443" } });
            Assert.Equal("443", UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.EVSPort));
            Assert.Equal("/home/alice/Sync", UserSettingsReaderWriter.GetConfigurationValue(config, ConfigurationKey.SYNCROOT));
        }

        [Fact]
        public void SelectiveSyncListCutOffMidWriteIsGivenUp()
        {
            PrepareAccount("erin");
            var lists = new UserSettingsReaderWriter.SelectiveSyncReaderWriter("erin");
            // The closing tags are missing, as if a write had stopped partway.
            File.WriteAllText(lists.XmlPathUnSelectedList, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"/docs\" value=\"0\" />");

            // Run on a task with a one-minute wait, so a reader that hangs fails the test instead
            // of blocking the run.
            var read = Task.Run(() => lists.GetUncheckedFullList());
            Assert.True(read.Wait(60000));
            // An unreadable list gives null, not a partial list holding /docs.
            Assert.Null(read.Result);
            // Removing an entry from the broken file must also return within the minute.
            Assert.True(Task.Run(() => lists.RemoveSingleEntryFromUncheckedXML("/docs")).Wait(60000));
        }

        [Fact]
        public void TraceLineIsAppended()
        {
            PrepareAccount("bob");
            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "engine not reachable");

            string trace = PathEngine.TraceFilePath();
            // The line carries the type tag in brackets, then two spaces, then the text.
            Assert.Contains("[FAILURE]  engine not reachable", File.ReadAllText(trace));
        }

        [Fact]
        public void IniValueIsWrittenAndReadBack()
        {
            string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            ReadWriteINI.IniWriteValue(ReadWriteINI.INISection.BriveDorSync, ReadWriteINI.INIKey.Paused, "1", ini);
            ReadWriteINI.IniWriteValue(ReadWriteINI.INISection.BriveDor, ReadWriteINI.INIKey.CurrentLanguage, "de-DE", ini);
            // Writing the same key again replaces the value, so the read below gives "0", not "1".
            ReadWriteINI.IniWriteValue(ReadWriteINI.INISection.BriveDorSync, ReadWriteINI.INIKey.Paused, "0", ini);

            Assert.Equal("0", ReadWriteINI.IniReadValue(ReadWriteINI.INISection.BriveDorSync, ReadWriteINI.INIKey.Paused, ini));
            // The section can also be given as a plain string matching the enum name.
            Assert.Equal("de-DE", ReadWriteINI.IniReadValue("BriveDor", ReadWriteINI.INIKey.CurrentLanguage, ini));
            // A key never written reads back as an empty string.
            Assert.Equal("", ReadWriteINI.IniReadValue(ReadWriteINI.INISection.BriveDor, ReadWriteINI.INIKey.UserName, ini));
        }

        [Fact]
        public void LocalizedStringFallsBackToEnglish()
        {
            Classes.LocalizationResourceManager.Instance.CurrentCulture = "it-IT";
            // Italian has no text for this key here, so the English text comes back.
            Assert.Equal("Make Current", Classes.LocalizationResourceManager.Instance.GetLocalizedString("MAKECURRENT"));
            Classes.LocalizationResourceManager.Instance.CurrentCulture = "de-DE";
            Assert.Equal("Nein", Classes.LocalizationResourceManager.Instance.GetLocalizedString("BTN_NO"));
            // An image resource must load from the assembly's resources.
            Assert.NotNull(Properties.Resources.arrow_large_down);
        }
    }
}
