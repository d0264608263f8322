using System;
using System.Collections.Generic;
using System.Management;

namespace ClassLibrary1
{
    public static partial class List_VM
    {
        /// <summary>
        /// The guest VMs of this host, each as { name, id, state }: the host found by machine name,
        /// its guests through Msvm_HostedDependency, as GetVMMachines_Path reaches them.
        /// </summary>
        public static List<string[]> GetVirtualMachines(string strVirtualString)
        {
            List<string[]> vms = new List<string[]>();
            string ns = strVirtualString.Trim();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(ns, "SELECT * FROM Msvm_ComputerSystem WHERE Name = '" + Environment.MachineName + "'");
            foreach (ManagementObject host in searcher.Get())
            {
                ManagementObjectSearcher guests = new ManagementObjectSearcher(ns, "ASSOCIATORS OF {" + host.Path.ToString() + "} WHERE AssocClass = Msvm_HostedDependency");
                foreach (ManagementObject vm in guests.Get())
                {
                    vms.Add(new[] { vm["ElementName"].ToString(), vm["Name"].ToString(), vm["EnabledState"].ToString() });
                }
            }
            return vms;
        }
    }
}
