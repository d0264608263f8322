namespace IDComponent.Utility
{
    public partial class Constants
    {
        /// <summary>The folder VMware backups are kept in (the restore's folder check looks for it in a path).</summary>
        public const string VMWARE_BKP_FOLDER = "IDVMwareBkp";
    }
}
