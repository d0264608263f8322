using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 restore tab: the backed-up mailboxes and the one picked for restore.</summary>
    public class Office365RestoreViewModel : BaseViewModels.BaseViewModel
    {
        private bool isOffice365RestoreVisible;
        private Office365MailBoxDetails office365RestoreSelectedMailBox;
        private Task restoreTask;

        /// <summary>Tells the restore view to take the mailbox selected in its list.</summary>
        public event EventHandler selectedOffice365RestoreMail;

        public ObservableCollection<Office365MailBoxDetails> Office365RestoreMailBoxes { get; } = new ObservableCollection<Office365MailBoxDetails>();

        /// <summary>The restore button: restores the selected mailbox; not while a restore runs.</summary>
        public RelayCommand Office365RestoreCommand { get; }

        public Office365RestoreViewModel()
        {
            Office365RestoreCommand = new RelayCommand(o => RestoreSelectedMailBox(), o => restoreTask == null || restoreTask.IsCompleted);
        }

        /// <summary>Set while the restore tab is shown; showing it lists the backed-up mailboxes again.</summary>
        public bool IsOffice365RestoreVisible
        {
            get { return isOffice365RestoreVisible; }
            set
            {
                SetProperty(ref isOffice365RestoreVisible, value);
                if (value)
                    LoadOffice365RestoreMailBoxes();
            }
        }

        public Office365MailBoxDetails Office365RestoreSelectedMailBox
        {
            get { return office365RestoreSelectedMailBox; }
            set { SetProperty(ref office365RestoreSelectedMailBox, value); }
        }

        /// <summary>The backup tab's destination, where the service's backup leaves &lt;domain&gt;\&lt;mailbox&gt;\&lt;mailbox&gt;.ofl.</summary>
        private static string BackupPath => Office365ControlViewModel.GetInstance.Office365BackupVM.BackupDestination;

        /// <summary>Lists each mailbox that has its .ofl in the backup path (a mailbox without domain has its own name as folder).</summary>
        public void LoadOffice365RestoreMailBoxes()
        {
            try
            {
                Office365RestoreMailBoxes.Clear();
                if (!Directory.Exists(BackupPath))
                    return;
                foreach (string domainDir in Directory.GetDirectories(BackupPath))
                {
                    foreach (string mailBoxDir in Directory.GetDirectories(domainDir))
                    {
                        string domain = Path.GetFileName(domainDir), mailBox = Path.GetFileName(mailBoxDir);
                        if (File.Exists(Path.Combine(mailBoxDir, mailBox + ".ofl")))
                            Office365RestoreMailBoxes.Add(new Office365MailBoxDetails { MailBox = mailBox == domain ? mailBox : mailBox + "@" + domain });
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in Office365RestoreViewModel.LoadOffice365RestoreMailBoxes " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the mailbox selected in the view and puts its backup back into it through
        /// office365bkp.exe, signed in as the Office 365 login's administrator and tenant.
        /// </summary>
        private void RestoreSelectedMailBox()
        {
            selectedOffice365RestoreMail?.Invoke(this, EventArgs.Empty);
            if (Office365RestoreSelectedMailBox == null)
                return;
            string mailBox = Office365RestoreSelectedMailBox.MailBox;
            string[] parts = mailBox.Split('@');
            string backupFile = Path.Combine(BackupPath, parts[parts.Length - 1], parts[0], parts[0] + ".ofl");
            Office365LoginViewModel login = Office365ControlViewModel.GetInstance.Office365LoginVM;
            ObjUtil.Write_UITrace("Office365RestoreViewModel: restoring " + mailBox + " from " + backupFile);
            restoreTask = Task.Run(() => new office365lib.office365bkp().Dorestore(login.UserName, mailBox, login.TenantId, backupFile));
        }
    }
}
