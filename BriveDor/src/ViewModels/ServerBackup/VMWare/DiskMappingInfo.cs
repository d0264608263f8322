namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    /// <summary>Where a backed-up disk goes on restore: the created VM's disk path and the VM's moref.</summary>
    public class DiskMappingInfo
    {
        public string DiskValue { get; set; }
        public string Moref { get; set; }
    }
}
