namespace IDComponent.TCP
{
    /// <summary>Asks the service to send a user's log to remote management.</summary>
    public class RemoteManageLogCommand : TCPMessage
    {
        public RemoteManageLogCommand()
        {
        }

        public RemoteManageLogCommand(string userName, string profileName, string contents)
        {
            UserName = userName;
            ProfileName = profileName;
            Contents = contents;
        }

        public string UserName { get; set; }
    }
}
