using System.Collections.Generic;
using BriveDor.ViewModels.Utility;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.Backup
{
    /// <summary>
    /// View model of the archive cleanup window opened for the selected backup sets: "clean up now"
    /// asks the service to rebuild the archive-cleanup records of each set, then closes the window.
    /// </summary>
    public class ArchiveCleanupViewModel : BaseViewModels.BaseViewModel
    {
        public delegate void ArchiveCleanupWindowOpenHandler();

        /// <summary>Raised when the window is to close.</summary>
        public event ArchiveCleanupWindowOpenHandler ArchiveCleanupWindowCloseReceived;

        private readonly List<string> selectedItems;

        public RelayCommand ArchiveCleanupNowCommand { get; private set; }

        public ArchiveCleanupViewModel(List<string> lstSelectedItems)
        {
            selectedItems = lstSelectedItems ?? new List<string>();
            ArchiveCleanupNowCommand = new RelayCommand(o => ArchiveCleanupNowCommandExecute());
        }

        private void ArchiveCleanupNowCommandExecute()
        {
            string userName = string.Empty;
            ObjUtil.ReadUserProfile(Util.GetAppDataPath() + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "UserName", ref userName);
            foreach (string backupSetPath in selectedItems)
                TCPClientWrapper.Instance.SendMessage(new StartArchiveCleanupDBRecreationCommand(userName, Util.GetCurrentProfilename(), backupSetPath, string.Empty));
            ArchiveCleanupWindowCloseReceived?.Invoke();
        }
    }
}
