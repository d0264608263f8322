/*
 * Finds the virtual disk files of one Hyper-V guest through WMI. Two small extension methods walk
 * from a computer-system object to its settings data and then to its resource allocation settings.
 * Both lookup methods query the host's Msvm_ComputerSystem by machine name, follow
 * Msvm_HostedDependency to the guests, and keep only the guest whose Name equals the given ID.
 * They add each path ending in vhd or vhdx to the caller's Hashtable, with the path as both key
 * and value. Exceptions are caught and dropped, so a failure part-way leaves whatever was already
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;

namespace ClassLibrary1
{
   public static partial class  List_VM
    {
        //handy extension methods on WMI management objects
        public static ManagementObject GetSettings(this ManagementObject VM)
        {
            // The class name is upper-cased before comparing, so WMI's casing of __CLASS does not
            // matter. An object of any other class falls through to null.
            if (VM["__CLASS"].ToString().ToUpperInvariant() ==  "MSVM_COMPUTERSYSTEM")
            {
                // Returns the first related settings object that is enumerated; if there are
                // several, the rest are ignored, and if there are none the method returns null.
                foreach (ManagementObject setting in VM.GetRelated("MSVM_VirtualSystemSettingData"))
                    return setting;
            }

            return null;
        }

        public static IEnumerable<ManagementObject> GetDevices(this ManagementObject VM)
        {
            switch (VM["__CLASS"].ToString().ToUpperInvariant())
            {
                case "MSVM_COMPUTERSYSTEM": //if we passed in a computer system, first get its settings...
                    // A computer system needs the settings hop first, so this depends on
                    // GetSettings finding a settings object.
                    return GetSettings(VM)
                        .GetRelated("MSVM_ResourceAllocationSettingData")
                        .Cast<ManagementObject>();
                case "MSVM_VIRTUALSYSTEMSETTINGDATA": //...if we passed in a settings object we can skip that step
                    return VM
                        .GetRelated("MSVM_ResourceAllocationSettingData")
                        .Cast<ManagementObject>();
                // Any other class gives null rather than an empty sequence, so callers must
                // null-check, as GetVMMachines_path1 does.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns every key in diskaray, including keys the caller put there before the call, in
        /// Hashtable order rather than discovery order.
        /// </summary>
        public static List<string> GetVMMachines_Path(string strVirtualString, string ID, ref Hashtable diskaray)
        {
            try
            {
                // strVirtualString is used as the WMI namespace path for both queries.
                string ns = strVirtualString.Trim();

                //Frame the Query
                string Query = "SELECT * FROM Msvm_ComputerSystem " +
                                            "WHERE Name = '" + Environment.MachineName + "'";

                //Get the result
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(ns, Query);
                // Selects the host's own computer-system entry, matched on the local machine name.
                foreach (ManagementObject device in searcher.Get())
                {

                    // Associators of the host over Msvm_HostedDependency are the guest systems it
                    // hosts.
                    Query = "ASSOCIATORS OF {" + device.Path.ToString() + "} " +
                             "WHERE AssocClass = Msvm_HostedDependency";
                  
                    ManagementObjectSearcher srchVmObject = new ManagementObjectSearcher(ns, Query);

                    //here we are going to loop to get each and every metadata of that VM Guest machine
                    foreach (ManagementObject VmName in srchVmObject.Get())
                    {
                        PropertyDataCollection props = VmName.SystemProperties;

                        string elementName = VmName["ElementName"].ToString();
                        string state = VmName["EnabledState"].ToString();

                        // The match on ID is an exact, case-sensitive string comparison;
                        // ElementName and EnabledState are read for every guest, whether or not it
                        // matches.
                        if (VmName["Name"].ToString() == ID)
                        {
                            //-- fetch the VHD in the VM info seaction... 
                            ManagementObjectCollection mgmtCollection = VmName.GetRelated("Msvm_VirtualSystemSettingData");
                            int no = mgmtCollection.Count;

                            foreach (ManagementObject mo in mgmtCollection)
                            {
                                // Follows Msvm_VirtualSystemSettingDataComponent from each
                                // settings object to its storage allocation entries, asking for
                                // instances rather than class definitions.
                                foreach (ManagementObject diskDrive in mo.GetRelated("Msvm_StorageAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent", null, null, null, null, false, null))
                                {
                                    // Keeps only entries whose ResourceType is 31, which the code
                                    // treats as a hard drive. The unboxing cast assumes the
                                    // property holds a UInt16.
                                    if ((UInt16)diskDrive["ResourceType"] == 31)
                                    {
                                        //this is a HardDrive
                                        string[] hostedResources = diskDrive["HostResource"] as string[];

                                        // If HostResource is missing, fpath becomes "" and the
                                        // length check skips this drive. Only the first element is
                                        // tested, but all elements are then scanned.
                                        string fpath= (hostedResources == null ? "" : hostedResources[0]).ToString();
                                        if( fpath.Length > 3)
                                        {
                                            foreach (string vhd_path in hostedResources)
                                            {
                                                // Lower-casing makes the extension test
                                                // case-insensitive. "D.VHDX" passes through the
                                                // second test, and "disk.avhd" also passes, because
                                                // it ends in "vhd".
                                                if (vhd_path.ToLower().EndsWith("vhd") || vhd_path.ToLower().EndsWith("vhdx"))
                                                {
                                                    try
                                                    {
                                                      // Hashtable.Add throws on a duplicate key and the
                                                      // catch ignores it, so a path shared by several
                                                      // drives is stored once.
                                                      diskaray.Add(vhd_path, vhd_path);

                                                    }
                                                    catch (Exception exEr)
                                                    {

                                                    }

                                                }
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                }//outer  
            }
            catch(Exception ExPath)
            {

            }
            // Results go into the ref table and are also returned as a list of its keys.
            return diskaray.Keys.Cast<string>().ToList();
        }


        /// <summary>
        /// Another way to get path of the VHD
        /// </summary>
        /// <param name="strVirtualString"></param>
        /// <param name="ID"></param>
        /// <param name="vmObjects"></param>
        public static void GetVMMachines_path1(string strVirtualString, string ID, ref Hashtable vmObjects)
        {
            // Uses the same host-to-guest lookup as GetVMMachines_Path, but reads disk paths from
            // the resource allocation entries returned by GetDevices. It returns nothing;
            // vmObjects is the only output.
            try
            {
                string ns = strVirtualString.Trim();

                //Frame the Query
                string Query = "SELECT * FROM Msvm_ComputerSystem " +
                                            "WHERE Name = '" + Environment.MachineName + "'";

                //Get the result
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(ns, Query);
                foreach (ManagementObject device in searcher.Get())
                {                   

                    Query = "ASSOCIATORS OF {" + device.Path.ToString() + "} " +
                             "WHERE AssocClass = Msvm_HostedDependency";

                    ManagementObjectSearcher srchVmObject = new ManagementObjectSearcher(ns, Query);

                    //here we are going to loop to get each and every metadata of that VM Guest machine
                    foreach (ManagementObject VmName in srchVmObject.Get())
                    {
                        PropertyDataCollection props = VmName.SystemProperties;

                        string elementName = VmName["ElementName"].ToString();
                        string state = VmName["EnabledState"].ToString();

                        if (VmName["Name"].ToString() == ID)
                        {
                            string diskpath = string.Empty;
                            // Guests reached through Msvm_HostedDependency normally report
                            // Msvm_ComputerSystem; the settings-data label shares the same branch,
                            // because GetDevices handles both.
                            switch(VmName["__CLASS"].ToString().ToUpperInvariant())
                            {
                                case "MSVM_COMPUTERSYSTEM":
                                case "MSVM_VIRTUALSYSTEMSETTINGDATA":

                                   var devicess= VmName.GetDevices();
                                    if (devicess != null)
                                    {
                                        try
                                        {
                                            // ElementName must equal "Hard Disk Image" exactly. An
                                            // entry with no ElementName throws, and the catch
                                            // below then skips the remaining devices.
                                            ManagementObject[] vhds = devicess.Where(dev => dev["ElementName"].ToString().Equals("Hard Disk Image")).ToArray();
                                            int count = vhds.Count();
                                            for (int i = 0; i < count; i++)
                                            {
                                                // Only the first Connection entry is used as the
                                                // disk path. A device whose Connection is missing
                                                // throws, and the rest of the loop is abandoned.
                                                diskpath = (((string[])vhds[i]["Connection"])).First().ToString();
                                                if (diskpath.ToLower().EndsWith("vhd") || diskpath.ToLower().EndsWith("vhdx"))
                                                {
                                                    try
                                                    {
                                                        // As in GetVMMachines_Path, a duplicate path makes
                                                        // Add throw and is skipped.
                                                        vmObjects.Add(diskpath, diskpath);
                                                    }
                                                    catch (Exception exEr)
                                                    {

                                                    }
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {

                                        }

                                    }

                                    break;

                                // Reached only when the hosted object is itself a resource
                                // allocation settings entry. GetDevices handles only computer
                                // systems and settings data, so for this class it returns null.
                                case "MSVM_RESOURCEALLOCATIONSETTINGDATA":

                                    var devices = VmName.GetDevices();

                                    // This check on the entry's own ElementName ignores case,
                                    // while the filter below compares exactly.
                                    if (VmName["ElementName"].ToString().Equals("Hard Disk Image", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            ManagementObject[] vhds = devices.Where(dev => dev["ElementName"].ToString().Equals("Hard Disk Image")).ToArray();
                                            int count = vhds.Count();
                                            for (int i = 0; i < count; i++)
                                            {
                                                diskpath = (((string[])vhds[i]["Connection"])).First().ToString();
                                                if (diskpath.ToLower().EndsWith("vhd") || diskpath.ToLower().EndsWith("vhdx"))
                                                {
                                                    try
                                                    {
                                                        vmObjects.Add(diskpath, diskpath);
                                                    }
                                                    catch (Exception exEr)
                                                    {

                                                    }
                                                }

                                            }

                                        }
                                        catch (Exception ex)
                                        {

                                        }

                                    }


                                    break;
                            }
                        }
                    }
                }//outer  
            }
            catch (Exception ExPath)
            {

            }
        }
    }
}
