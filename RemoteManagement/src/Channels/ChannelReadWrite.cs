namespace RemoteManagement.Channels
{
    /// <summary>Base of the remote-management channels: the account and paths they work for.</summary>
    public class ChannelReadWrite
    {
        protected string APPPATH = string.Empty;
        protected string EXEPATH = string.Empty;

        public ChannelReadWrite(ChannelParams channelparams)
        {
            APPPATH = channelparams.AppPath;
            EXEPATH = channelparams.ExePath;
            Username = channelparams.Username;
            UsernameforChannel = channelparams.UsernameforChannel;
            Profilename = channelparams.ProfileName;
            serverToken = channelparams.TokenServerTime;
        }

        public string Username { get; set; }
        public string UsernameforChannel { get; set; }
        public string Profilename { get; set; }
        protected RemoteManageUtil.ServerTime serverToken;
    }
}
