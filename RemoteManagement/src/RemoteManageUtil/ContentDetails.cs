/*
 * Holds the four name and id strings that DBReadWrite copies into each database request.
 */
namespace RemoteManagement.RemoteManageUtil
{
    internal class ContentDetails
    {
        public string cname { get; set; }
        public string aname { get; set; }
        public string pname { get; set; }
        public string mid { get; set; }
    }
}
