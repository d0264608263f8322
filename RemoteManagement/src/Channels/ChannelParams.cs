namespace RemoteManagement.Channels
{
    /// <summary>What a channel needs to open: paths, the account, the server and this machine.</summary>
    public class ChannelParams
    {
        public string AppPath { get; set; }
        public string ExePath { get; set; }
        public string Username { get; set; }
        public string UsernameforChannel { get; set; }
        public string ProfileName { get; set; }
        public string ServerIP { get; set; }
        public string PortNo { get; set; }
        public string MachineName { get; set; }
        public string SytemUUID { get; set; }
        public RemoteManageUtil.ServerTime TokenServerTime { get; set; }
    }
}
