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

        public ProgressResponse(string calledFrom, string contents, OpType opType, string userName, string clientID, object jObjectContent = null)
            : this()
        {
            sCalledFrom = calledFrom ?? string.Empty;
            Contents = contents;
            OpType = opType;
            UserName = userName;
            ClientID = clientID;
            JObjectContent = jObjectContent;
        }

        public string sCalledFrom { get; set; }

        public OpType OpType { get; set; }

        public string UserName { get; set; }

        /// <summary>Program that runs the job (empty for the main application's own jobs).</summary>
        public string ClientID { get; set; }

        public object JObjectContent { get; set; }

        public bool IsCached { get; set; }
    }
}
