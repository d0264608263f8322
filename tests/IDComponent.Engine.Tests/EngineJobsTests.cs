/*
 * Runs backup, listing, restore, versions, search, quota, scheduled backup, archive cleanup and a
 * local index rebuild through the engine classes, each test in its own temporary folder. The
 * account data sits under the folder named by IDEVSUTIL_ACCOUNT_ROOT, while the app folder holds
 * the IDTEMP work files, the per-user IBCOMMON settings and the schedules. Helpers build the
 * parameter block for one operation, run it, collect the records raised through
 * AuthListOutputReceived and map local paths to account paths. Each test backs files up first and
 * then checks what a later operation sees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using IDComponent.BackupRestore;
using IDComponent.Deduplication.DBReplication;
using IDComponent.LDB;
using IDComponent.Utility.AutoSync;
using IDComponent.Scheduler;
using IDComponent.Utility;
using Xunit;

namespace IDComponent.Engine.Tests
{
    /// <summary>
    /// The engine jobs through EVSOperations / Backup / SchBackup against the idevsutil stand-in,
    /// with a fresh account folder and app folder per test.
    /// </summary>
    public class EngineJobsTests : IDisposable
    {
        private readonly string root;
        private readonly string appPath;
        /// <summary>
        /// Passed as the exe path to every engine object these tests create.
        /// </summary>
        private readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string source;
        private const string User = "tester";

        public EngineJobsTests()
        {
            // A new root for each test instance, so account data never carries over from one test
            // to another.
            this.root = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            // appPath keeps a trailing separator, the form in which it is handed to the engine.
            this.appPath = Path.Combine(this.root, "app") + Path.DirectorySeparatorChar;
            this.source = Path.Combine(this.root, "src");
            Directory.CreateDirectory(this.appPath);
            Directory.CreateDirectory(this.source);
            // The variable is process-wide, so each new instance repoints it at its own account
            // folder.
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(this.root, "account"));
        }

        public void Dispose()
        {
            try { Directory.Delete(this.root, true); } catch (IOException) { }
        }

        private string SourceFile(string name, string content)
        {
            string path = Path.Combine(this.source, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// InitializeOpStruct fills the operation flags from opType, and the output, error and
        /// argument file names include opType so that operations within one test don't share files.
        /// filesFrom names a list inside IDTEMP, as the restore test writes it.
        /// </summary>
        private EVSAPIParameters Params(string opType, string sourcePath = "/", string destPath = "/", string filesFrom = "", string version = "")
        {
            EVSOperations ops = new EVSOperations(this.appPath, this.exePath, false);
            GlobalType.OperationTypes op = new GlobalType.OperationTypes();
            ops.InitializeOpStruct(opType, ref op);
            EVSAPIParameters p = new EVSAPIParameters();
            p.IntialiseEVSAPIParameters(new EVSGlobals(), op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), User, "secret", "term.txt", filesFrom,
                sourcePath, "OutputFile_" + opType + ".txt", "ErrorFile_" + opType + ".txt", "", "Args_" + opType + ".txt", destPath, "IDTEMP", "", version, "", 1, false,
                0, true, "", this.appPath, opType, false, "443", "", false, "", "", 0, false, "profile", false, false, false, false, false, "", false, false, false);
            return p;
        }

        private Backup BackupFiles(params string[] items)
        {
            Backup backup = new Backup();
            EVSAPIParameters p = this.Params("Backup");
            // Backs the given local paths up to the account root, and if StartBackup returns false
            // the test fails with the engine's error text.
            Assert.True(backup.StartBackup(new EVSOperations(this.appPath, this.exePath, false), p, items), p.sErrors);
            return backup;
        }

        private List<string> Run(EVSAPIParameters p)
        {
            List<string> records = new List<string>();
            EVSOperations ops = new EVSOperations(this.appPath, this.exePath, false);
            ops.AuthListOutputReceived += r => records.Add(r);
            // Records are added in the order they are raised, and a failed run fails the test with
            // sErrors.
            Assert.True(ops.EVS_API_EXECUTE(p, false), p.sErrors);
            return records;
        }

        /// <summary>
        /// Maps a local path to an account path: backslashes become slashes and leading slashes
        /// collapse to one, so C:\src\a.txt gives /C:/src/a.txt and /tmp/src stays /tmp/src.
        /// </summary>
        private string Account(string localPath)
        {
            return "/" + localPath.Replace('\\', '/').TrimStart('/');
        }

        [Fact]
        public void BackupSendsEveryFileOfTheSet()
        {
            Backup backup = this.BackupFiles(this.SourceFile("a.txt", "alpha"), this.SourceFile("b.txt", "bravo!"));
            // The 5 bytes of "alpha" plus the 6 of "bravo!" give 11.
            Assert.Equal(11, backup.TotBackedupSize);
            Assert.Empty(backup.MissingItems);
        }

        [Fact]
        public void ListShowsWhatWasBackedUp()
        {
            this.BackupFiles(this.SourceFile("a.txt", "alpha"), this.SourceFile("b.txt", "bravo"));
            List<string> records = this.Run(this.Params("authlist", this.Account(this.source)));
            Assert.Equal(2, records.Count);
            Assert.Contains(records, r => r.Contains("fname=\"a.txt\"") && r.Contains("restype=\"F\"") && r.Contains("size=\"5\""));
            Assert.Contains(records, r => r.Contains("fname=\"b.txt\""));
        }

        [Fact]
        public void RestoreWritesTheFileIntactToAnotherFolder()
        {
            this.BackupFiles(this.SourceFile("doc.txt", "content to keep\nline 2"));
            string target = Path.Combine(this.root, "restored");
            // The restore list is read from IDTEMP under the app folder and names each file
            // relative to the source path given below.
            Directory.CreateDirectory(Path.Combine(this.appPath, "IDTEMP"));
            File.WriteAllText(Path.Combine(this.appPath, "IDTEMP", "Restore_list.txt"), "doc.txt\n");
            this.Run(this.Params("Restore", this.Account(this.source), target, "Restore_list.txt"));
            Assert.Equal("content to keep\nline 2", File.ReadAllText(Path.Combine(target, "doc.txt")));
        }

        [Fact]
        public void TwoBackupsOfAChangedFileGiveTwoVersions()
        {
            string file = this.SourceFile("v.txt", "first");
            this.BackupFiles(file);
            File.WriteAllText(file, "second one");
            this.BackupFiles(file);
            List<string> versions = this.Run(this.Params("versions", this.Account(file)));
            Assert.Equal(2, versions.Count);
            // Versions come oldest first: version 1 is "first" at 5 bytes and version 2 is "second
            // one" at 10 bytes.
            Assert.Contains("ver=\"1\" size=\"5\"", versions[0]);
            Assert.Contains("ver=\"2\" size=\"10\"", versions[1]);
        }

        [Fact]
        public void SearchFindsFilesByName()
        {
            this.BackupFiles(this.SourceFile("report-2024.doc", "r"), this.SourceFile("notes.txt", "n"));
            // The search operation takes its search term in the source path slot.
            List<string> found = this.Run(this.Params("search", "/report"));
            Assert.Single(found, r => r.Contains("restype=\"F\""));
            Assert.Contains("report-2024.doc\"", found[0]);
        }

        [Fact]
        public void QuotaCountsWhatWasBackedUp()
        {
            this.BackupFiles(this.SourceFile("q.bin", new string('x', 1000)));
            EVSAPIParameters p = this.Params("getquota");
            this.Run(p);
            // getquota reports through its output file in IDTEMP, which is read directly here.
            string output = File.ReadAllText(Path.Combine(this.appPath, "IDTEMP", p.sOutputFile));
            Assert.Contains("message=\"SUCCESS\"", output);
            // The 1000 'x' characters in q.bin make the used quota 1000.
            Assert.Contains("usedquota=\"1000\"", output);
        }

        [Fact]
        public void MissingFileInBackupSetIsSkippedAndReported()
        {
            string missing = Path.Combine(this.source, "gone.txt");
            Backup backup = this.BackupFiles(this.SourceFile("here.txt", "here"), missing);
            Assert.Equal(new[] { missing }, backup.MissingItems);
            // Only the 4 bytes of here.txt are counted toward the total.
            Assert.Equal(4, backup.TotBackedupSize);
        }

        /// <summary>
        /// Writes the set as one path per line in IBCOMMON\&lt;user&gt;\&lt;set&gt;.txt, along with
        /// &lt;user&gt;.txt holding the password as UTF-16.
        /// </summary>
        private void WriteSet(string setName, params string[] items)
        {
            string userDir = Path.Combine(this.appPath, "IBCOMMON", User);
            Directory.CreateDirectory(userDir);
            File.WriteAllLines(Path.Combine(userDir, setName + ".txt"), items);
            File.WriteAllText(Path.Combine(userDir, User + ".txt"), "secret", System.Text.Encoding.Unicode);
        }

        /// <summary>
        /// Saves a daily schedule whose next run is formatted with SCH_TIME_FORMAT in the invariant
        /// culture, the same form the assertions below compare against.
        /// </summary>
        private void Schedule(string setName, DateTime next)
        {
            new SchBackup(this.appPath, this.exePath).WriteSchData(new GlobalType.Scheduledval
            {
                BackupsetName = setName,
                ScheduledForDay = "Daily",
                Nexttransfer = next.ToString(SchBackup.SCH_TIME_FORMAT, CultureInfo.InvariantCulture)
            }, User, false, false, true);
        }

        [Fact]
        public void DueScheduledSetRunsAndNotDueSetDoesNot()
        {
            this.WriteSet("Due", this.SourceFile("due.txt", "due"));
            this.WriteSet("Later", this.SourceFile("later.txt", "later"));
            // Five minutes in the past is already due, while three hours ahead is not.
            DateTime past = DateTime.Now.AddMinutes(-5);
            this.Schedule("Due", past);
            this.Schedule("Later", DateTime.Now.AddHours(3));

            SchBackup service = new SchBackup(this.appPath, this.exePath);
            GlobalType.Scheduledval due = default(GlobalType.Scheduledval);
            int status = 0;
            Assert.True(service.LoadSchData(ref due, false, false, false, ref status));
            Assert.Equal("Due", due.BackupsetName);
            service.ExecuteSchBackup("Service", "", "backup", 100, false);
            Assert.True(service.LastSchBackupRanToEnd);
            // After the run the due set's next run has moved a day ahead, so no schedule is due
            // any more.
            Assert.False(service.LoadSchData(ref due, false, false, false, ref status));

            List<string> listed = this.Run(this.Params("authlist", this.Account(this.source)));
            Assert.Single(listed);
            Assert.Contains("fname=\"due.txt\"", listed[0]);

            List<GlobalType.Scheduledval> schedules = new List<GlobalType.Scheduledval>();
            new SchBackup(this.appPath, this.exePath, ref schedules);
            // A daily schedule advances one day from its previous next-run time, not from now, so
            // the expected value is past plus one day.
            Assert.Equal(past.AddDays(1).ToString(SchBackup.SCH_TIME_FORMAT, CultureInfo.InvariantCulture), schedules.Single(s => s.BackupsetName == "Due").Nexttransfer);

            string next = "", days = "", set = "", profile = "";
            bool immediate = false;
            // With Due moved a day out, the next schedule to come up is Later, three hours away.
            new IDComponent.Scheduler.Scheduler(this.appPath).GetImmediateSchedulerData(User, new Util(this.appPath, this.exePath), "IBCOMMON", ref next, ref days, ref set, ref profile, ref immediate);
            Assert.Equal("Later", set);
        }

        [Fact]
        public void ArchiveCleanupRemovesFilesGoneFromComputerWithinItsShare()
        {
            // Creates the user folder and the password file along with an empty set.
            this.WriteSet("Any");
            string gone = this.SourceFile("old.txt", "o"), made = Path.Combine(this.appPath, "IDTEMP", "Exchange", "MailboxDB1.edb");
            Directory.CreateDirectory(Path.GetDirectoryName(made));
            File.WriteAllText(made, "db");
            // Four files go up in one backup; old.txt is then deleted locally, and the .edb's
            // IDTEMP folder is removed below.
            this.BackupFiles(gone, made, this.SourceFile("keep1.txt", "k"), this.SourceFile("keep2.txt", "k"));
            File.Delete(gone);
            // an earlier online server backup, uploaded from the service's IDTEMP\<set type>, which is emptied before each job
            Directory.Delete(Path.GetDirectoryName(made), true);
            // an AI assistant's uploads, in the device's "AI/Claude" folder as its Backup Now and the scheduler send them
            AiAssistantProviderBootstrapper.RegisterAll();
            string aiKept = this.SourceFile("settings.json", "{}"), aiGone = this.SourceFile("history.jsonl", "h");
            EVSAPIParameters ai = this.Params("Backup", destPath: "/D1/AI/Claude");
            Assert.True(new Backup().StartBackup(new EVSOperations(this.appPath, this.exePath, false), ai, new[] { aiKept, aiGone }), ai.sErrors);
            File.Delete(aiGone);
            Util util = new Util(this.appPath, this.exePath);
            string userFolder = Path.Combine(this.appPath, "IBCOMMON", User) + Path.DirectorySeparatorChar;
            util.WriteUserProfile(userFolder, util.IBWINSERVERINI, util.ELMERAIDRIVE, "ServerRoot", "D1");
            // an ordinary backup of a local "AI/Claude" folder one level below the root (as C:\AI\Claude, uploaded as /C/AI/Claude)
            string own = Path.Combine(Path.GetPathRoot(this.root), this.root.Split(Path.DirectorySeparatorChar)[1], "AI", "Claude", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(own);
            string ownKept = Path.Combine(own, "keep.txt");
            File.WriteAllText(ownKept, "k");
            this.BackupFiles(ownKept);
            util.WriteUserProfile(userFolder, util.IBWINSERVERINI, util.ELMERAIDRIVE, "AUTOARCHIVE", "1");
            util.WriteUserProfile(userFolder, util.IBWINSERVERINI, util.ELMERAIDRIVE, "ARCHIVEPER", "10");
            ArchiveCleanup cleanup = new ArchiveCleanup(this.appPath, this.exePath, "1");

            cleanup.AutoArchiveCleanup("brimerel");
            Assert.Equal(3, this.Run(this.Params("authlist", this.Account(this.source))).Count);

            // The two cleanup runs differ only in ARCHIVEPER, 10 and then 60, and in the cleared
            // LASTARCHIVE; only the second run drops old.txt.
            util.WriteUserProfile(userFolder, util.IBWINSERVERINI, util.ELMERAIDRIVE, "ARCHIVEPER", "60");
            util.WriteUserProfile(userFolder, util.IBWINSERVERINI, util.ELMERAIDRIVE, "LASTARCHIVE", "");
            cleanup.AutoArchiveCleanup("brimerel");
            List<string> left = this.Run(this.Params("authlist", this.Account(this.source)));
            Assert.Equal(2, left.Count);
            Assert.DoesNotContain(left, r => r.Contains("old.txt"));
            // Outside the source folder, the deleted .edb is kept, history.jsonl under
            // /D1/AI/Claude is removed while settings.json stays, and the ordinary /AI/Claude
            // backup is left untouched.
            Assert.Single(this.Run(this.Params("authlist", this.Account(Path.GetDirectoryName(made)))));
            Assert.Contains("settings.json", Assert.Single(this.Run(this.Params("authlist", "/D1/AI/Claude" + this.Account(this.source)))));
            Assert.Contains("keep.txt", Assert.Single(this.Run(this.Params("authlist", this.Account(own)))));
            Directory.Delete(own, true);
        }

        [Fact]
        public void LocalIndexRebuiltFromAccountFindsBackedUpFile()
        {
            this.WriteSet("Any");
            this.BackupFiles(this.SourceFile("indexed.txt", "i"), this.SourceFile("other.txt", "o"));
            DbReplicationManager.ManagerObj.AppPath = this.appPath;
            DbReplicationManager.ManagerObj.ExePath = this.exePath;
            // AppPath and ExePath are set on the shared ManagerObj first, and DBReset then
            // rebuilds the local index from the account contents.
            DbReplicationManager.ManagerObj.PerformOperation(ServerDbOperations.DBReset);

            string output = Path.Combine(this.root, "found.txt");
            // Searches the rebuilt index for 'index*' and writes the matching account paths to
            // found.txt, one per line, where only indexed.txt matches.
            EVSLDBOPerations.GetLDBObject(this.appPath, this.exePath, User).DB_GetDatabaseOperations(this.appPath, User, "/", "term.txt", "IDTEMP", output, "\"'index*'\"", "search", "", new GlobalType.SearchMethods());
            Assert.Equal(new[] { this.Account(Path.Combine(this.source, "indexed.txt")) }, File.ReadAllLines(output));
        }
    }
}
