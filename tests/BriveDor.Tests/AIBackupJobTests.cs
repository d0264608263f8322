/*
 * Exercises the built app's AI-assistant screen through reflection, because its view model and
 * signed-in user data are internal. The assistant is registered with a single candidate folder
 * under a fresh temp root. The constructor saves the profile's user name, writes a random one in
 * its place and sets the app's signed-in user; Dispose restores the name, unhooks the TCP command
 * processor and deletes the root. One fact captures the command that Backup Now sends, and one
 * runs that command through the service's job runner into a local account folder. Two more check
 * that Schedule selects the set in the scheduler and that a scheduled run appears in the activity
 * log.
 */
extern alias app;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// Backup Now on an AI-assistant screen (AElmeRaBaseViewModel, internal to the app, so made
    /// through the built app): the assistant's folders become its backup set and the backup
    /// request reaches the service over TCP (the service's side is in BrimeRel.Tests).
    /// </summary>
    public class AIBackupJobTests : IDisposable
    {
        /// <summary>
        /// An assistant provider with no executables, whose only candidate folder is the static
        /// Folder set by each test instance before registration.
        /// </summary>
        private class ScratchAssistant : AiAssistantPathProvider
        {
            internal static string Folder;
            public override string Name { get { return "Scratch"; } }
            public override string[] ExeNames { get { return new string[0]; } }
            public override IEnumerable<string> CandidateFolders(string userHome) { return new[] { Folder }; }
        }

        /// <summary>The built app (its CurrentUserData and the AI screen's view model are internal).</summary>
        internal static readonly System.Reflection.Assembly App = typeof(app::BriveDor.ViewModels.ViewModelServices.ViewModelService).Assembly;
        /// <summary>
        /// A random user name for each instance keeps this run's profile entries and account
        /// folders apart from other runs'.
        /// </summary>
        private readonly string user = "ai" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string root = Path.Combine(Path.GetTempPath(), "brivedor-ai-" + Guid.NewGuid().ToString("N"));
        private readonly Util util = new Util();
        private readonly string previousUser = string.Empty;

        public AIBackupJobTests()
        {
            // Forces TCPClientOperationsTests' static constructor to run before any test here uses
            // the TCP singletons.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            ScratchAssistant.Folder = Path.Combine(root, ".scratch");
            Directory.CreateDirectory(ScratchAssistant.Folder);
            AiAssistantPathScanner.RegisterProvider(new ScratchAssistant());
            // previousUser holds the profile's user name so Dispose can write it back once the
            // test's own name has replaced it.
            util.ReadUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref previousUser);
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", user);
            Type signedIn = App.GetType("BriveDor.ViewModels.Utility.CurrentUserData");
            signedIn.GetProperty("Username").SetValue(null, user);
            signedIn.GetProperty("Password").SetValue(null, "secret");
        }

        public void Dispose()
        {
            TCPIP.Instance.ApplicationCommandProcessor = null;
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", previousUser);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void BackupNowSavesTheAssistantFoldersAsItsSetAndAsksTheServiceToBackItUp()
        {
            ApplicationCommand sent = null;
            // Stands in for the service's job handling: the command is captured and a result is
            // returned at once, so nothing is actually backed up.
            TCPIP.Instance.ApplicationCommandProcessor = (profile, command) =>
            {
                sent = command;
                return new BackupRestoreResult(false, string.Empty, string.Empty, "Backup", false, false, user, false);
            };
            Type model = App.GetType("BriveDor.ViewModels.AElmeRas.AElmeRaBaseViewModel");
            object screen = Activator.CreateInstance(model, "Scratch");

            ((RelayCommand)model.GetProperty("BackupNowCommand").GetValue(screen)).Execute(null);
            // The command arrives asynchronously, so the test polls up to 200 × 50 ms, about 10
            // seconds.
            for (int i = 0; i < 200 && sent == null; i++)
                Thread.Sleep(50);

            Assert.NotNull(sent);
            Assert.Equal(ApplicationCommands.START_BACKUP, sent.Command);
            GlobalType.StructParams sp = CommandBuilder.Parse(sent.CommandLine);
            Assert.Equal(user, sp.sUsername);
            // The set name joins the assistant name with the profile name; for assistant Scratch
            // on profile P it is IDAIScratchBkset_P.
            Assert.Equal("IDAIScratchBkset_" + Util.GetCurrentProfilename(), sent.BackupSetName);
            Assert.EndsWith("AI/Scratch", sp.sDestination);
            // The set file path uses backslashes, which are turned into slashes so it can be
            // opened here. Blank lines are dropped before the comparison with the one folder.
            Assert.Equal(new[] { ScratchAssistant.Folder }, File.ReadAllLines(sp.sBksetFile.Replace('\\', '/')).Where(l => l != "").ToArray());
        }

        [Fact]
        public void ScheduleOpensTheSchedulerTabOnTheAssistantSet()
        {
            // Started first so the Schedule command has a shell whose scheduler tab it can select.
            app::BriveDor.ViewModels.ShellViewModel shell = ShellLoginTests.Start();
            var scheduler = new app::BriveDor.ViewModels.Scheduler.SchedulerViewModel();
            Type model = App.GetType("BriveDor.ViewModels.AElmeRas.AElmeRaBaseViewModel");
            object screen = Activator.CreateInstance(model, "Scratch");

            ((RelayCommand)model.GetProperty("ScheduleCommand").GetValue(screen)).Execute(null);

            string set = "IDAIScratchBkset_" + Util.GetCurrentProfilename();
            Assert.True(shell.IsSchedulerTabSelected);
            Assert.Equal(set, scheduler.SelectedBackupSet);
            Assert.Contains(set, scheduler.BackupSets);
        }

        [Fact]
        public void BackupNowBacksTheAssistantFolderUpIntoTheAccount()
        {
            File.WriteAllText(Path.Combine(ScratchAssistant.Folder, "settings.json"), "{\"model\":1}");
            // Points account storage at a folder under the test root, where the uploaded copy is
            // looked for below.
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            // The service's job runner, joined to the TCP server as IDBgLauncher joins it.
            var runner = new BrimeRel.ApplicationCommandRunner(util.APPDATA_PATH, AppDomain.CurrentDomain.BaseDirectory);
            // The real job runner handles each command the app sends, so the folder is actually
            // copied into the account.
            TCPIP.Instance.ApplicationCommandProcessor = runner.Run;
            Type model = App.GetType("BriveDor.ViewModels.AElmeRas.AElmeRaBaseViewModel");
            object screen = Activator.CreateInstance(model, "Scratch");

            ((RelayCommand)model.GetProperty("BackupNowCommand").GetValue(screen)).Execute(null);

            string account = Path.Combine(root, "account", user, "data");
            string[] uploaded = new string[0];
            // Polls up to 400 × 50 ms, about 20 seconds, with the sleep in the loop step. The list
            // stays empty until the account folder exists.
            for (int i = 0; i < 400 && uploaded.Length == 0; i++, Thread.Sleep(50))
                uploaded = Directory.Exists(account) ? Directory.GetFiles(account, "settings.json", SearchOption.AllDirectories) : uploaded;
            string copy = Assert.Single(uploaded);
            Assert.Contains("/AI/Scratch/", copy.Replace('\\', '/'));
            Assert.Equal("{\"model\":1}", File.ReadAllText(copy));
        }

        [Fact]
        public void ScheduledSetLandsInTheAssistantFolderAndItsRunIsListedUnderItsSetName()
        {
            File.WriteAllText(Path.Combine(ScratchAssistant.Folder, "settings.json"), "{\"model\":2}");
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            Type model = App.GetType("BriveDor.ViewModels.AElmeRas.AElmeRaBaseViewModel");
            ((RelayCommand)model.GetProperty("ScheduleCommand").GetValue(Activator.CreateInstance(model, "Scratch"))).Execute(null);
            string set = "IDAIScratchBkset_" + Util.GetCurrentProfilename();
            // Saves the user's password in a Unicode file named after the user, under the
            // profile's common folder, before the scheduler runs.
            util.WriteFile(util.APPDATA_PATH + util.IBCOMMON + "\\" + user, user + ".txt", "secret", System.Text.Encoding.Unicode);
            // the service's scheduler runs the set as its record falls due
            var sch = new IDComponent.Scheduler.SchBackup(util.APPDATA_PATH, AppDomain.CurrentDomain.BaseDirectory);
            // IMMEDIATE makes the record due at once, so LoadSchData finds it and ExecuteSchBackup
            // runs it without waiting for a time slot.
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = set, ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE }, user, false, false, false);
            GlobalType.Scheduledval due = new GlobalType.Scheduledval();
            int status = 0;
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));
            sch.ExecuteSchBackup("Service", Util.GetCurrentProfilename(), "backup", 100, false);

            string copy = Assert.Single(Directory.GetFiles(Path.Combine(root, "account", user, "data"), "settings.json", SearchOption.AllDirectories));
            Assert.Contains("/AI/Scratch/", copy.Replace('\\', '/'));
            // as the app started with "activitylog<set>"
            app::BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.ActivityLogsSelectedBackupsetName = set;
            var log = new app::BriveDor.ViewModels.ActivityLog.ActivityLogViewModel();
            log.Reload();
            var row = Assert.Single(log.Logs);
            // The single run counts one file, settings.json, whose name the opened log text must
            // contain.
            Assert.Equal(1, row.Files);
            log.OpenLast();
            Assert.Contains("settings.json", log.LogText);
        }
    }
}
