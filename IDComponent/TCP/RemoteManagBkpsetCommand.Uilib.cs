namespace IDComponent.TCP
{
    // Written for the main application's TCPClientOperations until the tcp owner's lands; the lead keeps the owner's.
    /// <summary>Tells the main application that a backup set was changed (e.g. by remote management).</summary>
    public partial class RemoteManagBkpsetCommand : TCPMessage
    {
        public string BackupSetName { get; set; }
    }
}
