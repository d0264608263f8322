namespace IDComponent.TCP
{
    /// <summary>
    /// A remote-management restore request reached the service: IsRestoreStarted false when only
    /// the destination was set, true when the restore itself was requested.
    /// </summary>
    public class RemoteManageRestoreCommand : TCPMessage
    {
        public RemoteManageRestoreCommand()
        {
        }

        public RemoteManageRestoreCommand(string userName, string profileName, bool isRestoreStarted, string contents)
        {
            UserName = userName;
            ProfileName = profileName;
            IsRestoreStarted = isRestoreStarted;
            Contents = contents;
        }

        public string UserName { get; set; }

        public bool IsRestoreStarted { get; set; }
    }
}
