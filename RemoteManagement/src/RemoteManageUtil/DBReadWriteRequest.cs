
/*
 * Carries one database request inside DBReadWrite from the public entry point to the send loop.
 * Its token is replaced when a refresh succeeds.
 */
namespace RemoteManagement.RemoteManageUtil
{
    internal class DBReadWriteRequest
    {
        public string endpoint { get; set; }

        public DBChannelType channeltype { get; set; }

        public DBTableNames table { get; set; }

        public DBOperationType operation { get; set; }

        public string cname { get; set; }

        public string aname { get; set; }

        public string pname { get; set; }

        public string mid { get; set; }

        public object content { get; set; }

        public string token { get; set; }
    }
}
