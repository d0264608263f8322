/*
 * Returns a MAC address as hex without separators. It prefers a WMI adapter whose PNP device ID
 * contains "PCI\" and falls back to the first network interface with a non-empty physical address,
 * returning empty if neither yields one.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace Sync
{
    public class MachineInfo
    {
        public static string GetMACAddress()
        {
			//Try to get MAC using Win32 first
			string mac = string.Empty;
            try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
				foreach (ManagementObject queryObj in searcher.Get())
				{
					if (queryObj["PNPDeviceID"].ToString().Contains("PCI\\"))
					{
						mac = queryObj["MACAddress"].ToString();
						mac = mac.Replace(":", string.Empty);
						break;
					}
				}
			}
			catch (Exception)
			{
				TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Exception Fetching MACID with PNPDI");
			}
				if (String.IsNullOrEmpty(mac.Trim()))
				{
					// Switch to Network Interface if WMI MAC Fetching fails
					foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
					{
						if (mac != string.Empty)
							break;

						// PhysicalAddress.ToString yields uppercase hex with no separators,
						// matching the colon-stripped WMI form; an empty result lets the loop try
						// the next interface.
						mac = adapter.GetPhysicalAddress().ToString();
					}
				}
			return mac;
        }
    }
}
