namespace IDComponent.AdvanceBackup.HyperV
{
    /// <summary>A Hyper-V VM found in a backup location.</summary>
    public partial class VMBackupInfo
    {
        public string Name { get; set; }
        public string VMID { get; set; }
        public string VHDFile { get; set; }
        public string MetaDataFile { get; set; }
    }
}
