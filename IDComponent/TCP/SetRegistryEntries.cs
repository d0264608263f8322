namespace IDComponent.TCP
{
    /// <summary>Asks the service (which may write them) to store a user's device entries in the registry.</summary>
    public class SetRegistryEntries : TCPMessage
    {
        public SetRegistryEntries()
        {
        }

        public SetRegistryEntries(string userName, string deviceId, string keyName, string contents)
        {
            UserName = userName;
            DeviceId = deviceId;
            KeyName = keyName;
            Contents = contents;
        }

        public string UserName { get; set; }

        public string DeviceId { get; set; }

        public string KeyName { get; set; }
    }
}
