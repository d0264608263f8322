/*
 * Runs Backup Now from the Exchange and Hyper-V server tabs end to end and checks what the job
 * leaves behind. The service-side command processor is an ApplicationCommandRunner over the app
 * data folder, so each command the TCP server receives is actually executed. The constructor runs
 * TCPClientOperationsTests' static constructor, writes the user's encrypted password file and
 * installs the processor. Dispose removes the processor and clears both host-directory variables.
 * The Exchange test waits on the completion event for this user, and the Hyper-V test waits until
 * Backup Now can run again.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.TCP;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;
using static Poll;

namespace BriveDor.Tests
{
    /// <summary>
    /// The server tabs' Backup Now run by the service's job runner (joined as IDBgLauncher.CreateClient joins it)
    /// against the host stand-ins and the engine stand-in, signed in as an account that is not the Windows profile.
    /// </summary>
    public class ServerBackupJobsTests : EngineAccountTests
    {
        public ServerBackupJobsTests() : base("srv")
        {
            // Makes TCPClientOperationsTests' static constructor run before TCPIP.Instance is
            // configured below; RunClassConstructor does nothing if it has already run.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            // the password as the sign-in keeps it (LoginBase.SetUserDetails)
            util.WriteFile(util.APPDATA_PATH + util.IBCOMMON + "\\" + user + "\\", user + ".txt", Util.EncryptPwd("secret"), Encoding.Unicode, false);
            // The runner is rooted at the app data path and this test assembly's base directory.
            TCPIP.Instance.ApplicationCommandProcessor = new BrimeRel.ApplicationCommandRunner(util.APPDATA_PATH, AppDomain.CurrentDomain.BaseDirectory).Run;
        }

        public override void Dispose()
        {
            // TCPIP.Instance is shared by every test class, so the processor is cleared before the
            // base class cleans up.
            TCPIP.Instance.ApplicationCommandProcessor = null;
            Environment.SetEnvironmentVariable("EXCHANGE_HOST_DIR", null);
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", null);
            base.Dispose();
        }

        [Fact]
        public void OnlineExchangeSetGoesUpToTheSignedInAccountWithoutWhatAnEarlierJobLeft()
        {
            // the host stand-in's store, and its storage group as GetExchangeStatusinfo leaves it for the tab
            string host = Path.Combine(root, "host"), ini = Path.Combine(root, "ini");
            // SG\Mailbox\DB.edb under the host folder: the SG and DB names match the storage group
            // and database written to the ini below.
            Directory.CreateDirectory(Path.Combine(host, "SG", "Mailbox"));
            File.WriteAllText(Path.Combine(host, "SG", "Mailbox", "DB.edb"), "mail");
            Environment.SetEnvironmentVariable("EXCHANGE_HOST_DIR", host);
            Directory.CreateDirectory(ini);
            // One storage group (NOSG=1) named SG, holding one database (NODB=1) named DB;
            // LoadDatabases reads these from the ini folder it is given.
            util.WriteUserProfile(ini, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "EXCHDETAILS", "SG1", "SG");
            util.WriteUserProfile(ini, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "EXCHDETAILS", "NOSG", "1");
            util.WriteUserProfile(ini, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "SG", "DB1", "DB");
            util.WriteUserProfile(ini, ExchangeServerBackupViewModel.EXCHSYSTEMPATHINI, "SG", "NODB", "1");
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "ExchVersion", "2010");
            var tab = new ExchangeServerBackupViewModel();
            tab.LoadDatabases(true, ini);
            // Ticks the only database, the first child of the first storage group, so the set
            // holds DB alone.
            tab.Databases[0].Children[0].IsChecked = true;
            // what an earlier online job left in the jobs' folder
            string made = Util.FixPath(util.APPDATA_PATH.TrimEnd('\\', '/') + "\\IDTEMP\\Exchange");
            Directory.CreateDirectory(made);
            File.WriteAllText(Path.Combine(made, "Old.edb"), "an earlier set's database");

            BackupRestoreResult done = null;
            // The completion event is shared, so completions for other accounts are ignored.
            EventHandler<BackupRestoreResult> onDone = (s, e) => { if (e.UserName == user) done = e; };
            TCPClientOperations.Instance.BackupCompletedMessageReceived += onDone;
            try
            {
                Assert.True(tab.BackupNow());
                // Poll.Await waits for the handler to set done; NotNull fails if it is still null
                // when the wait ends.
                Assert.NotNull(Await(() => done));
            }
            finally
            {
                // Unsubscribed in finally so a failed wait leaves no handler on the shared event.
                TCPClientOperations.Instance.BackupCompletedMessageReceived -= onDone;
            }
            // The test expects Result to be false; otherwise Errors becomes the assertion message.
            Assert.False(done.Result, done.Errors);
            string account = Path.Combine(root, user);
            // Exactly one DB.edb at any depth under the account folder, and no Old.edb, shows the
            // earlier job's file was not carried into this set.
            Assert.Single(Directory.GetFiles(account, "DB.edb", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(account, "Old.edb", SearchOption.AllDirectories));
        }

        [Fact]
        public void HyperVTabCanBackUpAgainAfterItsLocalJobsResult()
        {
            // The same upper-case GUID names the VM folder and is later used to tick the VM.
            string host = Path.Combine(root, "host"), vmid = Guid.NewGuid().ToString().ToUpperInvariant();
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
            Directory.CreateDirectory(Path.Combine(host, vmid));
            File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=web", "State=3", "Version=9.0" });
            // HyperVControlViewModel.Instance is shared, so this tab's state outlives the test;
            // the last line puts it back to online mode.
            HyperVBackupViewModel tab = HyperVControlViewModel.Instance.HyperVBackupVM;
            // Blocks until the list task completes, so the VM is listed before it is ticked.
            HyperVControlViewModel.Instance.GetHyperVVMList().Wait();
            tab.SetVMChecked(vmid, true);
            // Switches the tab to a local backup whose destination is root\dest.
            tab.ConfigureLocalCloudDriveControls(new OnlineLocalCloudDriveSelectionViewModel(null) { LocalBackupDestination = Path.Combine(root, "dest") }, EventArgs.Empty);

            bool? collapsed = null;
            Action<bool> onColumns = c => collapsed = c;
            tab.ChangeLeftGridSize += onColumns;
            Assert.True(tab.BackupNow());
            // Backup Now becoming runnable again marks the end of the local job.
            Assert.NotNull(Await(() => tab.BackupNowCommand.CanExecute(null) ? tab : null));
            tab.ChangeLeftGridSize -= onColumns;
            // the side columns are back with the result
            Assert.False(collapsed);
            // the tab is the app's one instance: back to online for the other tests
            tab.ConfigureOnlineBackupControls(new OnlineLocalCloudDriveSelectionViewModel(null), EventArgs.Empty);
        }
    }
}
