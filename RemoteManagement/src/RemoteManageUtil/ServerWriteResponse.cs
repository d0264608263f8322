using System.Collections.Generic;
namespace RemoteManagement.RemoteManageUtil
{
    /// <summary>
    /// BackupsetDetails starts as an empty dictionary, so reading it never gives null unless a
    /// caller assigns null.
    /// </summary>
    public class ServerWriteResponse
    {
        private Dictionary<string, string> backupsetDetails = new Dictionary<string, string>();
        /// <summary>
        /// Used to contain operation status response.
        /// </summary>
        public object content { get; set; }

        /// <summary>
        /// Used to contain operation details response.
        /// </summary>
        public Dictionary<string, string> BackupsetDetails
        {
            get
            {
                return backupsetDetails;
            }
            set
            {
                backupsetDetails = value;
            }
        }
    }
}
