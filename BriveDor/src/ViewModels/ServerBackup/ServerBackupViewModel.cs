namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>
    /// The server backup screens' shared state (one instance for the main control and the popup):
    /// which VMware tabs may be used and whether the VMware host is signed in.
    /// </summary>
    public partial class ServerBackupViewModel : BaseViewModels.BaseViewModel
    {
        private static ServerBackupViewModel instance;
        private bool isVMwareRestoreTabEnabled = true;
        private bool isVMwareLoginSuccess;

        public static ServerBackupViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServerBackupViewModel();
                }
                return instance;
            }
        }

        public bool IsVMwareRestoreTabEnabled
        {
            get { return isVMwareRestoreTabEnabled; }
            set { isVMwareRestoreTabEnabled = value; RaisePropertyChanged("IsVMwareRestoreTabEnabled"); }
        }

        public bool IsVMwareLoginSuccess
        {
            get { return isVMwareLoginSuccess; }
            set { isVMwareLoginSuccess = value; RaisePropertyChanged("IsVMwareLoginSuccess"); }
        }
    }
}
