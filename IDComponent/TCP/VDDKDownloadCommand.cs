namespace IDComponent.TCP
{
    /// <summary>Asks the service to fetch the VMware disk library for the version in Contents.</summary>
    public class VDDKDownloadCommand : TCPMessage
    {
        public VDDKDownloadCommand()
        {
        }

        public VDDKDownloadCommand(string vmVersion)
        {
            Contents = vmVersion;
        }
    }
}
