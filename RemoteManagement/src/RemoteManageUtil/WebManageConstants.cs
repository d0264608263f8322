namespace RemoteManagement.RemoteManageUtil
{
    /// <summary>
    /// Fixed parts of the remote-management endpoints: the websocket, database and REST paths,
    /// the client id sent in the headers and the registry value that marks a deleted computer.
    /// </summary>
    public static class WebManageConstants
    {
        public const string EVSNOTIFY_WS = "evsnotify_ws/";
        public const string EVSNOTIFY = "notify/";
        public const string EVSNOTIFYDB = "db/";
        public const string EVSNOTIFY_REST = "evsnotify_rest";
        public const string GID_WIN = "win";
        public const string REG_DELETE_COMPUTER = "_DeleteComputer";
        /// <summary>The channel credentials key; kept hidden as the product's other keys.</summary>
        public const string AES_KEY = IDComponent.Utility.Constants.AES_KEY;
    }
}
