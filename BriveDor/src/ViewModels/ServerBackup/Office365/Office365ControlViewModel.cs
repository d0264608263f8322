namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>
    /// The Office 365 screen: one shared instance holding the login, backup and restore view
    /// models that its tabs bind to.
    /// </summary>
    public class Office365ControlViewModel : BaseViewModels.BaseViewModel
    {
        private static Office365ControlViewModel instance;

        public static Office365ControlViewModel GetInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Office365ControlViewModel();
                }
                return instance;
            }
        }

        public Office365LoginViewModel Office365LoginVM { get; set; }
        public Office365BackupViewModel Office365BackupVM { get; set; }
        public Office365RestoreViewModel Office365RestoreVM { get; set; }

        private Office365ControlViewModel()
        {
            Office365LoginVM = new Office365LoginViewModel();
            Office365BackupVM = new Office365BackupViewModel();
            Office365RestoreVM = new Office365RestoreViewModel();
        }
    }
}
