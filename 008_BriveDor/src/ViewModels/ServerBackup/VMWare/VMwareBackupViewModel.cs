namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using BriveDor.ViewModels.ServerBackup.CommonControls;

    /// <summary>The VMware backup tab: whether its progress panel shows a running backup.</summary>
    public partial class VMwareBackupViewModel : ServerBackupDestinationViewModel
    {
        private bool isProgressTabVisible;

        /// <summary>Set while the progress panel of a running VMware backup is shown.</summary>
        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            set { isProgressTabVisible = value; RaisePropertyChanged("IsProgressTabVisible"); }
        }
    }
}
