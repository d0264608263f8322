/*
 * Tests Util against a temp root made for each test and removed in Dispose. xUnit builds a new
 * class instance for every test, so each test gets its own root and its own Util, constructed with
 * that root, the test binary's base directory and the name "tester". The tests cover INI read and
 * write, the trace file, resource lookup, encryption round trips, missing-file reads, the schedule
 * file and backup set content.
 */
using System;
using System.IO;
using IDComponent.AppResource;
using IDComponent.Utility;
using Xunit;

namespace IDComponent.Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// The root ends with a separator because the tests build paths by joining strings onto it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "idc_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly Util util;

        public UtilTests()
        {
            util = new Util(root, AppDomain.CurrentDomain.BaseDirectory, "tester");
        }

        public void Dispose()
        {
            // The root is deleted only when it exists, since some tests write nothing under it.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void ProfileIniRoundTripAndMissingKey()
        {
            string folder = root + util.IBCOMMON + "\\";
            Assert.True(util.WriteUserProfile(folder, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", "alice"));
            // Writing the same key a second time replaces the value, so the read returns the
            // second name.
            Assert.True(util.WriteUserProfile(folder, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", "bob"));
            string value = null;
            // The key is asked for in lowercase and still found, so the lookup ignores case.
            Assert.True(util.ReadUserProfile(folder, util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "username", ref value));
            Assert.Equal("bob", value);
            // A missing section makes the read return false and reset value to empty, so the
            // earlier value is not kept.
            Assert.False(util.ReadUserProfile(folder, util.IBWINIDRIVEINI, "OtherSection", "UserName", ref value));
            Assert.Equal(string.Empty, value);
        }

        [Fact]
        public void TraceIsAppendedUnderTheProfileFolder()
        {
            util.Write_Trace("first line");
            util.Write_Trace("second line");
            // Each Write_Trace call appends one line to Tracefile.txt in IBCOMMON under the name
            // passed to the constructor, and each line ends with "] " followed by the message.
            string file = Path.Combine(root, util.IBCOMMON, "tester", "Tracefile.txt");
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("] second line", lines[1]);
        }

        [Fact]
        public void ResourceLookupAndMissingKey()
        {
            // The IBCOMMON key maps to the literal text "IBCOMMON", and an unknown key returns an
            // empty string instead of throwing.
            Assert.Equal("IBCOMMON", ResourceDictionary.Resources.GetResource(CResourceKey.IBCOMMON));
            Assert.StartsWith("127.0.0.1:", ResourceDictionary.Resources.GetResource("ServerAddress"));
            Assert.Equal(string.Empty, ResourceDictionary.Resources.GetResource("NO_SUCH_KEY"));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            string pwd = Util.EncryptPwd("s3cret!");
            Assert.NotEqual("s3cret!", pwd);
            Assert.Equal("s3cret!", Util.DecryptPwd(pwd));
            Assert.Equal("content", Util.DecryptContent(Util.EncryptContent("content")));
            Assert.Equal(Constants.office365AppIdentifier, Util.DecryptContent(Constants.office365AppIdentifier));
        }

        [Fact]
        public void MissingFileReadsEmpty()
        {
            string content = "old";
            // A missing file makes Read_File return false and overwrite "old" with an empty
            // string.
            Assert.False(util.Read_File(root + "nowhere\\", "missing.txt", ref content));
            Assert.Equal(string.Empty, content);
            // DeleteFileEx returns true for a path that does not exist.
            Assert.True(Util.DeleteFileEx(root + "nowhere\\missing.txt"));
        }

        [Fact]
        public void NextScheduleTimeIsTheEarliestOfTheUser()
        {
            string file = Path.Combine(root, util.IBCOMMON, ResourceDictionary.Resources.GetResource("schDataFile"));
            // The schedule file's folder is created here because nothing in the test has made it
            // yet.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Set B's time is earlier than set A's whether the dates are read day-first or
            // month-first. The u2 line has the earliest time of all, but only u1's lines count
            // toward u1's result.
            File.WriteAllLines(file, new[]
            {
                Util.SchedulerLine(new GlobalType.Scheduledval { username = "u1", BackupsetName = "A", ScheduledForDay = "Mon", Nexttransfer = "05-02-2027 9:00:00" }),
                Util.SchedulerLine(new GlobalType.Scheduledval { username = "u1", BackupsetName = "B", ScheduledForDay = "Tue", Nexttransfer = "05-01-2027 10:30:00" }),
                Util.SchedulerLine(new GlobalType.Scheduledval { username = "u2", BackupsetName = "C", ScheduledForDay = "Wed", Nexttransfer = "01-01-2027 8:00:00" })
            });
            Assert.Equal("05-01-2027 10:30:00", util.GetNextScheduleTime("u1", util));
            Assert.True(util.RemoveBackupJob("B", BackupSetType.Normal, "u1"));
            // Once B is removed, A is the only schedule left for u1, so its time becomes the
            // earliest.
            Assert.Equal("05-02-2027 9:00:00", util.GetNextScheduleTime("u1", util));
        }

        [Fact]
        public void BackupSetContentAddsOnlyNewItems()
        {
            Assert.True(util.WriteBackupSetContent("My Set", "u1", new System.Collections.Generic.List<string> { @"C:\a", @"C:\b" }, 0, false, false));
            // "C:\B" differs from the existing "C:\b" only in case, and only "C:\c" is reported as
            // added, so matching against existing items ignores case. The set then holds three
            // items.
            var added = util.AddToBackupSet(new System.Collections.Generic.List<string> { @"C:\B", @"C:\c" }, "My Set", "u1", false);
            Assert.Equal(new[] { @"C:\c" }, added);
            System.Collections.Generic.List<string> content = null;
            Assert.True(util.ReadBackupSetContent("My Set", "u1", ref content));
            Assert.Equal(3, content.Count);
            Assert.Equal(BackupSetType.Normal, util.GetBackupsetType("My Set", "u1"));
        }
    }
}
