/*
 * Drives the service's jobs through its own classes: backup and restore through
 * ApplicationCommandRunner, an AI assistant profile set, the scheduler, the advanced command
 * monitor, remote settings and remote backup messages, the update check, the single-instance
 * mutex, the CDP watcher, trace trimming and TCP start-up. The ServiceAppFolder base supplies
 * root, appPath, exePath, util, User and Profile for a fresh folder per test. The constructor
 * points IDEVSUTIL_ACCOUNT_ROOT at root/account, giving each test an empty account store. Private
 * members are reached by reflection, and shared singletons such as TCPIP.Instance are put back in
 * finally blocks, so one test leaves no handler for the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using BrimeRel;
using BrimeRel.RemoteManage;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;
using RemoteManagement.RemoteManageUtil;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The service's jobs through its own classes, each with a fresh app folder and a fresh
    /// account folder of the engine stand-in.
    /// </summary>
    public class ServiceJobsTests : ServiceAppFolder
    {
        /// <summary>
        /// The argument is the prefix of the temporary root's folder name. The environment variable
        /// set below is process-wide and points at this test's root.
        /// </summary>
        public ServiceJobsTests() : base("brimerel-tests-")
        {
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
        }

        private string Common(string name)
        {
            return Path.Combine(appPath, "IBCOMMON", name);
        }

        /// <summary>A request of the main UI for the service's job runner, as the backup and restore screens send it.</summary>
        private BackupRestoreResult Run(ApplicationCommands command, GlobalType.StructParams sp, string job)
        {
            // sUsername is always overwritten with the test user, so callers leave it unset.
            sp.sUsername = User;
            return new ApplicationCommandRunner(appPath, exePath).Run(Profile, new ApplicationCommand("MAINUI", command, new CommandBuilder(sp).ToString(), 1, User, job));
        }

        /// <summary>The restore job of that name for what the user's restore set file listName (one line) names, into &lt;root&gt;/restored.</summary>
        private BackupRestoreResult Restore(string job, string listName, string line)
        {
            // The restore list lives in the user's IBCOMMON folder, written as UTF-16 with exactly
            // the one line given.
            string restoreList = Path.Combine(appPath, "IBCOMMON", User, listName + ".txt");
            File.WriteAllText(restoreList, line, Encoding.Unicode);
            return Run(ApplicationCommands.START_RESTORE, new GlobalType.StructParams { sBksetFile = restoreList, sDestination = Path.Combine(root, "restored"), sOpType = "Restore" }, job);
        }

        [Fact]
        public void BackupThenRestoreRequestedOverTcpAreCarriedOut()
        {
            string src = Path.Combine(root, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "doc.txt"), "keep me");
            string setFile = Path.Combine(appPath, "IBCOMMON", User, "set.txt");
            // A set file lists one source path per line; here it lists the single file.
            File.WriteAllText(setFile, Path.Combine(src, "doc.txt") + Environment.NewLine);

            // The job name passed last matches sBksetName, the profile's default set.
            BackupRestoreResult up = Run(ApplicationCommands.START_BACKUP, new GlobalType.StructParams { sBksetName = "Default BackupSet_" + Profile, sBksetFile = setFile, sOpType = "Backup" }, "Default BackupSet_" + Profile);
            Assert.False(up.Result, up.Errors);

            // The source folder is turned into the restore line's form. Backslashes become slashes
            // and leading slashes are trimmed before one is prefixed, so /tmp/x/src gives
            // "/tmp/x/src/doc.txt" and C:\t\src gives "/C:/t/src/doc.txt".
            BackupRestoreResult down = Restore("Restore", "RestoresetData", "/" + src.Replace('\\', '/').TrimStart('/') + "/doc.txt");
            Assert.False(down.Result, down.Errors);
            // The search is recursive because the restored copy may sit under subfolders rebuilt
            // from the original path.
            Assert.Contains(Directory.GetFiles(Path.Combine(root, "restored"), "doc.txt", SearchOption.AllDirectories), f => File.ReadAllText(f) == "keep me");
        }

        [Fact]
        public void BackupAndRestoreOfAnAIAssistantProfileGoThroughItsFolder()
        {
            // The assistant providers are registered before any job runs, since the job below
            // names an AI set.
            AiAssistantProviderBootstrapper.RegisterAll();
            // The profile folder sits under root/.claude, named after the profile.
            string folder = Path.Combine(root, ".claude", Profile);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "settings.json"), "{}");
            string setFile = Path.Combine(appPath, "IBCOMMON", User, "aiset.txt");
            File.WriteAllText(setFile, Path.Combine(folder, "settings.json") + Environment.NewLine);
            // As the assistant's backup screen: the destination is the device's "AI/Claude" folder.
            BackupRestoreResult up = Run(ApplicationCommands.START_BACKUP, new GlobalType.StructParams { sBksetName = "IDAIClaudeBkset", sBksetFile = setFile, sDestination = "/D1/AI/Claude", sOpType = "Backup" }, "IDAIClaudeBkset");
            Assert.False(up.Result, up.Errors);
            Assert.True(up.IsAIOperation);

            // As the assistant's restore screen: the profile folder under that folder, in its own restore set file.
            BackupRestoreResult down = Restore("AIRestoreSet_Claude", "AIRestoreSet_Claude", "/D1/AI/Claude/" + folder.Replace('\\', '/').TrimStart('/') + "/");
            Assert.False(down.Result, down.Errors);
            Assert.True(down.IsAIOperation);
            Assert.Contains(Directory.GetFiles(Path.Combine(root, "restored"), "settings.json", SearchOption.AllDirectories), f => File.ReadAllText(f) == "{}");
        }

        [Fact]
        public void DisabledSchedulerRunsNoDueJobAndAScheduledRunRecordsItsSession()
        {
            string setName = "Default BackupSet_" + Profile;
            string src = Path.Combine(root, "daily");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "a.txt"), "one");
            // The set file's name comes from GetBackupsetFilename plus ".txt", and it lists the
            // folder so everything inside is backed up.
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", User, util.GetBackupsetFilename(setName, User, false) + ".txt"), src + Environment.NewLine);
            IDComponent.Scheduler.SchBackup sch = new IDComponent.Scheduler.SchBackup(appPath, exePath);
            // IMMEDIATE, with a next transfer of now in SCH_TIME_FORMAT and the invariant culture,
            // makes the entry due at once.
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = setName, ProfileUser = Profile, ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE,
                Nexttransfer = DateTime.Now.ToString(IDComponent.Scheduler.SchBackup.SCH_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture) }, User, false, false, false);
            GlobalType.Scheduledval due = new GlobalType.Scheduledval();
            int status = 0;
            // As the tray's "Disable all scheduled jobs".
            util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "DisableAllSchdulers", "1");
            Assert.False(sch.LoadSchData(ref due, false, false, false, ref status));
            util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "DisableAllSchdulers", "0");
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));

            // A stop left by the tray (sch_term.txt) does not end the next run.
            File.WriteAllText(Path.Combine(appPath, "sch_term.txt"), "3");
            sch.ExecuteSchBackup("Service", Profile, "backup", 100, false);
            Assert.Equal(string.Empty, sch.LastBackup.sErrors);
            // The session record is an XML file whose transferred attribute counts the files sent:
            // one, a.txt.
            Assert.Equal("1", System.Xml.Linq.XElement.Load(sch.LastSessionFile).Attribute("transferred").Value);

            // A run whose set file is gone fails and names no session record (the service's result takes LastSessionFile).
            File.Delete(Path.Combine(appPath, "IBCOMMON", User, util.GetBackupsetFilename(setName, User, false) + ".txt"));
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = setName, ProfileUser = Profile, ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE,
                Nexttransfer = DateTime.Now.ToString(IDComponent.Scheduler.SchBackup.SCH_TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture) }, User, false, false, false);
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));
            sch.ExecuteSchBackup("Service", Profile, "backup", 100, false);
            Assert.StartsWith("Backup set file not found", sch.LastBackup.sErrors);
            Assert.Null(sch.LastSessionFile);
        }

        [Fact]
        public void BackupRequestForAMissingSetFileFails()
        {
            // Result true signals a failed job here, the reverse of the success checks above.
            BackupRestoreResult result = Run(ApplicationCommands.Backup, new GlobalType.StructParams { sBksetFile = Path.Combine(root, "none.txt") }, "x");
            Assert.True(result.Result);
        }

        [Fact]
        public void AdvancedMonitorDispatchesTheCommandFileAndWritesItsStatus()
        {
            string db = Path.Combine(root, "mail.edb");
            File.WriteAllText(db, "exchange data");
            string temp = Path.Combine(root, "exchtemp");
            // The Exchange version is written to the ini before the monitor reads the command
            // file.
            util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "ExchVersion", "2010");
            string cmdFile = Common(ResourceDictionary.Resources.GetResource("admadv"));
            // For the "Exchange Server" tag, the lines are the database path, the temporary
            // folder, the termination file name and the tag, written as UTF-16.
            File.WriteAllText(cmdFile, db + "\n" + temp + "\nterm_adv.txt\nExchange Server\n", Encoding.Unicode);

            AdvMonitor monitor = new AdvMonitor(appPath, exePath);
            typeof(AdvMonitor).GetMethod("StartAdvBackup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, null);

            // After dispatch, the database is expected to be copied into the temporary folder, the
            // command file removed and the status file set to "1".
            Assert.Equal("exchange data", File.ReadAllText(Path.Combine(temp, "mail.edb")));
            Assert.False(File.Exists(cmdFile));
            // The status file is UTF-16, so a byte order mark and line endings are trimmed before
            // comparing.
            Assert.Equal("1", File.ReadAllText(Common(ResourceDictionary.Resources.GetResource("admstatus")), Encoding.Unicode).Trim('\uFEFF', ' ', '\r', '\n'));
        }

        [Fact]
        public void RemoteSettingsMessageChangesTheIni()
        {
            CloudManagement cloud = new CloudManagement(appPath, exePath);
            // The settings channel carries key/value pairs; chk_cdp set to "1" is expected to land
            // as CDPCHECKED in ibwin.ini.
            cloud.OnDataReceived(new WebManageDataDetails { Username = User, ProfileName = Profile, DataType = ChannelType.settings, content = JObject.FromObject(new Dictionary<string, string> { { "chk_cdp", "1" } }) });
            string value = string.Empty;
            util.ReadUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "CDPCHECKED", ref value);
            Assert.Equal("1", value);
        }

        [Fact]
        public void UpdateTimerAsksTheServerOnceADayAClientsCheckEachTime()
        {
            // The listener must answer on the host named by the UpdateServer resource, so the
            // manager's requests reach it.
            string host = ResourceDictionary.Resources.GetResource("UpdateServer");
            int requests = 0;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://" + host + "/");
                listener.Start();
                // On a background thread, every request is counted atomically and answered with a
                // fixed version JSON. Stop makes GetContext throw, and the catches end the loop
                // quietly.
                Thread server = new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            HttpListenerContext ctx = listener.GetContext();
                            Interlocked.Increment(ref requests);
                            byte[] body = Encoding.UTF8.GetBytes("{\"version\":\"0.0.0.1\",\"setupname\":\"setup.exe\"}");
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true };
                server.Start();

                AutoUpdateManager manager = new AutoUpdateManager(appPath, exePath);
                MethodInfo check = typeof(AutoUpdateManager).GetMethod("AutoUpdateCall", BindingFlags.NonPublic | BindingFlags.Instance);
                // Two timer calls in a row make one request: after the first, the day's check is
                // recorded and the second call skips the server.
                check.Invoke(manager, new object[] { false });
                check.Invoke(manager, new object[] { false });
                Assert.Equal(1, requests);
                // as the tray's "Check for latest version" (updateManager CHECK)
                manager.CheckNow();
                listener.Stop();
            }
            Assert.Equal(2, requests);
            string checkedOn = string.Empty;
            util.ReadUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "VersionCheckDate", ref checkedOn);
            // The recorded VersionCheckDate must equal today's date in Util.FormatDate's format.
            Assert.Equal(util.FormatDate(), checkedOn);
        }

        [Fact]
        public void SecondInstanceIsRefusedByTheMutex()
        {
            ResourceDictionary.Resources.LoadResources(1);
            // The mutex name is "Global\BrimeRel" followed by the Id resource, which is why
            // resources are loaded first.
            string name = "Global\\BrimeRel" + ResourceDictionary.Resources.GetResource("Id");
            using (ManualResetEvent held = new ManualResetEvent(false))
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The owner thread takes the mutex and keeps it until done is set. A mutex must be
                // released by the thread that owns it, so the release happens there.
                Thread owner = new Thread(() =>
                {
                    using (Mutex first = new Mutex(true, name))
                    {
                        held.Set();
                        done.WaitOne();
                        first.ReleaseMutex();
                    }
                });
                owner.Start();
                // Main is started only after the mutex is held, and it must return within five
                // seconds. done is set whatever the outcome, so the owner thread always exits.
                held.WaitOne();
                MethodInfo main = typeof(IDBgLauncher).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                Thread second = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
                second.Start();
                bool returned = second.Join(5000);
                done.Set();
                owner.Join();
                Assert.True(returned);
            }
        }
        [Fact]
        public void ChangedItemOfTheCdpSetIsBackedUp()
        {
            string src = Path.Combine(root, "cdp");
            Directory.CreateDirectory(src);
            string setName = "Default BackupSet_" + Profile;
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", User, util.GetBackupsetFilename(setName, User, false) + ".txt"), src + Environment.NewLine);
            // CDP is switched on in the ini before the watcher starts.
            util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "CDPCHECKED", "1");
            CDPUtil cdp = new CDPUtil(appPath, exePath);
            cdp.StartCDPWatcher();
            File.WriteAllText(Path.Combine(src, "new.txt"), "fresh");
            // The one-second pause gives the watcher time to record the new file.
            Thread.Sleep(1000);
            // The first call backs up the recorded change and returns true. The second finds
            // nothing left and returns false. The key is user, profile and set name joined by "|".
            Assert.True(cdp.BackupChangedSet(User + "|" + Profile + "|" + setName, false));
            Assert.False(cdp.BackupChangedSet(User + "|" + Profile + "|" + setName, false));
        }

        [Fact]
        public void TraceTimerTrimsTheServiceTraceOverFiveMegabytes()
        {
            string trace = Path.Combine(appPath, "IBCOMMON", Profile, "Tracefile.txt");
            // The trace gets 6 * 1024 * 1000 = 6,144,000 characters in one write, above the limit
            // named by the test.
            new Util(appPath, exePath, Profile).Write_Trace(new string('x', 6 * 1024 * 1000));
            Assert.True(File.Exists(trace));
            // The launcher's static paths are set by reflection, and a private constructor builds
            // it. The timer handler is then called directly with a null argument.
            typeof(IDBgLauncher).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, appPath);
            typeof(IDBgLauncher).GetField("ExePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, exePath);
            object launcher = Activator.CreateInstance(typeof(IDBgLauncher), true);
            typeof(IDBgLauncher).GetMethod("timer_TraceFileSizeMonitor_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(launcher, new object[] { null });
            Assert.False(File.Exists(trace));
        }
        [Fact]
        public void ServiceGoesOnWhenItsTcpPortIsTaken()
        {
            // Port 0 lets the system pick a free port, which this listener keeps. TCPServer.Port
            // is then set to it, so CreateClient finds its port taken.
            System.Net.Sockets.TcpListener taken = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            // The singleton's MessageReceived delegate is saved and put back in finally, along
            // with clearing the command processor, so later tests see an unchanged TCPIP.Instance.
            FieldInfo handlers = typeof(IDComponent.TCPIP).GetField("MessageReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            object before = handlers.GetValue(IDComponent.TCPIP.Instance);
            try
            {
                TCPServer.Port = ((IPEndPoint)taken.LocalEndpoint).Port;
                typeof(IDBgLauncher).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, appPath);
                typeof(IDBgLauncher).GetField("ExePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, exePath);
                object launcher = Activator.CreateInstance(typeof(IDBgLauncher), true);
                // the service runs this on a thread of its own, where an exception out of it ends the service
                typeof(IDBgLauncher).GetMethod("CreateClient", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(launcher, null);
            }
            finally
            {
                handlers.SetValue(IDComponent.TCPIP.Instance, before);
                IDComponent.TCPIP.Instance.ApplicationCommandProcessor = null;
                taken.Stop();
            }
        }
        [Fact]
        public void RemoteBackupMessageBecomesABackupCommandForTheJobRunner()
        {
            ApplicationCommand received = null;
            using (ManualResetEvent got = new ManualResetEvent(false))
            {
                // The processor is swapped for one that captures the command and signals. It
                // returns null and is cleared in finally.
                IDComponent.TCPIP.Instance.ApplicationCommandProcessor = (profile, command) => { received = command; got.Set(); return null; };
                try
                {
                    new BackupProcess(appPath, exePath).StartBackup(new WebManageDataDetails { Username = User, ProfileName = Profile, DataType = ChannelType.backup, Data = "Default BackupSet_" + Profile }, true);
                    // The command may arrive on another thread, so the test waits up to ten
                    // seconds for it.
                    Assert.True(got.WaitOne(10000));
                }
                finally
                {
                    IDComponent.TCPIP.Instance.ApplicationCommandProcessor = null;
                }
            }
            Assert.Equal(ApplicationCommands.Backup, received.Command);
            // The command line is parsed back with CommandBuilder.Parse. The set file must end
            // with the name GetBackupsetFilename gives for the set, plus ".txt".
            GlobalType.StructParams sp = CommandBuilder.Parse(received.CommandLine);
            Assert.Equal("Default BackupSet_" + Profile, sp.sBksetName);
            Assert.EndsWith(util.GetBackupsetFilename(sp.sBksetName, User, false) + ".txt", sp.sBksetFile);
        }
    }
}
