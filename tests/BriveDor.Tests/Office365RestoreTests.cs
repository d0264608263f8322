/*
 * One test seeds a mailbox store at a temp path and points EWS_STANDIN_STORE at it, with
 * accounts.txt pairing the admin with its tenant. It saves an Inbox with one message and backs the
 * mailbox up with office365bkp.DobackupEWS into a domain\mailbox\mailbox.ofl layout. It then
 * empties the mailbox and restores through the shared Office365ControlViewModel, first with a
 * wrong tenant and then with the right one. Dispose clears the variable and deletes the
 * IBLocalService.txt file written beside the office365lib assembly, as well as the temp root.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BriveDor.ViewModels.ServerBackup.Office365;
using Microsoft.Exchange.WebServices.Data;
using office365lib;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The Office 365 restore tab (Office365RestoreViewModel → office365bkp.Dorestore → office365bkp.exe):
    /// a mailbox backed up where the service's backup leaves it (&lt;path&gt;\&lt;domain&gt;\&lt;mailbox&gt;\&lt;mailbox&gt;.ofl)
    /// is listed when the tab shows and goes back into the EWS stand-in's store only with the right tenant.
    /// </summary>
    public class Office365RestoreTests : IDisposable
    {
        private const string Admin = "admin@contoso.test", Tenant = "Secret1", Mailbox = "user1@contoso.test";
        private readonly string root = Path.Combine(Path.GetTempPath(), "o365rst-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This file sits beside the library assembly, not under the temp root, so Dispose deletes
        /// it separately.
        /// </summary>
        private readonly string localPathFile = Path.Combine(Path.GetDirectoryName(typeof(office365bkp).Assembly.Location), "IBLocalService.txt");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", null);
            // File.Delete does not throw when the file is missing.
            File.Delete(localPathFile);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void SelectedMailBoxIsRestoredOnlyWithTheRightTenant()
        {
            string store = Path.Combine(root, "store"), mailboxDir = Path.Combine(store, "mailboxes", Mailbox), backupPath = Path.Combine(root, "bkp");
            Directory.CreateDirectory(mailboxDir);
            Directory.CreateDirectory(Path.Combine(backupPath, "contoso.test", "user1"));
            // Each account line is "admin=tenant". The restore result below depends on the tenant
            // matching this pair.
            File.WriteAllText(Path.Combine(store, "accounts.txt"), Admin + "=" + Tenant + "\n");
            File.WriteAllText(localPathFile, root + "/");
            Environment.SetEnvironmentVariable("EWS_STANDIN_STORE", store);
            // This same service object is later used to read back the folders after each restore.
            var service = new ExchangeService { Credentials = new WebCredentials(Admin, Tenant), ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Mailbox) };
            var inbox = new Folder(service) { DisplayName = "Inbox", FolderClass = "IPF.Note" };
            inbox.Save(WellKnownFolderName.MsgFolderRoot);
            // The MIME subject "Quarterly report" is what the final assertion expects on the
            // restored item.
            new EmailMessage(service) { MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes("Subject: Quarterly report\r\n\r\nNumbers.\r\n")) }.Save(inbox.Id);
            Assert.True(new office365bkp().DobackupEWS(Admin, Tenant, Mailbox, Path.Combine(backupPath, "contoso.test", "user1", "user1.ofl")));
            // Recreating the mailbox folder empty means the restore starts from an empty store.
            Directory.Delete(mailboxDir, true);
            Directory.CreateDirectory(mailboxDir);

            Office365ControlViewModel control = Office365ControlViewModel.GetInstance;
            // The control is a shared instance, so the destination and admin set here are what the
            // restore tab uses.
            control.Office365BackupVM.BackupDestination = backupPath;
            control.Office365LoginVM.UserName = Admin;
            Office365RestoreViewModel vm = control.Office365RestoreVM;
            // Selecting the only listed mailbox when the event fires mirrors what the view does.
            vm.selectedOffice365RestoreMail += (s, e) => vm.Office365RestoreSelectedMailBox = vm.Office365RestoreMailBoxes.Single();   // as the view does
            // Making the tab visible is what lists the backed-up mailboxes.
            vm.IsOffice365RestoreVisible = true;
            Assert.Equal(Mailbox, vm.Office365RestoreMailBoxes.Single().MailBox);

            Restore(control, "wrong");
            // A wrong tenant leaves no folders in the mailbox.
            Assert.Empty(service.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(10)));

            Restore(control, Tenant);
            var restored = service.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(10)).Single(f => f.DisplayName == "Inbox");
            Assert.Equal("Quarterly report", restored.FindItems(new ItemView(10)).Items.Single().Subject);
        }

        private static void Restore(Office365ControlViewModel control, string tenant)
        {
            control.Office365LoginVM.TenantId = tenant;
            control.Office365RestoreVM.Office365RestoreCommand.Execute(null);
            // The wait ends when CanExecute returns true. The assertion fails if that has not
            // happened within 60 000 ms.
            Assert.True(SpinWait.SpinUntil(() => control.Office365RestoreVM.Office365RestoreCommand.CanExecute(null), 60000));
        }
    }
}
