namespace IDComponent.TCP
{
    /// <summary>A named command (see <see cref="Commands"/>) with its argument in Contents.</summary>
    public class TCPCommand : TCPMessage
    {
        public TCPCommand()
        {
        }

        public TCPCommand(string command, string contents)
        {
            Command = command;
            Contents = contents;
        }

        public string Command { get; set; }
    }
}
