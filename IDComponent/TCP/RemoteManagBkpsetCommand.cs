namespace IDComponent.TCP
{
    /// <summary>Remote management changed a backup set of a user (an empty name means the local destination).</summary>
    public partial class RemoteManagBkpsetCommand : TCPMessage
    {
        public RemoteManagBkpsetCommand()
        {
        }

        public RemoteManagBkpsetCommand(string userName, string backupSetName, string contents)
        {
            UserName = userName;
            BackupSetName = backupSetName;
            Contents = contents;
        }

        public string UserName { get; set; }

        public string BackupSetName { get; set; }
    }
}
