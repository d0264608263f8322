namespace IDComponent.Utility
{
    /// <summary>Saved credentials of a mapped drive or Wi-Fi location (LocalPath is the drive or SSID).</summary>
    public class MapDetails
    {
        public string LocalPath { get; set; } = string.Empty;
        public string RemotePath { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public int Autenticate { get; set; }
    }
}
