namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    /// <summary>The VMware screen's members the file restore screen reads (is a VMware restore listening to progress).</summary>
    public partial class VMWareViewModel
    {
        private static VMWareViewModel instance;

        public static VMWareViewModel Instance
        {
            get { return instance ?? (instance = new VMWareViewModel()); }
        }

        /// <summary>The VMware restore tab, made with the VMware screen.</summary>
        public VMwareRestoreViewModel VMwareRestoreVM { get; set; } = new VMwareRestoreViewModel();
    }
}
