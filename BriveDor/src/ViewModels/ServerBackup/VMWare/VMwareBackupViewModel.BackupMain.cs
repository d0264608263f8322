using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.TCP;

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    /// <summary>The service's progress and end of a VMware backup, handed on by the backup screen (BackupViewModel).</summary>
    public partial class VMwareBackupViewModel
    {
        /// <summary>Set while this tab listens to the service's backup progress; BackupViewModel subscribes it on the first VMware progress.</summary>
        public bool isVMWareBackupProgressSubScribed { get; set; }

        /// <summary>Progress of this user's VMware backup: the progress panel shows.</summary>
        public void BackupProgressResponseReceived(object sender, ProgressResponse e)
        {
            string contents = e?.Contents ?? string.Empty;
            if (e == null || string.Compare(e.UserName, CurrentUserData.Username, true) != 0
                || !(e.OpType == OpType.OPVMW || contents.Contains("MSG_ADV_VMWARE_BKPPROG") || (e.OpType == OpType.OPBKP && contents.Contains("bkpSetName=\"IDVMwareBkset"))))
                return;
            ViewModelService.Instance.IsBackupInProgress = true;
            IsProgressTabVisible = true;
        }

        /// <summary>The service ended this user's VMware backup: the tab stops listening and the progress panel hides.</summary>
        public void BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            if (e == null || e.Errors == "BKP_UNDERWAY" || e.IsCDP || string.Compare(e.UserName, CurrentUserData.Username, true) != 0
                || (!string.IsNullOrEmpty(e.BackupSetName) && !e.BackupSetName.StartsWith("IDVMwareBkset")))
                return;
            TCPClientOperations.Instance.BackupProgressResponseReceived -= BackupProgressResponseReceived;
            TCPClientOperations.Instance.BackupCompletedMessageReceived -= BackupCompletedMessageReceived;
            isVMWareBackupProgressSubScribed = false;
            ViewModelService.Instance.IsBackupInProgress = false;
            IsProgressTabVisible = false;
        }
    }
}
