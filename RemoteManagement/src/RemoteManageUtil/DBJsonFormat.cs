/*
 * Defines the JSON shape of one database request. DBReadWrite fills it from a DBReadWriteRequest
 * and sets operation only for the operation channel.
 */
using Newtonsoft.Json;

namespace RemoteManagement.RemoteManageUtil
{
    internal class DBJsonFormat
    {
        public string channeltype { get; set; }

        public string table { get; set; }

        public string cname { get; set; }

        public string aname { get; set; }

        public string pname { get; set; }

        public string mid { get; set; }

        public object content { get; set; }

        public string operation { get; set; }
    }
}
