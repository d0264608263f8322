namespace IDComponent.Wifi
{
    /// <summary>The Wi-Fi network this machine is connected to.</summary>
    public class WifiDetails
    {
        public string SSID { get; set; } = string.Empty;
        public string GatewayIP { get; set; } = string.Empty;
    }
}
