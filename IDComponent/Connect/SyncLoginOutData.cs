namespace IDComponent.Connect
{
    /// <summary>Sync details that a login returns (see <see cref="Authentication.Cont_login"/>).</summary>
    public class SyncLoginOutData
    {
        public string strMappedSyncUser = string.Empty;

        public string strMappedSyncUserPwd = string.Empty;

        public string strSyncPNS = string.Empty;
    }
}
