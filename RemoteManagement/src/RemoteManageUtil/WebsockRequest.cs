/*
 * Describes one websocket request: channel type, profile and user names, request text and object
 * content.
 */
namespace RemoteManagement.RemoteManageUtil {
    public class WebsockRequest {
        public ChannelType channeltype { get; set; }
        public string profilename { get; set; }
        public string username { get; set; }
        public string request { get; set; }
        public object JObjectContent { get; set; }
    }
}
