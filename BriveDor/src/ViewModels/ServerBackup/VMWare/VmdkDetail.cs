namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    /// <summary>A backed-up disk file and its name in datastore form ("[datastore1] vm1/disk.vmdk").</summary>
    public class VmdkDetail
    {
        public string FullPath { get; set; }
        public string FormattedVmdk { get; set; }
    }
}
