namespace IDComponent.TCP
{
    /// <summary>The service's answer to an advanced-backup request (<see cref="AdvanceCommands"/>).</summary>
    public partial class AdvanceBackupResponse : TCPMessage
    {
        public AdvanceBackupResponse()
        {
            Type = MessageType.Response;
        }

        public AdvanceBackupResponse(AdvanceCommands commandType, bool isSuccess, object response)
            : this()
        {
            CommandType = commandType;
            IsSuccess = isSuccess;
            Response = response;
        }

        public AdvanceCommands CommandType { get; set; }

        public bool IsSuccess { get; set; }

        public object Response { get; set; }

        /// <summary>Plain database names that go with a GetDatabaseList answer.</summary>
        public System.Collections.Generic.List<string> SimpleDBList { get; set; }
    }
}
