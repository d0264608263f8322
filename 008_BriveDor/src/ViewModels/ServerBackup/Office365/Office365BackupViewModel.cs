namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 backup tab.</summary>
    public class Office365BackupViewModel : BaseViewModels.BaseViewModel
    {
        private bool isOffice365BackupVisible;

        public bool IsOffice365BackupVisible
        {
            get { return isOffice365BackupVisible; }
            set { SetProperty(ref isOffice365BackupVisible, value); }
        }
    }
}
