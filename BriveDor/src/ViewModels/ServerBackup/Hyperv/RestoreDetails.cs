namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>The result of restoring one VM, for the restore summary and session log.</summary>
    public class RestoreDetails
    {
        public string vmName = string.Empty;
        public bool bSuccess;
        public string sError = string.Empty;
    }
}
