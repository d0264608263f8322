/*
 * Decides where a VMware restore lands: it opens a vSphere SDK session, then either checks that an
 * existing virtual machine named NewVmName can take the backup or creates a new one on the chosen
 * datastore. For an existing target it checks the overwrite and power-off settings, the disk count
 * and delta disks, then pairs each backup disk with a target disk by size and file name, filling
 * mappedDisk. For a new machine it adds up the backup disk sizes, checks them against the
 * datastore's free space and hands creation to create_NewVm_SplitBackup. The finally block logs
 * out whenever service content was retrieved.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Vim25Api;

#endregion

namespace VmwareBackup
{
    public partial class VmwareStreamingClient
    {
        #region Structures

        /// <summary>
        /// Holds a virtual machine's location, size and power state.
        /// </summary>
        public struct VirtualMachineInfo
        {
            public string strDataCentre;
            public string host;
            public string strVMName;
            public string strVMXPath;
            public string moRef;
            public long strVMSize;
            public bool isVmOn;
        }

        /// <summary>
        /// Holds a disk's parent and its size.
        /// </summary>
        public struct DiskInfoForEvs
        {
            public string parent;
            public long size;
        }

        /// <summary>
        /// Holds a datastore's name, reference and owning host, with its capacity and free space.
        /// </summary>
        public struct SplitDataStoreInfo
        {
            public string dataStoreName;
            public string moRef;
            public string hostName;
            public long capacity;
            public long freeSpace;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true with Moref set and mappedDisk filled, mapping each backup disk key to a
        /// target disk path; otherwise returns false with error set. mappedDisk must not already
        /// hold backup keys, because Add throws on a duplicate key and the outer catch turns that
        /// into a failure.
        /// </summary>
        public bool Get_Vm_For_Restore(string ipAdress, string userName, string password, string port, string Vmname,
            string iniFilePath, string NewVmName, ref string Moref,
            Dictionary<string, long> backupDisks, string datastoreName, ref string error,
            ref Dictionary<string, string> mappedDisk, StreamingRestoreSettings vmSettings,
            string targetHost = "")
        {
            var booleanResponse = false;
            VimService vim25Service = null;
            ServiceContent sContent = null;
            var vmInfo = new Dictionary<string, string>();
            try
            {
                writetrace("entered Get_Vm_For_Restore");
                var svcRef = new ManagedObjectReference();
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(AcceptAllCertifications);
                // This limit is process-wide through ServicePointManager, so it affects every HTTP
                // connection in the process, not just this session.
                ServicePointManager.DefaultConnectionLimit = 99;
                ServicePointManager.ServerCertificateValidationCallback +=
                    delegate(object sender, X509Certificate cert, X509Chain chain,
                        SslPolicyErrors sslPolicyErrors)
                    {
                        return true;
                    };
                // Allows TLS 1.0 through 1.2 for all later connections in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;
                // Create the Vim service object and configure it to use the specified
                // server.
                svcRef.type = "ServiceInstance";
                // ServiceInstance is the fixed root object of the vSphere API, and it is the only
                // object that can be queried before login.
                svcRef.Value = "ServiceInstance";
                vim25Service = new VimService {Timeout = 60000000, Url = "https://" + ipAdress.Trim() + ":" + port.Trim() + "/sdk", CookieContainer = new CookieContainer()};
                sContent = vim25Service.RetrieveServiceContent(svcRef);
                // When the endpoint reports itself as ESXi, the connected host is the only host,
                // so any targetHost passed in is replaced with the connection address.
                if (sContent.about.name.ToLower().Contains("esxi")) targetHost = ipAdress;
                try
                {
                    // If login fails, the method returns false with the exception text, and the
                    // finally block still tries to log out.
                    vim25Service.Login(sContent.sessionManager, userName, password, null);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    writetrace("error in connect reconnecting GetVMwaremachines" + ex);
                    return booleanResponse;
                }

                var VmList = new Dictionary<string, VmInfoRestore>();
                ManagedObjectReference tempHostMor = null;
                // A true result takes the existing-VM path. VmList and tempHostMor are filled by
                // this call and used below.
                if (CheckIfVmPresent(ref vim25Service, ref sContent, ref VmList, NewVmName, targetHost, ref tempHostMor))
                {
                    if (vmSettings.overWriteExistingVM == false)
                    {
                        error = "Restoring to existing virtual machine is failed, as overwriting virtual machine is disabled";
                        return false;
                    }

                    if (VmList.TryGetValue(NewVmName, out var tempVmInfo))
                    {
                        var powerstate = tempVmInfo.powerstate;
                        // An empty power state is treated as powered off. Any other state except
                        // poweredoff, checked case-insensitively, needs powerOffAndContinue.
                        if (powerstate.Length > 0 && powerstate.ToLower().ToString() != "poweredoff")
                        {
                            writetrace(NewVmName + " is in " + powerstate);
                            if (vmSettings.powerOffAndContinue == false)
                            {
                                error = "Restoring to powered on virtual machine failed";
                                return false;
                            }

                            PowerOffVm(ref vim25Service, sContent, tempHostMor);
                        }

                        if (backupDisks.Count == 0)
                        {
                            writetrace("No disks found in the backup");
                            error = "No disks found in the backup";
                            return false;
                        }

                        // Counts must match exactly. A backup with 2 disks cannot go to a machine
                        // with 3 disks, even if two of them would match.
                        if (backupDisks.Count != tempVmInfo.disks.Count)
                        {
                            writetrace("Disk count in the backup does not match the selected virtual machine");
                            error = "Disk count in the backup does not match the selected virtual machine";
                            return false;
                        }

                        if (tempVmInfo.IsDeltaDiskPresent)
                        {
                            writetrace("Selected virtual machine contains snapshots or delta disks. Consolidate disks and try again.");
                            error = "Selected virtual machine contains snapshots or delta disks. Consolidate disks and try again.";
                            return false;
                        }

                        // Compare individual disk sizes
                        foreach (var entry in backupDisks)
                        {
                            var tempDiskName = string.Empty;
                            // Keys containing a colon are split at the last backslash, so
                            // C:\b\disk1.vmdk gives disk1.vmdk. Other keys are split at the last
                            // slash. With no separator, LastIndexOf returns -1 and the whole key
                            // is used.
                            if (entry.Key.Contains(":"))
                                tempDiskName = entry.Key.Substring(entry.Key.LastIndexOf("\\") + 1).ToLower();
                            else
                                tempDiskName = entry.Key.Substring(entry.Key.LastIndexOf("/") + 1).ToLower();

                            // A match needs the same byte size and a target path ending in the
                            // file name. Because this is a suffix check, disk1.vmdk also matches
                            // mydisk1.vmdk. Removing each matched disk stops two backup disks from
                            // mapping to one target disk.
                            var tempItem = tempVmInfo.disks.Find(item => (item.size == entry.Value) && item.diskPath.ToLower().EndsWith(tempDiskName));
                            if(tempItem != null)
                            {
                                mappedDisk.Add(entry.Key, tempItem.diskPath);
                                tempVmInfo.disks.Remove(tempItem);
                            }
                        }

                        // Any unmatched backup disk fails the restore, and mappedDisk may then
                        // hold only some of the pairs.
                        if (mappedDisk.Count != backupDisks.Count)
                        {
                            writetrace("Disk configuration does not match the backup. Restore as a new virtual machine.");
                            error = "Disk configuration does not match the backup. Restore as a new virtual machine.";
                            return false;
                        }

                        Moref = tempVmInfo.Moref;
                        return true;
                    }

                    writetrace("Selected virtual machine not found. Restore as a new virtual machine.");
                    error = "Selected virtual machine not found. Restore as a new virtual machine.";
                    return false;
                }

                writetrace("creating new vm ");
                // Total bytes across all backup disks, used for the free-space check.
                long disksize = 0;
                if (backupDisks.Count == 0)
                {
                    writetrace("No disks found in the backup");
                    error = "No disks found in the backup";
                    return false;
                }

                foreach (var item in backupDisks)
                {
                    disksize += item.Value;
                    writetrace(string.Format("disk {0} size is {1}", item.Key, item.Value));
                }

                // Disks that are all zero-sized, for example two entries of 0, reach this check
                // and fail.
                if (disksize == 0)
                {
                    writetrace("backedup disk size is zero, please check");
                    error = "Backup disk size is zero. Select valid backup data.";
                    return false;
                }

                writetrace(string.Format("Total disk size is {0}", disksize));
                // An empty datastore name stops here, before any query to the server.
                if (datastoreName == string.Empty)
                {
                    writetrace("Unable to find the datastore to create the vm");
                    error = "Unable to find the datastore to create the virtual Machine,Please check the permissions and freespace";
                    return false;
                }

                ManagedObjectReference selectedHostMor = null;
                //check free space in datastore
                var tempFreeSpace =
                    GetDataStoreFreeSpace(ref vim25Service, ref sContent, datastoreName, targetHost, ref selectedHostMor);
                // GetDataStoreFreeSpace also sets selectedHostMor. For example, disks of 60 GB and
                // 40 GB need 100 GB, so a datastore with 80 GB free fails here. A zero free space
                // is shown as 0 B rather than being formatted.
                if (disksize > tempFreeSpace)
                {
                    var freeSpace = tempFreeSpace != 0 ? Utility.FormatSize(tempFreeSpace.ToString()) : "0 B";
                    var reqSpace = disksize != 0 ? Utility.FormatSize(disksize.ToString()) : "0 B";

                    writetrace("Freespace in selected datastore is less than the required size. available freespace is " + freeSpace + " and Required space is " + reqSpace);
                    error = "Insufficient free space on the selected datastore. Available freespace: " + freeSpace + " and Required space: " + reqSpace;
                    return false;
                }

                // An empty string returned here means creation failed, and the error set below
                // overwrites any error the call wrote.
                Moref = create_NewVm_SplitBackup(ref vim25Service, ref sContent, NewVmName, Vmname, datastoreName,
                    backupDisks, ref mappedDisk, ref error, iniFilePath, targetHost);
                if (Moref == string.Empty)
                {
                    booleanResponse = false;
                    error = "Unable to create the virtual machine";
                }
                else
                {
                    writetrace("new vm has created successFully::moref:" + Moref);
                    booleanResponse = true;
                }

                return booleanResponse;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions end here, including a duplicate key from mappedDisk.Add,
                // and they are reported through error.
                writetrace("Exception in Create_Vm_splitBackup::" + ex);
                error = ex.Message;
                booleanResponse = false;
                return false;
            }
            finally
            {
                try
                {
                    // Logout runs only after service content was retrieved. Its errors are only
                    // traced, so they never change the method's result.
                    if (vim25Service != null && sContent != null) vim25Service.Logout(sContent.sessionManager);
                }
                catch (Exception ex)
                {
                    writetrace("Error in Logout" + ex);
                }
            }
        }

        #endregion
    }
}
