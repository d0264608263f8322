namespace IDComponent.TCP
{
    /// <summary>Asks the service to run a Hyper-V restore with the options in Contents.</summary>
    public class HyperVRestoreCommand : TCPMessage
    {
        public HyperVRestoreCommand()
        {
        }

        public HyperVRestoreCommand(string commandOptions)
        {
            Contents = commandOptions;
        }
    }
}
