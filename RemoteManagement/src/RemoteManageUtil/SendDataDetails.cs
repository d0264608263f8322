/*
 * Bundles one outgoing message: profile and user names, channel type, the data to send or write,
 * and an isProgress flag.
 */
namespace RemoteManagement.RemoteManageUtil {
    public class SendDataDetails {
        public string profilename { get; set; }
        public string username { get; set; }
        public ChannelType channeltype { get; set; }
        public string datatosend { get; set; }
        public object datatowrite { get; set; }
        public object JObjectContent { get; set; }
        public bool isProgress { get; set; }
    }
}
