/*
 * Runs the RemoteManage entry point in this process through reflection, on an STA thread, against
 * a per-test data folder. It checks the backup-set files, BackupSets.xml, schedule data and
 * service messages the tool leaves behind. The constructor writes IBLocalAppPath.txt beside the
 * test binaries in UTF-16, pointing at that folder. It creates IBCOMMON/<user>/ContextMenu and an
 * ibwin.ini naming the same user in the plain section and the profile-prefixed one, and starts the
 * shared TCP server once per process. While the tool runs, Run answers every open form and records
 * its label text, so tests can count the prompts. Set files are UTF-16 line lists, read back
 * through ReadSet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IDComponent;
using IDComponent.MFTEnumeration;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace RemoteManage.Tests
{
    /// <summary>
    /// Runs RemoteManage.Main (the context-menu tool) in this process against a local data folder named by
    /// IBLocalAppPath.txt beside the tool, with the service's TCP server started here (on a free port). Message boxes show
    /// under Xvfb and are answered with their first button (OK / Yes).
    /// </summary>
    public class RemoteManageTests : IDisposable
    {
        /// <summary>
        /// The TCP server is process-wide; the lock and flag make sure only one constructor ever
        /// starts it.
        /// </summary>
        private static readonly object serverLock = new object();
        private static bool serverStarted;
        private readonly string local;
        private readonly string userDir;
        private readonly string profile = Environment.UserName;
        /// <summary>
        /// One fixed file for the whole process: every constructor rewrites it and every Dispose
        /// removes it.
        /// </summary>
        private readonly string pathFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IBLocalAppPath.txt");
        private readonly List<string> shownMessages = new List<string>();

        public RemoteManageTests()
        {
            // The folder path keeps a trailing separator and is written into the path file exactly
            // as it stands.
            local = Path.Combine(Path.GetTempPath(), "remotemanage-" + Guid.NewGuid().ToString("N")) + "/";
            userDir = Path.Combine(local, "IBCOMMON", "alice");
            Directory.CreateDirectory(Path.Combine(userDir, "ContextMenu"));
            // Encoding.Unicode is UTF-16 little-endian with a byte-order mark.
            File.WriteAllText(pathFile, local, Encoding.Unicode);
            File.WriteAllText(Path.Combine(local, "IBCOMMON", "ibwin.ini"),
                "[ELMERAIDRIVE]\nUserName=alice\n[" + profile + "ELMERAIDRIVE]\nUSERNAME=alice\n");
            lock (serverLock)
            {
                if (!serverStarted)
                {
                    // A free port, shared by the server and the tool's client in this process.
                    TCPServer.Port = Loopback.FreePort();
                    TCPIP.Instance.Start();
                    serverStarted = true;
                }
            }
        }

        public void Dispose()
        {
            File.Delete(pathFile);
            try { Directory.Delete(local, true); } catch (IOException) { }
        }

        private void Run(string arg)
        {
            // Main is static and non-public. Passing true makes a missing type throw here rather
            // than surface as a null method later.
            var main = Type.GetType("RemoteManageReadWrite.RemoteManage, RemoteManage", true)
                .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // Main gets a one-element string array holding the command argument.
            var tool = new Thread(() => main.Invoke(null, new object[] { new[] { arg } }));
            // WinForms message boxes need a single-threaded apartment, so the tool's thread is set
            // to STA before it starts.
            tool.SetApartmentState(ApartmentState.STA);
            tool.Start();
            // Every 200 ms while the tool is still running, the open forms are handled. The list
            // is copied first because clicking closes forms and changes Application.OpenForms.
            while (!tool.Join(200))
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Invoke runs the reading and clicking on the tool's own UI thread, which owns
                    // the form.
                    form.Invoke((Action)(() =>
                    {
                        // Label text is gathered from controls one level inside the form's direct
                        // children; the accept button is then clicked to answer the prompt.
                        shownMessages.Add(string.Join(" ", form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Label>().Select(l => l.Text)));
                        ((Button)form.AcceptButton).PerformClick();
                    }));
                }
            }
        }

        private void WriteList(string file, params string[] lines)
        {
            File.WriteAllLines(file, lines, Encoding.Unicode);
        }

        private List<string> ReadSet(string name)
        {
            string file = Path.Combine(userDir, name + ".txt");
            // A missing file reads as an empty set, and blank lines are dropped.
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.Unicode).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        private string NewFolder()
        {
            // Six hex characters of a GUID give each test folder its own name.
            string folder = Path.Combine(local, "data" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void Command1SavesTheTemporarySetAsTheDefaultBackupSet()
        {
            string docs = NewFolder();
            // The folder is listed twice but expected once in the saved set, and the temporary
            // MySet.txt must be gone afterwards.
            WriteList(Path.Combine(userDir, "MySet.txt"), docs, docs);

            Run("11MySet");

            Assert.Equal(new[] { docs }, ReadSet("Default BackupSet_" + profile));
            Assert.Contains("name=\"Default BackupSet_" + profile + "\"", File.ReadAllText(Path.Combine(userDir, "BackupSets.xml")));
            Assert.False(File.Exists(Path.Combine(userDir, "MySet.txt")));
        }

        [Fact]
        public void Command3CopiesTheDefaultSetIntoTheRemoteSet()
        {
            string docs = NewFolder();
            WriteList(Path.Combine(userDir, "Default BackupSet_" + profile + ".txt"), docs);

            Run("13");

            Assert.Equal(new[] { docs }, ReadSet("RemoteBkset"));
        }

        private GlobalType.Scheduledval ReadSchedule()
        {
            GlobalType.Scheduledval record = new GlobalType.Scheduledval();
            // schdata.txt must hold exactly one line, which Util parses into the record.
            new Util(local, local).LoadToSchedulerStruct(File.ReadAllLines(Path.Combine(local, "IBCOMMON", "schdata.txt")).Single(), ref record);
            return record;
        }

        [Fact]
        public void Command2SchedulesTheSetThatCommand1Wrote()
        {
            string docs = NewFolder();
            WriteList(Path.Combine(userDir, "MySet.txt"), docs);
            File.WriteAllLines(Path.Combine(local, "IBCOMMON", "WebMgmtSch.ini"), new[]
            {
                "Enabled=1", "ScheduledForDay=Mon,Wed", "Nexttransfer=12-31-2099 22:00:00", "Mailto=", "mailnoti=", "ProfileUser=" + profile, "Cutoff="
            });

            // The first run writes the default set and the second schedules it, so the record's
            // BackupsetName must point at a set holding the folder.
            Run("11MySet");
            Run("12");

            GlobalType.Scheduledval record = ReadSchedule();
            Assert.Equal(new[] { docs }, ReadSet(record.BackupsetName));
            Assert.Equal("Mon,Wed", record.ScheduledForDay);
            Assert.Equal("alice", record.username);
        }

        [Fact]
        public void Command4LoadsTheDefaultScheduleIntoTheWebManagementValues()
        {
            string ini = Path.Combine(local, "IBCOMMON", "WebMgmtSch.ini");
            File.WriteAllLines(ini, new[] { "Enabled=1", "ScheduledForDay=Mon,Wed", "Nexttransfer=12-31-2099 22:00:00", "Mailto=", "mailnoti=", "ProfileUser=" + profile, "Cutoff=" });
            Run("12");
            // The ini is deleted after scheduling, so command 14 has to rebuild it from the stored
            // schedule.
            File.Delete(ini);

            Run("14");

            Assert.Contains("ScheduledForDay=Mon,Wed", File.ReadAllLines(ini));
            Assert.Contains("Enabled=1", File.ReadAllLines(ini));
        }

        [Fact]
        public void Command6AfterConfirmationSchedulesTheBackupNowSetImmediately()
        {
            string docs = NewFolder();
            // First line is the target set name, then the items to add.
            WriteList(Path.Combine(userDir, "ContextMenu", "now1.txt"), "Backup now", docs);

            Run("16now1");

            // Exactly one confirmation was shown and answered with its first button.
            Assert.Single(shownMessages);
            GlobalType.Scheduledval record = ReadSchedule();
            Assert.Equal(new[] { docs }, ReadSet(record.BackupsetName));
            Assert.Equal(profile, record.ProfileUser);
            Assert.Equal("Immediate", record.ScheduledForDay);
            Assert.Equal("alice", record.username);
        }

        [Fact]
        public void Command5AddsTheItemsAndTellsTheService()
        {
            string docs = NewFolder();
            WriteList(Path.Combine(userDir, "ContextMenu", "ctx1.txt"), "Default BackupSet", docs);
            BackupSetContentChanged changed = null;
            BackupSetChangedFromContextMenu fromMenu = null;
            // Only messages for this test's user are kept, since the server and its event are
            // shared by every test.
            MessageReceivedEventHandler handler = (sender, message) =>
            {
                if (message is BackupSetContentChanged c && c.UserName == "alice") changed = c;
                if (message is BackupSetChangedFromContextMenu m && m.UserName == "alice") fromMenu = m;
            };
            TCPIP.Instance.MessageReceived += handler;
            try
            {
                Run("15ctx1");
                // Waits up to 5 seconds (50 × 100 ms) for the content-changed message, which
                // arrives through the server after the tool has finished.
                for (int i = 0; i < 50 && changed == null; i++) Thread.Sleep(100);
            }
            finally
            {
                // Detached in finally so that a failing run does not leave the handler on the
                // shared instance.
                TCPIP.Instance.MessageReceived -= handler;
            }

            Assert.Equal(new[] { docs }, ReadSet("Default BackupSet_" + profile));
            Assert.NotNull(fromMenu);
            Assert.NotNull(changed);
            Assert.Equal("Default BackupSet_" + profile, changed.BackupSetName);
            Assert.Equal(BackupSetChangeType.SOURCE_ADD, changed.ChangeType);
            // This command shows no message box.
            Assert.Empty(shownMessages);
        }

        [Fact]
        public void Command5FolderReplacesOnlyTheEntriesUnderIt()
        {
            // sibling ("dataAB") shares the text prefix "dataA" without lying under it, while
            // "inside" does lie under it. Adding dataA must replace inside and keep sibling,
            // leaving {dataA, dataAB}.
            string folder = Path.Combine(local, "dataA"), sibling = folder + "B", inside = Path.Combine(folder, "sub");
            Directory.CreateDirectory(inside);
            Directory.CreateDirectory(sibling);
            WriteList(Path.Combine(userDir, "Default BackupSet_" + profile + ".txt"), inside, sibling);
            WriteList(Path.Combine(userDir, "ContextMenu", "ctx3.txt"), "Default BackupSet", folder);

            Run("15ctx3");

            Assert.Equal(new[] { folder, sibling }, ReadSet("Default BackupSet_" + profile).OrderBy(p => p));
        }

        [Fact]
        public void Command5IsRefusedWhenTheAdminLockedTheSetting()
        {
            string docs = NewFolder();
            // An admin lock string in the user's ibserver.ini makes the tool refuse with one
            // message and write nothing.
            File.WriteAllText(Path.Combine(userDir, "ibserver.ini"), "[ELMERAIDRIVE]\nLOCKSETTINGS=0000000100000000000000\n");
            WriteList(Path.Combine(userDir, "ContextMenu", "ctx2.txt"), "Default BackupSet", docs);

            Run("15ctx2");

            Assert.Single(shownMessages);
            Assert.Empty(ReadSet("Default BackupSet_" + profile));
        }
        [Fact]
        public void MobileOnlyAccountIsStoppedAfterItsMessage()
        {
            string docs = NewFolder();
            // MOBILEONLY=1 stops the command after its single message: nothing is saved and the
            // temporary set file stays.
            File.WriteAllText(Path.Combine(userDir, "ibserver.ini"), "[ELMERAIDRIVE]\nMOBILEONLY=1\n");
            WriteList(Path.Combine(userDir, "MySet.txt"), docs);

            Run("11MySet");

            Assert.Single(shownMessages);
            Assert.Empty(ReadSet("Default BackupSet_" + profile));
            Assert.True(File.Exists(Path.Combine(userDir, "MySet.txt")));
        }
    }
}
