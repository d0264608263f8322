namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using BriveDor.ViewModels.BaseViewModels;

    /// <summary>The VMware screen: holds its backup tab for the views that read it.</summary>
    public partial class VMWareViewModel : BaseViewModel
    {
        private VMwareBackupViewModel vmwareBackupVM = new VMwareBackupViewModel();

        /// <summary>The VMware backup tab, made with the VMware screen.</summary>
        public VMwareBackupViewModel VMwareBackupVM
        {
            get { return vmwareBackupVM; }
            set { vmwareBackupVM = value; RaisePropertyChanged("VMwareBackupVM"); }
        }
    }
}
