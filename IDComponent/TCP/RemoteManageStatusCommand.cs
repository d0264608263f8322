/*
 * Carries a user name and the status text; neither constructor sets the inherited ProfileName.
 */
namespace IDComponent.TCP
{
    /// <summary>Remote-management status of a user ("0" / "1" in Contents).</summary>
    public class RemoteManageStatusCommand : TCPMessage
    {
        public RemoteManageStatusCommand()
        {
        }

        public RemoteManageStatusCommand(string userName, string contents)
        {
            UserName = userName;
            Contents = contents;
        }

        public string UserName { get; set; }
    }
}
