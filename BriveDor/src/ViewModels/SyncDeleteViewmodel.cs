using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels
{
    /// <summary>
    /// View model of the sync delete popup: the user confirms (true) or declines (false) that
    /// items deleted on this computer are also deleted from the cloud drive; the answer closes the popup.
    /// </summary>
    public class SyncDeleteViewmodel : BaseViewModels.BaseViewModel
    {
        public delegate void SyncDeleteWindowOpenHandler(bool status);

        /// <summary>Raised with the user's answer; the popup stores it and closes.</summary>
        public event SyncDeleteWindowOpenHandler SyncWindowCloseReceived;

        public RelayCommand YesCommand { get; private set; }
        public RelayCommand NoCommand { get; private set; }

        public SyncDeleteViewmodel()
        {
            YesCommand = new RelayCommand(o => SyncWindowCloseReceived?.Invoke(true));
            NoCommand = new RelayCommand(o => SyncWindowCloseReceived?.Invoke(false));
        }
    }
}
