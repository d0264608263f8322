using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.TCP;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>The service's progress of a Hyper-V backup, handed on by the backup screen (BackupViewModel), and its end, heard from Backup Now on.</summary>
    public partial class HyperVBackupViewModel
    {
        /// <summary>Progress of this user's Hyper-V backup: the progress panel shows.</summary>
        public void BackupProgressResponseReceived(object sender, ProgressResponse e)
        {
            string contents = e?.Contents ?? string.Empty;
            if (e == null || string.Compare(e.UserName, CurrentUserData.Username, true) != 0
                || !(e.OpType == OpType.OPHYPERV || contents.Contains("MSG_ADV_HYPERV_BKPPROG") || (e.OpType == OpType.OPBKP && contents.Contains("bkpSetName=\"IDHyperVBkset"))))
                return;
            ViewModelService.Instance.IsBackupInProgress = true;
            IsProgressTabVisible = true;
        }

        /// <summary>The service ended this user's Hyper-V backup: the tab stops listening, the progress panel hides and the side columns come back.</summary>
        public void BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            if (e == null || e.Errors == "BKP_UNDERWAY" || e.IsCDP || string.Compare(e.UserName, CurrentUserData.Username, true) != 0
                || (!string.IsNullOrEmpty(e.BackupSetName) && !e.BackupSetName.StartsWith("IDHyperVBkset")))
                return;
            TCPClientOperations.Instance.BackupProgressResponseReceived -= BackupProgressResponseReceived;
            TCPClientOperations.Instance.BackupCompletedMessageReceived -= BackupCompletedMessageReceived;
            IsHypervBackupProgressSubScribed = false;
            ViewModelService.Instance.IsBackupInProgress = false;
            RaiseChangeLeftGridSize(false);
            IsProgressTabVisible = false;
        }
    }
}
