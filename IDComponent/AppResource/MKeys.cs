namespace IDComponent.AppResource
{
    /// <summary>English message texts used where no localized string is found.</summary>
    public static class MKeys
    {
        public const string DISKIMG_DRIVE_NOT_READY = "Drive not ready";
        public const string DISKIMG_FILESYSTEM_NOT_AVAIBLE = "File system not available";
        public const string EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL = "This computer was deleted or replaced in your account, or the private key has changed. Log in again to continue.";
        public const string EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP = "The private key of your account has changed. Log in again to continue.";
        public const string HYPERV_MSG_VM = "The virtual machine is running. Do you want to turn it off and continue the restore?";
        public const string MSG_MAPPEDDRIVE_DISCONNECTED = "The mapped drive is disconnected.";
        public const string MSG_OF_USED = "{0} of {1} used";
        public const string MSG_SCHBKPRST_ERR_UNAUTHORIZED_ACC = "Unauthorized access.";
        public const string MSG_SELECTED = "Selected";
        public const string MSG_SERVERBACKUPEXPRESSPROGRESS = "Express backup in progress";
        public const string MSG_SERVERBACKUPLOCALPROGRESS = "Local backup in progress";
        public const string MSG_SERVERBACKUPONLINEPROGRESS = "Online backup in progress";
        public const string MSG_SERVERBACKUPTEMPPROGRESS = "Preparing backup";
        public const string MSG_SERVICE_RESTART_STEPS = "To restart the service, open the Service Control Manager (services.msc), select the service and click Restart.";
        public const string MSG_STAT_DISABLED = "Disabled";
        public const string MSG_UNABLE_TO_CONNECT = "Unable to connect.";
        public const string MSG_USED_SPACE = "Used space: ";
    }
}
