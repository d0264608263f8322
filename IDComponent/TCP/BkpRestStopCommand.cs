namespace IDComponent.TCP
{
    /// <summary>Stops the running backup (IsBackup) or restore of a user.</summary>
    public class BkpRestStopCommand : TCPMessage
    {
        public BkpRestStopCommand()
        {
        }

        public BkpRestStopCommand(string userName, bool isBackup, string contents)
        {
            UserName = userName;
            IsBackup = isBackup;
            Contents = contents;
        }

        public string UserName { get; set; }

        public bool IsBackup { get; set; }
    }
}
