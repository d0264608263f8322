namespace IDComponent.Utility
{
    /// <summary>How a backup destination drive is attached.</summary>
    public enum DriveConnectionType
    {
        Local,
        Network,
        NetworkConnection,
        WirelessConnection,
        Wifi,
        NASDevice
    }
}
