using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>The signed-in account as the account settings show it: login name and device.</summary>
    public class AccountSettingsViewModel
    {
        public static AccountSettingsViewModel Instance { get; } = new AccountSettingsViewModel();

        public string CurrentLoginData => CurrentUserData.Username;

        public string DeviceId => CurrentUserData.DeviceId;

        /// <summary>Tells the trace that the backup-set task limit of this device was asked for.</summary>
        public void PingWSWithBackupsetTaskLimit()
        {
            new Util().Write_UITrace("Backup-set task limit asked for account " + CurrentLoginData + ", device " + DeviceId);
        }
    }
}
