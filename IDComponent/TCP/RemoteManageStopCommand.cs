/*
 * Carries the user and profile whose remote-management link should stop; ProfileName and Contents
 * are inherited from TCPMessage, only UserName is declared here.
 */
namespace IDComponent.TCP
{
    /// <summary>Stops the remote-management connection of a user and profile.</summary>
    public class RemoteManageStopCommand : TCPMessage
    {
        public RemoteManageStopCommand()
        {
        }

        public RemoteManageStopCommand(string userName, string profileName, string contents)
        {
            UserName = userName;
            ProfileName = profileName;
            Contents = contents;
        }

        public string UserName { get; set; }
    }
}
