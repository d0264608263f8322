namespace RemoteManagement.RemoteManageUtil
{
    /// <summary>One message pushed on a channel: whose it is, its channel type and its content.</summary>
    public class WebManageDataDetails
    {
        public string Username { get; set; }
        public string ProfileName { get; set; }
        public ChannelType DataType { get; set; }
        public string Data { get; set; }
        public dynamic content { get; set; }
        public bool IsPropData { get; set; }
    }
}
