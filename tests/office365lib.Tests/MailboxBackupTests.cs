/*
 * Tests of office365bkp backup, restore and mailbox listing against a mailbox store kept in files.
 * The constructor builds that store under a fresh temp root, with folders for two mailboxes and an
 * accounts file. It names the store in EWS_STANDIN_STORE and writes the root into
 * IBLocalService.txt beside the library's assembly. Dispose removes both. Each test first fills
 * user1's mailbox through an ExchangeService impersonating it. It then calls the backup, restore
 * or listing method and checks the archive or the target mailbox.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using office365lib;
using Xunit;

namespace office365lib.Tests
{
    public class MailboxBackupTests : IDisposable
    {
        private const string Admin = "admin@contoso.test";
        private const string Password = "Secret1";
        private const string Mail = "From: a@contoso.test\r\nTo: user1@contoso.test\r\nSubject: Quarterly report\r\n\r\nNumbers attached.\r\n";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "o365-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The file sits beside office365bkp's assembly, so it is shared by every instance. Dispose
        /// deletes it after each test.
        /// </summary>
        private readonly string _localPathFile = Path.Combine(Path.GetDirectoryName(typeof(office365bkp).Assembly.Location), "IBLocalService.txt");

        public MailboxBackupTests()
        {
            var store = Path.Combine(_root, "store");
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", store);
            Directory.CreateDirectory(Path.Combine(store, "mailboxes", "user1@contoso.test"));
            Directory.CreateDirectory(Path.Combine(store, "mailboxes", "user2@contoso.test"));
            // One line in name=password form gives the only login the store accepts: the admin
            // with Secret1.
            File.WriteAllText(Path.Combine(store, "accounts.txt"), Admin + "=" + Password + "\n");
            // The root is written with a trailing slash, e.g. /tmp/o365-<32 hex chars>/.
            File.WriteAllText(_localPathFile, _root + "/");
        }

        public void Dispose()
        {
            File.Delete(_localPathFile);
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        /// <summary>
        /// Logs in as the admin and impersonates the given mailbox, so saved folders and items go
        /// into that mailbox.
        /// </summary>
        private static ExchangeService Service(string mailbox)
        {
            return new ExchangeService
            {
                Credentials = new WebCredentials(Admin, Password),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox)
            };
        }

        [Fact]
        public void MailboxIsBackedUpToZipAndRestored()
        {
            var source = Service("user1@contoso.test");
            var inbox = new Folder(source) { DisplayName = "Inbox", FolderClass = "IPF.Note" };
            inbox.Save(WellKnownFolderName.MsgFolderRoot);
            // The mail is saved from raw MIME bytes, so the restored copy can be compared byte for
            // byte.
            new EmailMessage(source) { MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(Mail)) }.Save(inbox.Id);
            var zip = Path.Combine(_root, "user1.zip");

            Assert.True(new office365bkp().DobackupEWS(Admin, Password, "user1@contoso.test", zip));
            using (var archive = Ionic.Zip.ZipFile.Read(zip))
            {
                // An entry is named by folder, then subject, a hyphen and a suffix, ending in
                // .eml, e.g. Inbox/Quarterly report-<suffix>.eml.
                Assert.Contains(archive.EntryFileNames, n => n.StartsWith("Inbox/Quarterly report-") && n.EndsWith(".eml"));
            }

            // Dorestore takes the target mailbox before the password, unlike DobackupEWS. Here
            // user1's backup goes into user2.
            new office365bkp().Dorestore(Admin, "user2@contoso.test", Password, zip);

            var target = Service("user2@contoso.test");
            // Single also checks that the restore made exactly one Inbox in user2.
            var restored = target.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(10)).Single(f => f.DisplayName == "Inbox");
            var item = restored.FindItems(new ItemView(10)).Items.Single();
            Assert.Equal("Quarterly report", item.Subject);
            Assert.Equal(Mail, Encoding.UTF8.GetString(item.MimeContent.Content));
        }

        [Fact]
        public void SecondBackupToTheSameFolderKeepsEveryMailMappedForRestore()
        {
            var source = Service("user1@contoso.test");
            var inbox = new Folder(source) { DisplayName = "Inbox", FolderClass = "IPF.Note" };
            inbox.Save(WellKnownFolderName.MsgFolderRoot);
            new EmailMessage(source) { MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(Mail)) }.Save(inbox.Id);
            // the job's form <backup path>\<domain>\<mailbox>\<mailbox>.ofl: the metadata map goes beside the zip
            var zip = _root + "/backup\\contoso.test\\user1\\user1.ofl";

            Assert.True(new office365bkp().DobackupEWS(Admin, Password, "user1@contoso.test", zip));
            // A second mail is added between the backups, so the second backup to the same path
            // must keep the mapping for the first mail too.
            new EmailMessage(source) { MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(Mail.Replace("Quarterly", "Yearly"))) }.Save(inbox.Id);
            Assert.True(new office365bkp().DobackupEWS(Admin, Password, "user1@contoso.test", zip));

            // restoring to the same mailbox puts each mail back onto its own copy: none is doubled
            new office365bkp().Dorestore(Admin, "user1@contoso.test", Password, zip);

            // The inbox is user1's own, so two items prove each mail went back onto its copy:
            // doubling would give four.
            var items = inbox.FindItems(new ItemView(10)).Items;
            Assert.Equal(new[] { "Quarterly report", "Yearly report" }, items.Select(i => i.Subject).OrderBy(s => s));
        }

        [Fact]
        public void MailboxesAreListedOnlyWithTheRightLogin()
        {
            string error = string.Empty;
            // Gives the admin a mailbox folder as well, so it appears in the listing.
            Directory.CreateDirectory(Path.Combine(_root, "store", "mailboxes", Admin));

            // With the wrong password the list is empty and the error text holds the HTTP status
            // 401.
            var mailboxes = new office365bkp().ListMailboxSMTP(Admin, Admin, "wrong", ref error, Path.Combine(_root, "officecred2.txt"));

            Assert.Empty(mailboxes);
            Assert.Contains("401", error);
            // Windows PowerShell is not here: its listing fails and the directory's name resolution answers
            mailboxes = new office365bkp().ListMailboxSMTP(Admin, Admin, Password, ref error, Path.Combine(_root, "officecred2.txt"));
            // The same error variable is passed again. The right login lists all three mailbox
            // folders, shown sorted.
            Assert.Equal(new[] { Admin, "user1@contoso.test", "user2@contoso.test" }, mailboxes.OrderBy(m => m));
        }
    }
}
