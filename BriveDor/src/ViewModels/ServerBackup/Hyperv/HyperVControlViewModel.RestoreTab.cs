namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public partial class HyperVControlViewModel
    {
        /// <summary>The Hyper-V restore tab.</summary>
        public HyperVRestoreViewModel HyperVRestoreVM { get; set; } = new HyperVRestoreViewModel();
    }
}
