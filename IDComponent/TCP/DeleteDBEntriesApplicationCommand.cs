namespace IDComponent.TCP
{
    /// <summary>Asks the service to delete entries from a backup database (DBDelete holds them).</summary>
    public class DeleteDBEntriesApplicationCommand : ApplicationCommand
    {
        public DeleteDBEntriesApplicationCommand()
        {
        }

        public DeleteDBEntriesApplicationCommand(string source, object dbDelete, ApplicationCommands command, string commandLine, int processId)
            : base(source, command, commandLine, processId, string.Empty)
        {
            DBDelete = dbDelete;
        }

        public object DBDelete { get; set; }
    }
}
