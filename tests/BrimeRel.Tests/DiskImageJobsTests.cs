/*
 * Tests the disk image, entire machine and system state jobs by sending requests tagged "MAINUI"
 * to ApplicationCommandRunner. Drive letters are mapped by environment variables to folders under
 * the test root, and Dispose clears each variable the tests set. Backups go to a dest folder, and
 * their image path is predicted from the item's first character. One test also joins the runner to
 * a loopback TCP server and checks that a scheduled online image sends exactly one result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The image jobs of the disk image, entire machine and system state screens, as their requests
    /// reach the service's job runner, carried out by the image program's stand-in. Volumes are
    /// folders behind drive letters (BRIVEDOR_DRIVE_&lt;letter&gt;).
    /// </summary>
    public class DiskImageJobsTests : ServiceAppFolder
    {
        private readonly string dest;
        /// <summary>
        /// Every variable set by a test is recorded here, so Dispose can remove it and no mapping
        /// leaks into a later test.
        /// </summary>
        private readonly List<string> variables = new List<string>();

        public DiskImageJobsTests() : base("brimerel-image-", false)
        {
            // dest ends with a separator because it is passed on as a folder prefix.
            dest = Path.Combine(root, "dest") + Path.DirectorySeparatorChar;
        }

        public override void Dispose()
        {
            foreach (string name in variables)
                Environment.SetEnvironmentVariable(name, null);
            base.Dispose();
        }

        /// <summary>
        /// Creates volume&lt;letter&gt;\docs and maps the letter to that folder. With file null the
        /// volume stays empty, which suits a restore target.
        /// </summary>
        private string Volume(char letter, string file, string text)
        {
            string folder = Path.Combine(root, "volume" + letter);
            Directory.CreateDirectory(Path.Combine(folder, "docs"));
            if (file != null)
                File.WriteAllText(Path.Combine(folder, "docs", file), text);
            Environment.SetEnvironmentVariable("BRIVEDOR_DRIVE_" + letter, folder);
            variables.Add("BRIVEDOR_DRIVE_" + letter);
            return folder;
        }

        /// <summary>
        /// Fills in the user, serializes sp with CommandBuilder, and runs one ApplicationCommand
        /// for the set under Profile. In these tests Result true marks failure, and Errors is used
        /// as the assert message.
        /// </summary>
        private BackupRestoreResult Request(ApplicationCommands command, GlobalType.StructParams sp)
        {
            sp.sUsername = User;
            return new ApplicationCommandRunner(appPath, exePath).Run(Profile, new ApplicationCommand("MAINUI", command, new CommandBuilder(sp).ToString(), 1, User, sp.sBksetName));
        }

        /// <summary>
        /// Writes a one-item set, starts its backup, and requires a null reply. It returns the
        /// expected image path built from the item's first character: "V:\\" gives
        /// dest\&lt;IBIDDISKIMAGEDATA&gt;\&lt;machine&gt;\V\DiskImage[V].img.
        /// </summary>
        private string BackUpSet(string setName, BackupSetType type, string item)
        {
            util.WriteBackupSetXML(setName, User, type);
            util.WriteBackupSetContent(setName, User, new List<string> { item }, 0, false, false);
            Assert.Null(Request(ApplicationCommands.StartBackupSet, new GlobalType.StructParams { sBksetName = setName, sBksetFile = "-", sDestination = dest }));
            return Path.Combine(dest, ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA"), Environment.MachineName, item.Substring(0, 1), "DiskImage[" + item[0] + "].img");
        }

        [Fact]
        public void VolumeImagedOnRequestIsRestoredOntoAnotherVolume()
        {
            Volume('V', "a.txt", "volume data");
            string target = Volume('W', null, null);

            string image = BackUpSet("IDDiskImageBkset", BackupSetType.DiskImage, "V:\\");
            Assert.True(File.Exists(image));
            Assert.Equal("Success", Util.ReadIniValue(Path.Combine(Path.GetDirectoryName(image), "Backup.ini"), "DiskBackup", "BackupStatus"));
            // The status file is Unicode; its BOM, spaces and line ends are trimmed before it is
            // compared with "1".
            Assert.Equal("1", File.ReadAllText(Path.Combine(appPath, "IBCOMMON", ResourceDictionary.Resources.GetResource("ADMSTATUS_DISKIMG")), Encoding.Unicode).Trim('\uFEFF', ' ', '\r', '\n'));

            // The image is restored onto "W:", which Volume mapped to the empty target folder.
            BackupRestoreResult restored = Request(ApplicationCommands.START_RESTORE, new GlobalType.StructParams { sBksetName = "IDDiskImageBkset", sSourcePath = image, sDestination = "W:" });
            Assert.False(restored.Result, restored.Errors);
            Assert.Equal("volume data", File.ReadAllText(Path.Combine(target, "docs", "a.txt")));
        }

        [Fact]
        public void EntireMachineRequestImagesTheSystemVolume()
        {
            Volume('S', "boot.ini", "system");
            // Only the first character of "S:" goes into the path, so the image is still
            // DiskImage[S].img.
            Environment.SetEnvironmentVariable("SystemDrive", "S:");
            variables.Add("SystemDrive");

            Assert.True(File.Exists(BackUpSet("IDMachineBkset", BackupSetType.IDMachineBkset, "S:")));
        }

        [Fact]
        public void ScheduledOnlineImageIsMadeThenUploadedWithOneResultNamingTheSet()
        {
            Volume('V', "a.txt", "volume data");
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            variables.Add("IDEVSUTIL_ACCOUNT_ROOT");
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", User, User + ".txt"), "secret", Encoding.Unicode);
            util.WriteBackupSetXML("IDDiskImageBkset", User, BackupSetType.DiskImage);
            util.WriteBackupSetContent("IDDiskImageBkset", User, new List<string> { "V:\\" }, 0, false, false);
            IDComponent.Scheduler.SchBackup sch = new IDComponent.Scheduler.SchBackup(appPath, exePath);
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = "IDDiskImageBkset", ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE }, User, false, false, false);
            GlobalType.Scheduledval due = new GlobalType.Scheduledval();
            int status = 0;
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));
            List<BackupRestoreResult> sent = new List<BackupRestoreResult>();
            TCPServer.Port = Loopback.FreePort();
            // the job runner, joined as IDBgLauncher.CreateClient joins it
            TCPIP.Instance.ApplicationCommandProcessor = new ApplicationCommandRunner(appPath, exePath).Run;
            TCPIP.Instance.Start();
            // The handler runs on the client's receive thread, so the list is shared only under
            // the lock.
            MessageReceivedEventHandler client = (sender, message) => { lock (sent) if (message is BackupRestoreResult r) sent.Add(r); };
            TCPClientWrapper.Instance.MessageReceived += client;
            try
            {
                TCPClientWrapper.Instance.StartClientConnection();
                Assert.NotNull(Poll.Await(() => TCPClientWrapper.Instance.IsConnected ? "connected" : null));
                sch.ExecuteSchBackup("Service", Profile, "backup", 100, false);
                // Exactly one image must appear anywhere in the account after the scheduled job.
                Assert.Single(Directory.GetFiles(Path.Combine(root, "account"), "DiskImage[V].img", SearchOption.AllDirectories));
                BackupRestoreResult result = Poll.Await(() => { lock (sent) return sent.Find(r => r.BackupSetName == "IDDiskImageBkset"); });
                Assert.False(result.Result, result.Errors);
                Assert.True(result.IsSchedule);
                // The job must send one result in total, not one for the image and another for the
                // upload.
                lock (sent) Assert.Single(sent);
            }
            finally
            {
                TCPClientWrapper.Instance.MessageReceived -= client;
                // The processor and the service are reset in the finally block so that a failed
                // assert does not leave them set for later tests.
                TCPIP.Instance.ApplicationCommandProcessor = null;
                ServiceRepliesTests.StopService();
            }
        }

        [Fact]
        public void RestoreOntoAnUnknownVolumeFails()
        {
            util.WriteBackupSetXML("IDDiskImageBkset", User, BackupSetType.DiskImage);
            // none.img does not exist and Q has no mapping, so the restore must report Result
            // true.
            BackupRestoreResult result = Request(ApplicationCommands.START_RESTORE, new GlobalType.StructParams { sBksetName = "IDDiskImageBkset", sSourcePath = Path.Combine(root, "none.img"), sDestination = "Q:" });
            Assert.True(result.Result);
        }
    }
}
