namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>The Hyper-V screen's members the file restore screen reads (is a Hyper-V backup listening to progress).</summary>
    public partial class HyperVControlViewModel
    {
        private static HyperVControlViewModel instance;

        public static HyperVControlViewModel Instance
        {
            get { return instance ?? (instance = new HyperVControlViewModel()); }
        }

        /// <summary>The Hyper-V backup tab, once the Hyper-V screen made it.</summary>
        public HyperVBackupViewModel HyperVBackupVM { get; set; }
    }
}
