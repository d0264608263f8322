namespace RemoteManagement
{
    /// <summary>Ping interval change on an open WebSocket4Net socket, as the channels call it.</summary>
    public static class WebSocketExtensions
    {
        /// <summary>Keeps the automatic ping on, every nSeconds.</summary>
        public static void ChangeAutoSendPingInterval(this WebSocket4Net.WebSocket websocket, int nSeconds)
        {
            websocket.AutoSendPingInterval = nSeconds;
            websocket.EnableAutoSendPing = true;
        }
    }
}
