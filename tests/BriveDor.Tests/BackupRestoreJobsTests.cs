/*
 * Drives backup, pause, stop, restore, search, version, delete and reindex jobs as the application
 * sends them, through the service's ApplicationCommandRunner joined to the shared TCPIP service.
 * Each test gets a fresh temp root, an app folder beneath it and an account root set through an
 * environment variable; Dispose undoes the joins, clears the user's pause and deletes the root.
 * BackedUp writes files straight into the account with Backup.StartBackup. BackupNow, Restore and
 * Engine go through ExecuteThread and the service, collecting progress or records from client
 * events filtered to the test user and waiting for the completed message with Poll.Await. Parallel
 * test runs are turned off for the assembly, and these tests share the service, the progress panel
 * and the user's profile.
 */
extern alias app;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Client.ClientEVSOperations;
using GlobalOperation = Client.Utility.GlobalOperation;
using AttributeDetails = BriveDor.ViewModels.Utility.AttributeDetails;
using BriveDor.ViewModels.Backup;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using IDComponent;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;
using static Poll;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriveDor.Tests
{
    /// <summary>
    /// Backup now, pause, stop and restore as the main application sends them (ExecuteThread.BackupThread,
    /// BackupGridViewModel, RestoreGridViewModel.RestoreNow), run by the service's own job runner
    /// (ApplicationCommandRunner, joined as IDBgLauncher.CreateClient joins it) through the engine
    /// stand-in; the application parses the progress with ProgressParser.
    /// </summary>
    public class BackupRestoreJobsTests : IDisposable
    {
        private const string User = "dave";
        /// <summary>
        /// A new GUID-named folder per test instance keeps each test's files and account apart;
        /// Dispose removes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "brivedor-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string appPath;
        private readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly BrimeRel.ApplicationCommandRunner runner;

        public BackupRestoreJobsTests()
        {
            // The service (TCPIP on a free port) is started once, by the other test class.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            // appPath ends with a separator so relative names can be appended to it directly.
            appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(appPath);
            // Backed-up files land under account/<user>/data here, as the pause test's inAccount
            // path shows.
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            // The runner works from the real app data path, not appPath; its Run takes the job
            // commands and its OnClientRequest the other requests.
            runner = new BrimeRel.ApplicationCommandRunner(Util.GetAppDataPath(), exePath);
            TCPIP.Instance.ApplicationCommandProcessor = runner.Run;
            TCPIP.Instance.MessageReceived += runner.OnClientRequest;
        }

        public void Dispose()
        {
            TCPIP.Instance.MessageReceived -= runner.OnClientRequest;
            TCPIP.Instance.ApplicationCommandProcessor = null;
            // Clearing the pause keeps a test that ended while paused from holding the next test's
            // backup.
            EVSOperations.SetPaused(User, false);
            // A root that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        private EVSAPIParameters Params(string opType, GlobalType.StructParams sp, string profile, string source, string dest, string filesFrom, string version)
        {
            // EVSOperations fills the operation struct for opType before it is handed on with the
            // other values by position.
            GlobalType.OperationTypes op = new GlobalType.OperationTypes();
            new EVSOperations(sp.sAppDataPath, exePath, false).InitializeOpStruct(opType, ref op);
            EVSAPIParameters p = new EVSAPIParameters();
            // File names follow opType, e.g. "Backup" gives OutputFile_Backup.txt,
            // ErrorFile_Backup.txt and Args_Backup.txt; a null profile is passed as empty, with
            // port "443" and temp folder IDTEMP.
            p.IntialiseEVSAPIParameters(new EVSGlobals(), op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), sp.sUsername, sp.sPassword, "term.txt", filesFrom,
                source, "OutputFile_" + opType + ".txt", "ErrorFile_" + opType + ".txt", "", "Args_" + opType + ".txt", dest, "IDTEMP", "", version, "", 1, false,
                0, true, "", sp.sAppDataPath, opType, false, "443", "", false, "", "", 0, false, profile ?? string.Empty, false, false, false, false, false, "", false, false, false);
            return p;
        }

        /// <summary>Backs up the set file through ExecuteThread (as BackupGridViewModel.BackupNow does) and waits for its result; returns the parsed progress.</summary>
        private List<AttributeDetails> BackupNow(string setFile, out BackupRestoreResult completed, out TaskResults executed)
        {
            var parsed = new List<AttributeDetails>();
            BackupRestoreResult done = null;
            // The service's events are shared across users, so messages for any other user are
            // ignored.
            EventHandler<ProgressResponse> onProgress = (s, e) =>
            {
                if (e.UserName != User)
                    return;
                // Contents are split on "::" before parsing; the parsed entry may be null, as the
                // last test shows.
                lock (parsed) parsed.Add(ProgressParser.GetAttributeDetailsFromXml(e.Contents.Split(new[] { "::" }, StringSplitOptions.None), "backup"));
                // As BackupViewModel.BackupProgressResponseReceived hands it to the backup panel.
                ProgressViewModel.Instance.ProgressReceived(e);
            };
            // done is set on a client thread and polled by Await on the test thread.
            EventHandler<BackupRestoreResult> onDone = (s, e) => { if (e.UserName == User) done = e; };
            TCPClientOperations.Instance.BackupProgressResponseReceived += onProgress;
            TCPClientOperations.Instance.BackupCompletedMessageReceived += onDone;
            try
            {
                // Mirrors the app's backup operation, with logs and app files kept under appPath.
                var op = new GlobalOperation { OpType = "Backup", OpName = "backup", sUsername = User, sPassword = "secret", sBkpsetFile = setFile, sLocalTemp = "IDTEMP" };
                op.sAppPath = op.sLogPath = appPath;
                // ThreadInterfaceAsync runs on the thread pool and .Result blocks until it
                // returns; the completed message may arrive later, hence the wait that follows.
                executed = Task.Run(() => new ExecuteThread().ThreadInterfaceAsync(op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail())).Result;
                completed = Await(() => done);
                Assert.NotNull(completed);
                // A copy is returned under the lock, since the handler stays attached until
                // finally runs.
                lock (parsed) return parsed.ToList();
            }
            finally
            {
                // Unhooking in finally keeps one test's handlers from seeing the next test's
                // messages.
                TCPClientOperations.Instance.BackupProgressResponseReceived -= onProgress;
                TCPClientOperations.Instance.BackupCompletedMessageReceived -= onDone;
            }
        }

        [Fact]
        public void BackupNowRunsTheSetThroughTheEngineAndItsProgressIsParsed()
        {
            string file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "quarterly numbers");
            string setFile = Path.Combine(root, "DefaultBackupSet.txt");
            File.WriteAllLines(setFile, new[] { file });

            // One file gives one progress message, and its transfer total, 17, is the byte length
            // of "quarterly numbers".
            List<AttributeDetails> parsed = BackupNow(setFile, out BackupRestoreResult completed, out TaskResults executed);
            Assert.True(executed.isExecuted, executed.errors);
            Assert.False(completed.Result, completed.Errors);
            Assert.Equal("DefaultBackupSet", completed.BackupSetName);
            AttributeDetails progress = Assert.Single(parsed);
            Assert.NotNull(progress);
            Assert.Equal(17, progress.FileTotalTransferRate);
            Assert.Equal("DefaultBackupSet", progress.fBackUpsetName);
            Assert.EndsWith("report.txt", progress.FileName);
            // The progress panel, fed through onProgress, ends at 100%.
            Assert.Equal("100%", ProgressViewModel.Instance.ProgressPercentage);
        }

        [Fact]
        public void BackupOfAnEmptySelectionIsRefused()
        {
            string setFile = Path.Combine(root, "DefaultBackupSet.txt");
            // An empty set file is refused: no progress, isExecuted false, and a failed result
            // carrying its reason.
            File.WriteAllLines(setFile, new string[0]);

            Assert.Empty(BackupNow(setFile, out BackupRestoreResult completed, out TaskResults executed));
            Assert.False(executed.isExecuted);
            Assert.True(completed.Result);
            Assert.Equal("No items to back up", completed.Errors);
        }

        [Fact]
        public void PauseHoldsTheRunningBackupResumeLetsItEndAndStopEndsIt()
        {
            string file = Path.Combine(root, "held.txt");
            File.WriteAllText(file, "held back");
            string setFile = Path.Combine(root, "DefaultBackupSet.txt");
            File.WriteAllLines(setFile, new[] { file });
            // The account copy repeats the file's absolute path under account/User/data; the
            // leading '/' is trimmed so Path.Combine keeps the earlier parts.
            string inAccount = Path.Combine(root, "account", User, "data", file.TrimStart('/'));
            // As BackupViewModel.PauseCommandReceived hands the service's answer to the progress panel.
            EventHandler<bool> onPause = (s, e) => ProgressViewModel.Instance.PauseCommandExecute(e);
            TCPClientOperations.Instance.PauseCommandReceived += onPause;
            try
            {
                ProgressViewModel.Instance.StartTimer();
                // As BackupGridViewModel pauses and resumes a backup.
                TCPClientOperations.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, User, "1"));
                // Await needs a non-null value, so the lambda returns the handler once the panel
                // reports the pause.
                Assert.NotNull(Await(() => ProgressViewModel.Instance.IsBackupPaused ? onPause : null));
                BackupRestoreResult completed = null;
                // BackupNow blocks until completion, so it runs in a task while the test checks
                // that nothing happens during the pause.
                Task run = Task.Run(() => BackupNow(setFile, out completed, out TaskResults _));
                // After 1.5 seconds the paused run has neither finished nor put the file into the
                // account.
                Thread.Sleep(1500);
                Assert.False(run.IsCompleted);
                Assert.False(File.Exists(inAccount));
                // "0" resumes the backup; the run then completes with success and the file appears
                // in the account.
                TCPClientOperations.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, User, "0"));
                run.Wait();
                Assert.False(completed.Result, completed.Errors);
                Assert.True(File.Exists(inAccount));
                Assert.False(ProgressViewModel.Instance.IsBackupPaused);

                // Held again, the panel's stop (terminate file and service) ends it.
                File.WriteAllText(file, "changed since");
                // The second run is paused before it starts, with the file changed so that any
                // upload would show.
                TCPClientOperations.Instance.SendMessage(new PauseCommand(PauseType.PauseBackup, User, "1"));
                Assert.NotNull(Await(() => ProgressViewModel.Instance.IsBackupPaused ? onPause : null));
                run = Task.Run(() => BackupNow(setFile, out completed, out TaskResults _));
                Thread.Sleep(1000);
                Util util = new Util();
                // The shared profile's UserName is set to User before the panel's stop.
                util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", User);
                ProgressViewModel.Instance.StopProgressCommandExecute(null);
                run.Wait();
                // The stopped run reports failure and the account still holds the first run's
                // content, so the changed file was never uploaded.
                Assert.True(completed.Result);
                Assert.Equal("held back", File.ReadAllText(inAccount));
            }
            finally
            {
                TCPClientOperations.Instance.PauseCommandReceived -= onPause;
            }
        }

        /// <summary>
        /// Writes the file into the account directly with Backup.StartBackup, source and
        /// destination "/", without going through the service.
        /// </summary>
        private void BackedUp(string file)
        {
            var sp = new GlobalType.StructParams { sUsername = User, sPassword = "secret", sAppDataPath = appPath };
            Backup backup = new Backup();
            Assert.True(backup.StartBackup(new EVSOperations(appPath, exePath, false), Params("Backup", sp, "", "/", "/", "", ""), new[] { file }), backup.sErrors);
        }

        /// <summary>Restores through ExecuteThread as RestoreGridViewModel.RestoreNow does and waits for its result; returns the parsed progress.</summary>
        private List<AttributeDetails> Restore(string line, string destination, bool original, string version, bool trash = false)
        {
            // The restore list holds the line as given; a caller can pack several entries into it
            // with newlines, as the file-and-folder test does.
            string list = Path.Combine(root, "ListViewRestoreSet.txt");
            File.WriteAllLines(list, new[] { line });
            var parsed = new List<AttributeDetails>();
            BackupRestoreResult completed = null;
            EventHandler<ProgressResponse> onProgress = (s, e) =>
            {
                if (e.UserName == User)
                    lock (parsed) parsed.Add(ProgressParser.GetAttributeDetailsFromXml(e.Contents.Split(new[] { "::" }, StringSplitOptions.None), "restore"));
            };
            EventHandler<BackupRestoreResult> onDone = (s, e) => { if (e.UserName == User) completed = e; };
            TCPClientOperations.Instance.RestoreProgressResponseReceived += onProgress;
            TCPClientOperations.Instance.RestoreCompletedMessageReceived += onDone;
            try
            {
                // As RestoreGridViewModel.RestoreNow: stop the other job, then restore through ExecuteThread.
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(User, false, "0"));
                // original selects the file's own place as the target, version the version to
                // bring back, trash the trash copy.
                var op = new GlobalOperation { OpType = "Restore", OpName = "restore", sUsername = User, sPassword = "secret", sSourcePath = "/", sDestPath = destination,
                    org_loc_restore = original, sRestoreVersion = version, isTrashRestore = trash, sBkpsetFile = list, sLocalTemp = "IDTEMP" };
                op.sAppPath = op.sLogPath = appPath;
                // Unlike BackupNow, this fails at once if the job did not execute, then waits for
                // the completed message.
                TaskResults executed = Task.Run(() => new ExecuteThread().ThreadInterfaceAsync(op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), true)).Result;
                Assert.True(executed.isExecuted, executed.errors);
                Assert.NotNull(Await(() => completed));
                Assert.False(completed.Result, completed.Errors);
                lock (parsed) return parsed.ToList();
            }
            finally
            {
                TCPClientOperations.Instance.RestoreProgressResponseReceived -= onProgress;
                TCPClientOperations.Instance.RestoreCompletedMessageReceived -= onDone;
            }
        }

        [Fact]
        public void RestoreAsTheAppSendsItBringsAFileToAnotherFolderAndBackToItsOriginalPlace()
        {
            string folder = Path.Combine(root, "docs");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "letter.txt");
            File.WriteAllText(file, "dear reader");
            BackedUp(file);

            // As RestoreGridViewModel: a file is "path:size:wlib:time", the current version "0".
            string other = Path.Combine(root, "restored");
            // "dear reader" is 11 bytes, hence ":11"; with original false the file lands under
            // other along its full path, with the leading '/' trimmed.
            List<AttributeDetails> progress = Restore(file + ":11:0:1700000000", other, false, "0");
            Assert.Equal("dear reader", File.ReadAllText(Path.Combine(other, file.TrimStart('/'))));
            // One file gives exactly one progress message.
            Assert.EndsWith("letter.txt", Assert.Single(progress).FileName);

            File.Delete(file);
            // With the local copy deleted, original true writes the file back to its own path.
            Restore(file + ":11:0:1700000000", other, true, "0");
            Assert.Equal("dear reader", File.ReadAllText(file));
        }

        [Fact]
        public void RestoreStartedElsewhereLeavesTheRestoreScreenAbleToStartItsOwn()
        {
            string file = Path.Combine(root, "elsewhere.txt");
            File.WriteAllText(file, "ai");
            BackedUp(file);
            // The restore screen listens from its construction (TCPWork, its last step, which the WPF
            // types of RestoreViewModelService keep it from reaching under Mono).
            var screen = new app::BriveDor.ViewModels.Restore.RestoreCommonGrid(new Util(appPath, exePath), null, app::BriveDor.ViewModels.Utility.AuthListType.OnlineTreeview);
            // TCPWork is non-public and invoked by reflection so that the screen starts listening.
            screen.GetType().GetMethod("TCPWork", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(screen, null);

            // As an AI screen restores: through ExecuteThread, the restore screen's flag left false.
            Assert.NotEmpty(Restore(file + ":2:0:1700000000", Path.Combine(root, "ai"), false, "0"));
            // Its Restore Now starts a restore (an empty percentage) instead of only showing the panel.
            Assert.True(string.IsNullOrEmpty(screen.ProgressPercentage) && !screen.IsProgressBarVisible);
        }

        [Fact]
        public void RestoreFromTheTrashBringsADeletedFileBack()
        {
            string folder = Path.Combine(root, "bin");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "draft.txt");
            File.WriteAllText(file, "undo me");
            BackedUp(file);
            // The delete takes its item names from IDTEMP\Delete_list.txt under appPath; Engine
            // then moves draft.txt into the account's trash.
            Directory.CreateDirectory(Path.Combine(appPath, "IDTEMP"));
            File.WriteAllLines(Path.Combine(appPath, "IDTEMP", "Delete_list.txt"), new[] { "draft.txt" });
            Engine("delete", "/" + folder.TrimStart('/'), new GlobalType.SearchMethods(), "Delete_list.txt");
            // The local file is removed so that only the trash restore can bring it back.
            File.Delete(file);

            // As the trash screen lists a file: "path:size".
            Restore(file + ":7", Path.Combine(root, "elsewhere"), true, "0", true);
            // The trash restore, asked with original true, has written the 7 bytes of "undo me"
            // back to the file's own path.
            Assert.Equal("undo me", File.ReadAllText(file));
        }

        [Fact]
        public void RestoreOfAFileAndAFolderCountsTheFolderFilesInItsTotals()
        {
            string file = Path.Combine(root, "note.txt");
            File.WriteAllText(file, "four");
            string folder = Path.Combine(root, "album");
            Directory.CreateDirectory(folder);
            // Three 1000-byte files in the folder, beside the 4-byte note.
            for (int i = 0; i < 3; i++)
                File.WriteAllText(Path.Combine(folder, i + ".jpg"), new string('x', 1000));
            BackedUp(file);
            BackedUp(folder);

            // As RestoreGridViewModel lists them: the file "path:size:wlib:time", the folder its path alone.
            List<AttributeDetails> progress = Restore(file + ":4:0:1700000000" + Environment.NewLine + folder, Path.Combine(root, "restored"), false, "0");
            // Every progress message carries the same total, 4 + 3 × 1000 = 3004 bytes, so the
            // folder's files count in it.
            Assert.All(progress, p => Assert.Equal(3004, p.FileTotalTransferRate));
            // Four messages for the four files, with percentages 0, 33, 66 and 100 in that order.
            Assert.Equal(new[] { "0", "33", "66", "100" }, progress.Select(p => p.FileTotalPercentage));
        }

        /// <summary>Runs an engine operation of the signed-in user through ExecuteThread (as RestoreSearch, VersionHistory and the delete do) and returns its records.</summary>
        private List<string> Engine(string opType, string sourcePath, GlobalType.SearchMethods search, string filesFrom = "")
        {
            // The user and password are set on CurrentUserData before each run.
            CurrentUserData.Username = User;
            CurrentUserData.Password = "secret";
            // Log, args and terminate file names follow opType, e.g. "search" gives
            // OutputFile_search.txt; one retry is allowed.
            var op = new GlobalOperation { OpType = opType, OpName = opType, sUsername = User, sSourcePath = sourcePath, sDestPath = "/", sFilesFrom = filesFrom, sLocalTemp = "IDTEMP",
                sOutputLog = "OutputFile_" + opType + ".txt", sErrorLog = "ErrorFile_" + opType + ".txt", sArgsFile = "Args_" + opType + ".txt", sTerminateFile = "term_" + opType + ".txt", nTotRetryCount = 1 };
            op.sAppPath = op.sLogPath = appPath;
            var records = new List<string>();
            ExecuteThread thread = new ExecuteThread();
            // Records come through AuthListOutputReceived from the task's thread, so the list is
            // locked on both sides.
            thread.AuthListOutputReceived += r => { lock (records) records.Add(r); };
            TaskResults executed = Task.Run(() => thread.ThreadInterfaceAsync(op, search, new GlobalType.RenameDetail())).Result;
            Assert.True(executed.isExecuted, executed.errors);
            lock (records) return records.ToList();
        }

        [Fact]
        public void SearchFindsAFileAndAnOlderVersionOfItIsRestored()
        {
            string folder = Path.Combine(root, "work");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "plan.txt");
            File.WriteAllText(file, "first draft");
            BackedUp(file);
            File.WriteAllText(file, "second draft, longer");
            BackedUp(file);

            // Of the search records exactly one must be the file, marked restype="F"; Single fails
            // on none or several.
            string found = Engine("search", "/plan", new GlobalType.SearchMethods()).Single(r => r.Contains("restype=\"F\""));
            // The account path is taken from that record's fname attribute.
            string accountPath = Regex.Match(found, "fname=\"([^\"]*)\"").Groups[1].Value;
            Assert.EndsWith("/work/plan.txt", accountPath);
            List<string> versions = Engine("versions", accountPath, new GlobalType.SearchMethods());
            // Version 1 is the first backup: "first draft" is 11 bytes.
            Assert.Contains(versions, v => v.Contains("ver=\"1\" size=\"11\""));

            string other = Path.Combine(root, "v1");
            // Asking for version "1" restores the first draft under other.
            Restore(file + ":11:0:0", other, false, "1");
            Assert.Equal("first draft", File.ReadAllText(Path.Combine(other, file.TrimStart('/'))));
        }

        [Fact]
        public void DeleteMovesAFileToTrashAndDeleteInTrashRemovesIt()
        {
            string folder = Path.Combine(root, "old");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "memo.txt");
            File.WriteAllText(file, "obsolete");
            BackedUp(file);
            // Account paths use forward slashes and a single leading '/'.
            string account = "/" + folder.Replace('\\', '/').TrimStart('/');
            Directory.CreateDirectory(Path.Combine(appPath, "IDTEMP"));
            File.WriteAllLines(Path.Combine(appPath, "IDTEMP", "Delete_list.txt"), new[] { "memo.txt" });

            // Without Trash the delete moves memo.txt into the trash.
            Engine("delete", account, new GlobalType.SearchMethods(), "Delete_list.txt");
            // The file is gone from the live listing and listed exactly once in the trash.
            Assert.DoesNotContain(Engine("authlist", account, new GlobalType.SearchMethods()), r => r.Contains("memo.txt"));
            Assert.Single(Engine("authlist", account, new GlobalType.SearchMethods { Trash = true }), r => r.Contains("memo.txt"));

            // The same delete list, asked with Trash, removes the trash copy.
            Engine("delete", account, new GlobalType.SearchMethods { Trash = true }, "Delete_list.txt");
            Assert.DoesNotContain(Engine("authlist", account, new GlobalType.SearchMethods { Trash = true }), r => r.Contains("memo.txt"));
        }

        [Fact]
        public void RestoreTreeDeleteSendsTheRestoreSetPathsAndTheFileGoesToTrash()
        {
            // The restore tree hands Delete its restore-set entries ("path:size:wlib:time"); only the paths reach the engine.
            string folder = Path.Combine(root, "drop");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "note.txt");
            File.WriteAllText(file, "gone");
            BackedUp(file);
            string account = "/" + folder.Replace('\\', '/').TrimStart('/');
            string appData = Util.GetAppDataPath();
            var util = new Util(appData, exePath);
            // The shared profile's UserName is saved, replaced with User, and put back in finally.
            string previousUser = string.Empty;
            util.ReadUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref previousUser);
            util.WriteUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", User);
            try
            {
                CurrentUserData.Username = User;
                CurrentUserData.Password = "secret";
                // success stays null unless RestoreDeleteSuccessEvent fires, so a missing event
                // fails Assert.True.
                bool? success = null;
                var delete = new BriveDor.ViewModels.EVSOperations.Delete(null, AuthListType.OnlineTreeview);
                delete.RestoreDeleteSuccessEvent += ok => success = ok;
                // "gone" is 4 bytes, hence ":4" in the restore-set entry.
                Task.Run(() => delete.Delete_Function(new List<string> { account + "/note.txt:4:0:0" }, BriveDor.ViewModels.EVSOperations.DeleteType.RestoreDelete)).Wait();

                Assert.True(success);
                Assert.DoesNotContain(Engine("authlist", account, new GlobalType.SearchMethods()), r => r.Contains("note.txt"));
                Assert.Single(Engine("authlist", account, new GlobalType.SearchMethods { Trash = true }), r => r.Contains("note.txt"));
            }
            finally
            {
                util.WriteUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", previousUser);
            }
        }

        [Fact]
        public void ReindexThatTheEngineFailsReturnsWhenTheEngineEnds()
        {
            // The restore tree's reindex (WriteLog.DBRecreation) with no password held: the engine refuses the sign-in and sends no summary record.
            string appData = Util.GetAppDataPath();
            var util = new Util(appData, exePath);
            string previousUser = string.Empty;
            // The shared profile's UserName is swapped for User here too and put back in finally.
            util.ReadUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref previousUser);
            util.WriteUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", User);
            // The app's CurrentUserData.Password, reached by reflection, is saved so that finally
            // can restore it.
            var password = AIBackupJobTests.App.GetType("BriveDor.ViewModels.Utility.CurrentUserData").GetProperty("Password");
            object previousPassword = password.GetValue(null);
            try
            {
                password.SetValue(null, string.Empty);
                // Wait returns false after 30 seconds, so a reindex that never returns fails the
                // test instead of hanging it.
                Assert.True(Task.Run(() => new app::BriveDor.ViewModels.Utility.WriteLog().DBRecreation(string.Empty)).Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                password.SetValue(null, previousPassword);
                util.WriteUserProfile(appData + "IBCOMMON\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", previousUser);
            }
        }

        [Fact]
        public void ProgressWithoutTransferTotalIsDropped()
        {
            // long.Parse of the missing totrfsize throws, so a per-file message without it yields null.
            Assert.Null(ProgressParser.GetAttributeDetailsFromXml(new[] { "1", "<item desc=\"\" fname=\"a.txt\" size=\"3\" cumsize=\"3\"/>" }, "backup"));
        }
    }
}
