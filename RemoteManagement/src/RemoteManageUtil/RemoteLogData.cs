/*
 * Plain property bags passed to and from the JSON serializer. Property names are used as JSON keys
 * exactly as written, so renaming one changes the exchanged format.
 */
namespace RemoteManagement.RemoteManageUtil
{
    /// <summary>
    /// Filled by ParseReadData, where channeltype is parsed into the ChannelType enum.
    /// </summary>
    public class ReadChannelDetails
    {
        public ChannelType channeltype { get; set; }
        public object content { get; set; }
        public string bid { get; set; }
        public string grp { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Built by ParseDataToWrite, which writes channeltype as the enum name and never leaves bid
    /// empty.
    /// </summary>
    public class WriteChannelDetails
    {
        public string channeltype { get; set; }
        public object content { get; set; }
        public string bid { get; set; }
    }

    public class ConnectedChannelList
    {
        public string path { get; set; }
        public string gid { get; set; }
    }

    public class TreeViewStructure
    {
        public bool children { get; set; }
        public string path { get; set; }
        public string type { get; set; }
        public string parent { get; set; }
        public bool isDefault { get; set; }
    }

    public class TreeViewStructureForSpecialFolders
    {
        public bool children { get; set; }
        public string path { get; set; }
        public string type { get; set; }
        public string parent { get; set; }
        public string displayname { get; set; }
        public bool isDefault { get; set; }
    }
}
