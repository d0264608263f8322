using System.Net.NetworkInformation;

namespace IDComponent.Utility.NetworkManager
{
    /// <summary>Whether this machine has a working network connection.</summary>
    public static class NetworkManager
    {
        public static bool IsAvailable { get { return NetworkInterface.GetIsNetworkAvailable(); } }
    }
}
