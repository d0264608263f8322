using System.Net;
using System.Net.Sockets;

/// <summary>Ports of this machine for the tests' own servers.</summary>
internal static class Loopback
{
    /// <summary>A port that nothing listens on now.</summary>
    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
