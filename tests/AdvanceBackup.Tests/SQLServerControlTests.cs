/*
 * Runs SQLServerControl in a real WinForms form against a fake backup service on loopback TCP.
 * StartService listens on TCPIP.Instance, records what the control sends and answers logins and
 * dump queries, which lets each test compare the control's requests with known replies. PlayUser
 * polls the open forms on a timer: it fills in and submits the SQL sign-in dialog and passes every
 * other form to a handler from the test, which closes message boxes or picks a folder. Each test
 * works in its own temp app-data folder, launches the control, finds child controls by name and
 * checks their state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AdvanceBackup;
using AdvanceBackup.SQLServer;
using IDComponent;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using UserControls;
using Xunit;

namespace AdvanceBackup.Tests
{
    public class SQLServerControlTests
    {
        private const string Server = @"SRV\SQL1";

        // The service side: answers a SQL Server login with the instance's databases.
        private static SQLLoginCommand StartService()
        {
            // A free port is set before Start, so the listener opens on a port that nothing else
            // holds.
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
            // This object only records traffic. UserName and Server come from the login, and
            // Contents comes from the last pause or exec command; the tests poll Contents to know
            // the service was reached.
            var received = new SQLLoginCommand();
            TCPIP.Instance.MessageReceived += (sender, message) =>
            {
                if (message is PauseCommand pause)
                    received.Contents = pause.Pausetype + ":" + pause.Contents;
                if (message is TCPCommand command && command.Command == Commands.ExecCommand)
                    received.Contents = command.Contents;
                // The reply names the database "[sales]" and puts the restore files under the temp
                // folder. The restore test later expects the name without brackets.
                if (message is SQLParseDMP parse)
                    TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.GetDMPDetails, true, new DMPDetails
                    {
                        sDMPName = parse.DMPFile, sRstDataBaseName = "[sales]", sDMPDataPath = @"C:\Data\sales.mdf", sDMPLogPath = @"C:\Data\sales_log.ldf",
                        sRstDataPath = Path.GetTempPath() + "sales.mdf", sRstLogPath = Path.GetTempPath() + "sales_log.ldf"
                    }));
                if (message is SQLLoginCommand login)
                {
                    received.UserName = login.UserName;
                    received.Server = login.Server;
                    var databases = new List<DatabaseDetail>
                    {
                        new DatabaseDetail { Name = "master", Size = "4096" },
                        new DatabaseDetail { Name = "tempdb", Size = "1024" },
                        new DatabaseDetail { Name = "sales", Size = "2048" }
                    };
                    // The success flag is true only for the server the sign-in dialog enters. All
                    // three databases are sent, and the first test expects the control to show
                    // only master and sales.
                    TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.GetDatabaseList, login.Server == Server, databases) { SimpleDBList = databases.Select(d => d.Name).ToList() });
                }
            };
            return received;
        }

        /// <summary>Plays the user in the control's SQL sign-in dialog: server, user, sign in. False for another form.</summary>
        private static bool SignIn(Form open)
        {
            // A sign-in dialog that is hidden, or whose login button is still disabled, returns
            // false and goes to the test's handler instead.
            if (!(open is SQLLogin sqlLogin && sqlLogin.Visible && sqlLogin.Controls.Find("btnLogin", true).Single().Enabled))
                return false;
            sqlLogin.Controls.Find("txtServer", true).Single().Text = Server;
            sqlLogin.Controls.Find("txtUser", true).Single().Text = "sa";
            ((Button)sqlLogin.Controls.Find("btnLogin", true).Single()).PerformClick();
            return true;
        }

        /// <summary>Plays the user in the dialogs the control opens: signs in, and hands every other open form to other.</summary>
        private static Timer PlayUser(Action<Form> other)
        {
            // A WinForms timer ticks on the UI thread, so it still fires while the control is
            // inside a modal dialog's message loop and can act on that dialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied first because closing a form during the loop would
                // change Application.OpenForms while it is being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!SignIn(open))
                        other(open);
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ShowsTheServiceDatabaseListAndHandsOverOnlyAChosenSelection()
        {
            SQLLoginCommand login = StartService();
            // A fresh folder per test keeps settings and dump files from one run out of the next.
            string appData = Path.Combine(Path.GetTempPath(), "sqltest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(appData);
            var details = new AppDetails { AppDataPath = appData, ExePath = appData, UserName = "alice" };
            var dialogs = new List<string>();

            using (var host = new Form())
            using (var control = new SQLServerControl { ApplicationDetails = details })
            using (PlayUser(open =>
            {
                if (open is MessageBoxForm box)
                {
                    dialogs.Add(box.Text + box.Message);
                    box.Close();
                }
            }))
            {
                host.Controls.Add(control);
                host.Show();

                Assert.True(control.Launch(true, false));

                Assert.Equal("sa", login.UserName);
                var list = ((ListViewControl)control.Controls.Find("lvwBkpDatabases", true).Single()).m_ListViewControl;
                Assert.Equal(new[] { "master", "sales" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                var schedule = (CustomButton)control.Controls.Find("btnSqlBkpSchNow", true).Single();
                schedule.PerformClick();
                // With nothing checked, scheduling shows exactly one warning box and leaves the
                // schedule unmapped.
                Assert.Single(dialogs);
                Assert.Contains("check atleast one", dialogs[0]);
                Assert.False(details.IsScheduleMapped);

                // This checks the second row, "sales".
                list.Items[1].Checked = true;
                schedule.PerformClick();
                Assert.True(details.IsScheduleMapped);
                Assert.True(details.IsOnline);
                Assert.False(host.Visible);

                // pausing the running backup is asked of the service
                var pause = control.Controls.Find("pictpauseresume", true).Single();
                // Control.OnClick is protected, so it is called through reflection to raise the
                // same Click a user would.
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pause, new object[] { EventArgs.Empty });
                // This waits at most 50 × 50 ms = 2.5 s for the pause command to reach the service
                // thread.
                for (int i = 0; i < 50 && login.Contents == string.Empty; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.Equal("PauseLocalBackup:1", login.Contents);
            }
        }

        [Fact]
        public void RestoresTheDumpsOfTheChosenFolderThroughTheService()
        {
            SQLLoginCommand service = StartService();
            string appData = Path.Combine(Path.GetTempPath(), "sqltest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string dumps = Path.Combine(appData, IDComponent.Utility.Constants.SQL_BKP_FOLDER);
            int folderDialogs = 0;
            Directory.CreateDirectory(dumps);
            File.WriteAllText(Path.Combine(dumps, "[sales].dmp"), "dump");
            var details = new AppDetails { AppDataPath = appData, ExePath = appData, UserName = "alice" };

            using (var host = new Form())
            using (var control = new SQLServerControl { ApplicationDetails = details })
            // Plays the user: signs in, then picks the dump folder in the folder dialog.
            using (PlayUser(open =>
            {
                // Tag marks a dialog as handled, so later ticks that still see it open do not act
                // on it again.
                if (open is LocalFolderBrowseDialog browse && browse.Visible && browse.Tag == null)
                {
                    // the folder as the dialog gives it here (its DirectoryInfo's full name); asked again: refused
                    browse.Tag = ++folderDialogs;
                    // Any folder dialog after the first is closed without a choice.
                    if (folderDialogs > 1)
                    {
                        browse.Close();
                        return;
                    }
                    var tree = (TreeView)browse.Controls.Find("trvLocalReeview", true).Single();
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    typeof(SystemBrowseDialog).GetField("folder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(browse, new DirectoryInfo(dumps));
                    ((Button)browse.Controls.Find("btnOK", true).Single()).PerformClick();
                }
                else if (open is MessageBoxForm box)
                    box.Close();
            }))
            {
                host.Controls.Add(control);
                host.Show();

                Assert.True(control.Launch(false, false));
                var list = ((ListViewControl)control.Controls.Find("lvwRstDatabases", true).Single()).m_ListViewControl;
                // This pumps messages for up to 100 × 50 ms while waiting, because the rows are
                // added through the UI thread's message queue.
                for (int i = 0; i < 100 && list.Items.Count == 0; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                Assert.EndsWith("[sales].dmp", list.Items.Cast<ListViewItem>().Single().Text);
                Assert.Equal("[sales].dmp", control.Controls.Find("lblDMPFileName", true).Single().Text);
                // choosing the row shows its dump's file name and its database name for editing, which the restore takes
                list.Items[0].Selected = true;
                Assert.Equal("[sales].dmp", control.Controls.Find("lblDMPFileName", true).Single().Text);

                var restore = (CustomButton)control.Controls.Find("btnRestore", true).Single();
                restore.PerformClick();   // opens the restore details
                restore.PerformClick();   // starts the restore
                for (int i = 0; i < 50 && service.Contents == string.Empty; i++)
                    System.Threading.Thread.Sleep(50);
                // The command is "SQL_RESTORE::" plus the user from AppDetails and "::", followed
                // by the path of the restore list.
                Assert.StartsWith("SQL_RESTORE::alice::", service.Contents);
                // The file after the prefix holds a BinaryFormatter List<DMPDetails>. Its one
                // entry must carry "sales", so the "[sales]" from the service reply comes back
                // without brackets.
                using (Stream stream = File.OpenRead(IDComponent.Utility.Util.FixPath(service.Contents.Substring("SQL_RESTORE::alice::".Length))))
                    Assert.Equal("sales", ((List<DMPDetails>)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream)).Single().sRstDataBaseName);

                // the service reports the restore done: its status, the dump list and Restore are shown again for a next restore
                TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.ProductKeyValidation, true, null));
                var status = control.Controls.Find("lblRestoreProgress", true).Single();
                // This waits until the Restore button is shown again, pumping messages so that the
                // response can be handled.
                for (int i = 0; i < 100 && !restore.Visible; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Equal(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("RESTORE_SUCCESS"), status.Text);
                Assert.True(status.Visible && list.Visible && restore.Visible && restore.Enabled);
                Assert.Equal("Restore", restore.Text);

                // the next click opens a new edit session: the finished status is cleared and the dump-file and restore-to boxes shown
                restore.PerformClick();
                Assert.Equal(string.Empty, status.Text);
                Assert.Equal("Back", restore.Text);
                var table = (TableLayoutPanel)control.Controls.Find("tableLayoutPanel1", true).Single();
                Assert.True(table.Visible);
                // the database-name box stands inside the table, on its label's row; the list's label shows its text, not its key
                Control databaseName = control.Controls.Find("txtDatabaseName", true).Single();
                // The box's bounds must lie inside the table's client area, not just overlap it.
                Assert.True(table.ClientRectangle.Contains(databaseName.Bounds));
                Assert.Equal(table.GetPositionFromControl(control.Controls.Find("LBLDBNAME", true).Single()).Row, table.GetPositionFromControl(databaseName).Row);
                Assert.NotEqual("LBLSELDBFILE", control.Controls.Find("LBLSELDBFILE", true).Single().Text);
            }
        }

        [Fact]
        public void DeletingADumpRowKeepsTheOtherRowsFileNameAndSize()
        {
            // The recorder is not needed here, but the service must still answer the control.
            StartService();
            string appData = Path.Combine(Path.GetTempPath(), "sqltest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string dumps = Path.Combine(appData, IDComponent.Utility.Constants.SQL_BKP_FOLDER);
            Directory.CreateDirectory(dumps);
            File.WriteAllText(Path.Combine(dumps, "[sales].dmp"), "dump");
            File.WriteAllText(Path.Combine(dumps, "[stock].dmp"), "dump");
            var details = new AppDetails { AppDataPath = appData, ExePath = appData, UserName = "alice" };

            using (var host = new Form())
            using (var control = new SQLServerControl { ApplicationDetails = details })
            using (PlayUser(open =>
            {
                if (open is LocalFolderBrowseDialog browse && browse.Visible && browse.Tag == null)
                {
                    browse.Tag = 1;
                    var tree = (TreeView)browse.Controls.Find("trvLocalReeview", true).Single();
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    typeof(SystemBrowseDialog).GetField("folder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(browse, new DirectoryInfo(dumps));
                    ((Button)browse.Controls.Find("btnOK", true).Single()).PerformClick();
                }
                else if (open is MessageBoxForm box)
                    box.Close();
            }))
            {
                host.Controls.Add(control);
                host.Show();

                Assert.True(control.Launch(false, false));
                var list = ((ListViewControl)control.Controls.Find("lvwRstDatabases", true).Single()).m_ListViewControl;
                // until both dumps are listed and no more rows come in
                for (int i = 0, seen = -1; i < 50 && (list.Items.Count < 2 || list.Items.Count != seen); i++)
                {
                    seen = list.Items.Count;
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(200);
                }
                // Each row is read as its text and its second column, for example
                // "[stock].dmp|<size>".
                Func<string[]> rows = () => list.Items.Cast<ListViewItem>().Select(r => r.Text + "|" + r.SubItems[1].Text).ToArray();
                // These are all rows but the first. After the first is deleted, the list must
                // equal them exactly, in order and content.
                string[] kept = rows().Skip(1).ToArray();
                Assert.NotEmpty(kept);

                // the user deletes the first row with the Delete key: the other rows still show their dump file and size
                list.Items[0].Selected = true;
                // Control.OnKeyDown is protected, so it is invoked through reflection to deliver
                // the Delete key as the user would.
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.Equal(kept, rows());
            }
        }
    }
}
