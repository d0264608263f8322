/*
 * Runs the service's Office 365 mailbox backup end to end against a mail store folder on disk,
 * whose path reaches the service through the EWS_STANDIN_STORE environment variable. Each test
 * gets its own temporary root, holding an app folder with IBCOMMON and a store with one account
 * line and one mailbox. Backup writes the advanced command file and calls the monitor's private
 * StartAdvBackup by reflection. It then reads the outcome back from the mailbox's backup.ini.
 * Dispose clears the process-wide variable and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BrimeRel;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The service's Microsoft 365 mailbox backup as AdvMonitor runs it from the advanced command
    /// file ("Office 365" tag), against the EWS stand-in's mail store.
    /// </summary>
    public class Office365ServiceTests : IDisposable
    {
        private const string Admin = "admin@contoso.test";
        /// <summary>
        /// A new GUID per instance; xUnit builds a fresh instance for every test, so tests never
        /// share a tree.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "o365svc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only exePath has an initializer here; appPath is assigned in the constructor.
        /// </summary>
        private readonly string appPath, exePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Util util;

        public Office365ServiceTests()
        {
            // The resource file must be loaded before Backup looks up the command file's name with
            // GetResource.
            ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
            ResourceDictionary.Resources.LoadResources(1);
            // A trailing separator is kept so that code appending a relative name straight onto
            // appPath still lands inside the folder.
            appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(appPath, "IBCOMMON"));
            string store = Path.Combine(root, "store");
            Directory.CreateDirectory(Path.Combine(store, "mailboxes", "user1@contoso.test", "Inbox"));
            // The account line pairs the administrator with the secret that the store accepts at
            // sign-in.
            File.WriteAllText(Path.Combine(store, "accounts.txt"), Admin + "=Secret1\n");
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", store);
            util = new Util(appPath, exePath);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", null);
            // An IOException from a file still held open is swallowed, so cleanup never fails the
            // test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>Runs one advanced command as the main app leaves it; returns the mailbox's backup.ini "Success".</summary>
        private string Backup(string password, string backupPath)
        {
            // The fields are joined by backspace characters: a leading "0", the administrator, the
            // password, the backup folder, the mailbox, then "Office365||" plus the mailbox, and a
            // closing separator.
            string args = "0\b" + Admin + "\b" + password + "\b" + backupPath + "\buser1@contoso.test\bOffice365||user1@contoso.test\b";
            // The command file is written as UTF-16: a "1" line, the argument line, the
            // termination file name and the "Office 365" tag, which selects the mailbox path.
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", ResourceDictionary.Resources.GetResource("admadv")), "1\n" + args + "\nterm_adv.txt\nOffice 365\n", Encoding.Unicode);
            typeof(AdvMonitor).GetMethod("StartAdvBackup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AdvMonitor(appPath, exePath), null);
            string success = string.Empty;
            util.ReadUserProfile(backupPath + "\\contoso.test\\user1\\", "backup.ini", "Backup", "Success", ref success);
            return success;
        }

        [Fact]
        public void MailboxIsBackedUpOnlyWithTheTenantSignInAndTheRightPassword()
        {
            string backupPath = Path.Combine(root, "bkp");
            Directory.CreateDirectory(backupPath);

            Assert.Equal(string.Empty, Backup("Secret1", backupPath));          // no tenant: refused before any mailbox
            Assert.Equal("false", Backup("tenant=wrong", backupPath));         // EWS refuses the sign-in
            // Only the "tenant=" form whose part after "=" matches accounts.txt ("Secret1") is
            // expected to back the mailbox up.
            Assert.Equal("true", Backup("tenant=Secret1", backupPath));
            // The backup file is named after the mailbox's local part (user1.ofl). The
            // backslash-built path goes through Util.FixPath before the check.
            Assert.True(File.Exists(Util.FixPath(backupPath + "\\contoso.test\\user1\\user1.ofl")));
        }

        [Fact]
        public void MailboxBackupProgressIsWellFormedXml()
        {
            // as the backup library leaves its progress: items done, items in all
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", "Office365Progress.txt"), "1,2");
            // The arguments are a user name, a running stopwatch, 0, 1 and ProgressType.Backup.
            // The test then checks only that the _ui file parses as XML and carries
            // completedfiles.
            typeof(AdvMonitor).GetMethod("CalculateOffice365BackupProgress", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new AdvMonitor(appPath, exePath), new object[] { "tester", System.Diagnostics.Stopwatch.StartNew(), 0, 1, ProgressType.Backup });
            System.Xml.Linq.XElement item = System.Xml.Linq.XElement.Parse(File.ReadAllText(Path.Combine(appPath, "IBCOMMON", "Office365Progress_ui.txt")));
            Assert.Equal("0", (string)item.Attribute("completedfiles"));
        }

        [Fact]
        public void LoginCommandGetsTheMailboxesAndTheTabsSetIsBackedUpWithThatSignIn()
        {
            // the administrator signs in to its own mailbox; as the login page leaves it and the tenant, then sends its command
            Directory.CreateDirectory(Path.Combine(root, "store", "mailboxes", Admin, "Inbox"));
            // These two files carry the sign-in, while the login command itself gets empty
            // strings, so the listing depends on what is written here.
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", "user.txt"), Admin);
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", "tenant.txt"), "Secret1");
            AdvanceBackupResponse listed = ServiceRepliesTests.Ask(new Office365LoginCommand("", "", string.Empty), AdvanceCommands.GetOffice365MailBoxList, appPath);
            Assert.True(listed.IsSuccess);
            Assert.Contains("user1@contoso.test", (List<string>)listed.Response);

            // as Office365BackupViewModel.BackupNow saves and sends the ticked mailbox
            string setName = Constants.OFFICE365_BKPSET + "[Local]", backupPath = Path.Combine(root, "bkp");
            // The set's XML and its content, holding the single ticked mailbox, must both exist
            // before StartBackupSet names the set.
            util.WriteBackupSetXML(setName, "tester", BackupSetType.Office365);
            util.WriteBackupSetContent(setName, "tester", new List<string> { "user1@contoso.test" }, 0, false, false);
            GlobalType.StructParams sp = new GlobalType.StructParams { sUsername = "tester", sBksetName = setName, sBksetFile = "-", sDestination = backupPath };
            BackupRestoreResult result = new ApplicationCommandRunner(appPath, exePath).Run("prof", new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, new CommandBuilder(sp).ToString(), 1, "tester", setName));
            // Result false means the job succeeded; Errors becomes the failure message otherwise.
            Assert.False(result.Result, result.Errors);
            Assert.True(File.Exists(Util.FixPath(backupPath + "\\contoso.test\\user1\\user1.ofl")));
        }
    }
}
