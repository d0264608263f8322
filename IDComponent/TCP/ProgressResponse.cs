namespace IDComponent.TCP
{
    /// <summary>
    /// Progress of a running job, sent by the service. Contents is "ProgressType number::payload".
    /// The service keeps the last one per user and profile and sends it again, with IsCached set,
    /// to a client that registers later.
    /// </summary>
    public class ProgressResponse : TCPMessage
    {
        public ProgressResponse()
        {
            Type = MessageType.Update;
            sCalledFrom = string.Empty;
        }

        public ProgressResponse(string calledFrom, string contents, OpType opType, string userName, string backupSetName, object jObjectContent = null)
            : this()
        {
            sCalledFrom = calledFrom ?? string.Empty;
            Contents = contents;
            OpType = opType;
            UserName = userName;
            BackupSetName = backupSetName;
            JObjectContent = jObjectContent;
        }

        public string sCalledFrom { get; set; }

        public OpType OpType { get; set; }

        public string UserName { get; set; }

        public string BackupSetName { get; set; }

        public object JObjectContent { get; set; }

        public bool IsCached { get; set; }
    }
}
