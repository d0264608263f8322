namespace IDComponent.Utility
{
    /// <summary>
    /// State of one engine run that the callers set before it and read after it.
    /// </summary>
    public class EVSGlobals
    {
        /// <summary>Set when the run was stopped through its terminate file.</summary>
        public bool OPER_ABORT;
        /// <summary>Set when the run was cancelled through its cancel file.</summary>
        public bool OPER_CANCEL;
        /// <summary>Application kind: 1/4 online, 2/3 portable (local) account.</summary>
        public int IDRIVEAPPLICATION;
        public string sPortablePath = string.Empty;
        public string DeviceId = string.Empty;
        public string DeviceName = string.Empty;
        public string PortableDiskID = string.Empty;
        /// <summary>Engine server of the account: the "Server" setting unless the caller sets it.</summary>
        public string sServerAddress = AppResource.ResourceDictionary.Resources.GetResource("Server");
        /// <summary>Exit code of the last engine run.</summary>
        public int nExitCode;
    }
}
