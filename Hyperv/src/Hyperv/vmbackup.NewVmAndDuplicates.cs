/*
 * Rebuilds and checks Hyper-V virtual machines during a restore, driven by INI sections that the
 * class reads through readini. vm_duplicate_restore creates a temporary VM with PowerShell New-VM,
 * using the generation and startup memory saved for the source VM. It registers the VM's removal
 * with rollbackManager, rolls back if a cancel is pending, and otherwise passes the new VM id and
 * the controller table to newvm_attach, which attaches each listed controller. Separate helpers
 * look for repeated paths in disk tables, export a VM definition over WMI, confirm that saved
 * configuration files exist, and encode, decode or clean VM names.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

using Microsoft.Win32;
using System.Text.RegularExpressions;
using HypervBackup;
using System.Management.Automation;
using System.Runtime.ExceptionServices;

namespace Hyperv
{
    public partial class vmbackup
    {
        public void attachnewidecontroller(string inipath, string vmid, ref Hashtable controller)
        {
            try
            {
                writetrace("Entered attachnewidecontroller");
                string valuestr = readini(inipath, "Attach_controller", "ID", "");
                if (!string.IsNullOrEmpty(valuestr))
                {
                    // IDs come from a '#'-separated list, and empty pieces from leading, trailing
                    // or doubled separators are filtered out.
                    foreach (string id in valuestr.Split('#').Where(id => !string.IsNullOrEmpty(id)))
                    {
                        // The disk value has every ':' removed before it is used as the section
                        // name for the path lookup.
                        string disk_id = readini(inipath, "Attach_disk", id, "").Replace(":", "");
                        string path = readini(inipath, disk_id, "path", "");
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in attachnewidecontroller: " + ex);
            }
        }

        /// <summary>
        /// For each ID in the '#'-separated Attach_controller/ID list, looks up the controller
        /// table by that ID and calls attach_IDE_CONTROLLER_newvm on the new VM only when the entry
        /// converts to a non-empty string. IDs missing from the table are skipped. An exception
        /// stops the loop and is only traced, so attachments made before it stay in place.
        /// </summary>
        public void newvm_attach(string inipath, string oldvmid, string newvmid, Hashtable controller)
        {
            try
            {
                writetrace("Entered newvm_attach");
                string valuestr = readini(inipath, "Attach_controller", "ID", "");
                if (!string.IsNullOrEmpty(valuestr))
                {
                    foreach (string id in valuestr.Split('#').Where(id => !string.IsNullOrEmpty(id)))
                    {
                        // A Hashtable returns null for a missing key, and the null-conditional
                        // turns that into a null string instead of throwing.
                        var val = controller[id]?.ToString();
                        if (!string.IsNullOrEmpty(val))
                        {
                            attach_IDE_CONTROLLER_newvm(newvmid, id, val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace("Error in newvm_attach: " + ex);
            }
        }

        /// <summary>
        /// Returns true only when New-VM produced an object and no cancel was seen. A cancel, an
        /// empty New-VM result or any exception gives false; for example, a non-numeric Generation
        /// makes Convert.ToInt32 throw into the catch below.
        /// </summary>
        public bool vm_duplicate_restore(string vmname, string vmid, string inipath, ref Hashtable controller)
        {
            bool flag = false;
            try
            {
                writetrace("Entered vm_duplicate_restore");
                string vmidtemp = "";

                int gen = 1;
                // Default startup memory of 1 GiB (1024 × 1024 × 1024 bytes), used when the VM's
                // section has no MemoryStartup value.
                long memory = 1073741824;

                string snamegen = readini(inipath, vmid, "Generation", "");
                string mmemory = readini(inipath, vmid, "MemoryStartup", "");

                if (snamegen.Length > 0)
                {
                    gen = Convert.ToInt32(snamegen);
                }

                if (mmemory.Length > 0)
                {
                    // The startup memory is read as Int64 so that sizes of several gigabytes fit.
                    memory = Convert.ToInt64(mmemory);
                }

                // The current tick count is appended, so "web" becomes "web_<ticks>", a name that
                // differs from the source VM's.
                string tempname = vmname + "_" + DateTime.Now.Ticks.ToString();
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    PowerShellInstance.AddCommand("new-vm");
                    PowerShellInstance.AddParameter("VMName", tempname);
                    PowerShellInstance.AddParameter("Generation", gen);
                    PowerShellInstance.AddParameter("MemoryStartup", memory);
                    foreach (var outputLine in PowerShellInstance.Invoke())
                    {

                        // Only the first object New-VM returns is used, because the loop breaks
                        // after it. Its Id property is cast to Guid, so a value of another type
                        // throws and is caught below.
                        vmidtemp = ((System.Guid)outputLine.Properties["Id"].Value).ToString();
                        writetrace("[Added Rollback] 17Remove, vmid_guid is " + vmidtemp );
                        // The lambda captures the variables rather than their current values, so
                        // if the rename below changes tempname, the rollback removes the VM under
                        // the new name.
                        rollbackManager.Register("17Remove: " + tempname + "," + vmidtemp,
                            () => remove_vm_new(vmidtemp, tempname));

                        string newExistVMName = string.Empty;
                        // When the helper reports a match and supplies a non-empty name, that name
                        // replaces tempname for the rest of the method.
                        if (CheckVMWithSameNameExistsandRename(vmidtemp, tempname, out newExistVMName))
                        {
                            if (!string.IsNullOrEmpty(newExistVMName))
                            {
                                tempname = newExistVMName;
                            }
                        }
                        break;
                    }
                }
                writetrace(string.Format("Value of CancelFlag:: {0}", isCancelinProgress));
                // The cancel check runs after the VM is created and its removal registered, so a
                // cancel here rolls the new VM back. Setting isCancelinProgress to true lets later
                // steps see the cancel too.
                if (isCancelinProgress || checkforRestorecancel())
                {
                    writetrace("Returning vm_restore for vmname: " + vmname + " >> Cancelled by User");
                    isCancelinProgress = true;
                    writerestoreresult("cancelled");
                    rollbackManager.Rollback();
                    if (rollbackManager.HasErrors)
                        writetrace(string.Format("Error while rolling back:: {0}", rollbackManager.RollbackErrors));
                    rollbackManager.Clear(isCancelinProgress);
                    return false;
                }
                // An empty vmidtemp means New-VM returned nothing, so no controllers are attached
                // and false is returned.
                if (vmidtemp.Length > 0)
                {
                    newvm_attach(inipath, vmid, vmidtemp, controller);
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                writetrace("Error vm_duplicate_restore" + ex);
            }
            return flag;
        }

        /// <summary>
        /// Reads Duplicate_parent from the VM's section, splits it on ch_6 dropping empty pieces,
        /// and returns true if any piece equals path ignoring case. A missing value or an error
        /// gives false.
        /// </summary>
        public bool checkforduplicatepath(string inipath, string vmid, string path)
        {
            bool return_value = false;
            try
            {
                string content = readini(inipath, vmid, "Duplicate_parent", "");
                if (!string.IsNullOrEmpty(content))
                {
                    string[] value = content.Split(new char[] { ch_6 }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in value)
                    {
                        if (string.Equals(item, path, StringComparison.OrdinalIgnoreCase))
                        {
                            return_value = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Error checkforduplicatepath: {0}", ex));
            }
            return return_value;
        }

        /// <summary>
        /// Treats each entry's value as a ch_6-separated list of paths linked to the key, and skips
        /// entries whose trimmed value equals the key. Every other listed path is lowercased,
        /// reduced with getlastindexvhd and collected. If the same reduced form appears twice, the
        /// method returns true. Otherwise it returns true when some key, reduced the same way,
        /// matches a collected value. Example: if keys A and B both list path P, the second add of
        /// P's reduced form throws and the result is true.
        /// </summary>
        public bool checking_for_childdup(Hashtable disk)
        {
            bool return_value = false;
            try
            {
                Hashtable tempchk = new Hashtable();
                foreach (DictionaryEntry entry in disk)
                {
                    string content = entry.Value.ToString().Trim(ch_6);
                    if (!string.Equals(entry.Key.ToString(), content, StringComparison.OrdinalIgnoreCase))
                    {
                        string[] value = content.Split(new char[] { ch_6 }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in value)
                        {
                            try
                            {
                                string patharr = getlastindexvhd(item.ToLower());
                                // Hashtable.Add throws on a key that is already present, and the
                                // catch turns that into the duplicate result.
                                tempchk.Add(patharr, patharr);
                            }
                            catch
                            {
                                return_value = true;
                                break;
                            }
                        }
                        if (return_value)
                        {
                            break;
                        }
                    }
                }
                // The key comparison runs only when no duplicate was found and at least one path
                // was collected.
                if (!return_value && tempchk.Count > 0)
                {
                    foreach (DictionaryEntry entry in disk)
                    {
                        string patharr1 = getlastindexvhd(entry.Key.ToString().ToLower());
                        if (tempchk.ContainsKey(patharr1))
                        {
                            return_value = true;
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Error checking_for_childdup: {0}", ex));
            }
            return return_value;
        }

        /// <summary>
        /// Adds each key's getlastindexvhd result, lowercased, to a set. A second key with the same
        /// reduced result sets the flag and stops the scan, unless that entry's value, trimmed of
        /// ch_6, equals the reduced result ignoring case. In that case the flag is cleared and
        /// scanning goes on, so a later conflicting key can still set it.
        /// </summary>
        public bool checkforduplicateparent_child(Hashtable paresnt_disk)
        {
            bool return_value = false;
            try
            {
                Hashtable tempchk = new Hashtable();

                foreach (DictionaryEntry entry in paresnt_disk)
                {
                    string patharr = getlastindexvhd(entry.Key.ToString());
                    try
                    {
                        tempchk.Add(patharr.ToLower(), patharr.ToLower());
                    }
                    catch
                    {
                        return_value = true;
                        string content = entry.Value.ToString().Trim(ch_6);
                        if (!string.Equals(patharr, content, StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                        else
                        {
                            return_value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Error checkforduplicateparent_child: {0}", ex));
            }
            return return_value;
        }

        public bool exportsnapshot_new(string vm_name, string vmid, string backupfolder, string inipath)
        {
            bool flag = false;
            try
            {
                // No machine is named in the scope path, so the connection goes to the Hyper-V WMI
                // v2 namespace on the local computer.
                ManagementScope managementScope = new ManagementScope("root\\virtualization\\v2");
                ManagementObject serviceObject = GetServiceObject(managementScope, "Msvm_VirtualSystemManagementService");
                ManagementObject virtualMachine = WmiUtilities.GetVirtualMachine(vmid, managementScope);
                string text = null;
                foreach (ManagementBaseObject relationship in virtualMachine.GetRelationships("Msvm_ReferencePointOfVirtualSystem"))
                {
                    ManagementObject managementObject = (ManagementObject)relationship;
                    text = (string)managementObject["Dependent"];
                }
                ManagementObject virtualSettingData = virtualMachine.GetRelated("Msvm_VirtualSystemExportSettingData", "Msvm_SystemExportSettingData", null, null, null, null, false, null).OfType<ManagementObject>().FirstOrDefault<ManagementObject>();
                using (ManagementBaseObject methodParameters = serviceObject.GetMethodParameters("ExportSystemDefinition"))
                {
                    // ExportSystemDefinition takes the VM by its WMI path and writes into
                    // backupfolder, using the export setting data that
                    // GetConfigOnlyVirtualSystemExportSettingDataInstance builds.
                    methodParameters["ComputerSystem"] = virtualMachine.Path.Path;
                    methodParameters["ExportDirectory"] = backupfolder;
                    methodParameters["ExportSettingData"] = GetConfigOnlyVirtualSystemExportSettingDataInstance(managementScope);
                    ManagementBaseObject managementBaseObject = serviceObject.InvokeMethod("ExportSystemDefinition", methodParameters, null);
                    // A return value of 4096 means the export runs as an asynchronous job, which
                    // has to be awaited through ValidateOutput; 0 means it finished at once, and
                    // any other code is a failure.
                    if ((uint)managementBaseObject["ReturnValue"] == 4096u)
                    {
                        flag = WmiUtilities.ValidateOutput(managementBaseObject, managementScope);
                    }
                    else
                    {
                        flag = (uint)managementBaseObject["ReturnValue"] == 0u;
                    }
                    managementBaseObject.Dispose();
                }
                virtualMachine.Dispose();
                serviceObject.Dispose();
            }
            catch (Exception ex)
            {
                // Only the exception message is traced, and the method returns false.
                writetrace("Error in exportsnapshot_new " + ex.Message);
            }
            return flag;
        }

        public bool check_for_virtualmachine(string backupfolder)
        {
            bool flag = true;
            writetrace("check_for_virtualmachine");
            try
            {
                string configfolder = Path.Combine(backupfolder, "configuration");
                string inidtls = Path.Combine(backupfolder, "backup.ini");
                string dir = readini(inidtls, "Config_dir", "Path_dir", "");
                if (!string.IsNullOrEmpty(dir))
                {
                    string[] direerr = dir.Split(new char[] { ch_6 }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item1 in direerr)
                    {
                        string file = readini(inidtls, item1, "configfile", "");
                        if (!string.IsNullOrEmpty(file))
                        {
                            string[] filearr = file.Split(new char[] { ch_6 }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in filearr)
                            {
                                // Path.Combine joins three parts: directory "vm1" and file "a.xml"
                                // give configuration\vm1\a.xml under the backup folder.
                                string file1 = Path.Combine(configfolder, item1 , item);
                                if (!File.Exists(file1))
                                {
                                    writetrace("check_for_virtualmachine file does not exist: " + file1);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writetrace(string.Format("check_for_virtualmachine error: {0}", ex));
            }
            return flag;
        }


        public string ConvertMachineNameForHyperV(string input)
        {
            return HyperVMachineNameEncode(input);
        }

        public bool IsEncodedForHyperV(string input)
        {
            // True if '%' followed by two or three digits appears anywhere, so "a%58b" matches,
            // and so does a name whose own text happens to contain such a sequence.
            return Regex.IsMatch(input, @"%\d{2,3}");
        }

        /// <summary>
        /// Replaces each of * : | \ / " ? &lt; &gt; with '%' and its character code in decimal,
        /// padded to at least two digits, then trims surrounding whitespace. Example: "db:prod"
        /// gives "db%58prod", and '|' (124) gives "%124". A null name throws inside the try and
        /// yields an empty string.
        /// </summary>
        public string HyperVMachineNameEncode(string vmname)
        {
            writetrace("Entered HyperVMachineNameEncode for vm: " + vmname);
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in vmname)
                {
                    if ("*:|\\/\"?<>".Contains(c))
                    {
                        sb.AppendFormat("%{0:D2}", (int)c);
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                writetrace(string.Format("Return name for vm: {0}", sb));
                return sb.ToString().Trim();
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Exception HyperVMachineNameEncode for vm: {0} :: {1}", vmname, ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses the encoding by turning each '%' plus two or three digits into the character
        /// with that decimal code, so "db%58prod" becomes "db:prod". The pattern takes up to three
        /// digits, so "%585" is read as code 585, not ':' followed by '5'. A null name ends in the
        /// catch and returns an empty string.
        /// </summary>
        public string HyperVMachineNameDecode(string vmname)
        {
            writetrace("Entered HyperVMachineNameDecode for vm: " + vmname);
            try
            {
                return Regex.Replace(vmname, @"%(\d{2,3})", match =>
                {
                    int code = int.Parse(match.Groups[1].Value);
                    return ((char)code).ToString();
                });
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Exception HyperVMachineNameDecode for vm: {0} :: {1}", vmname, ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns false for null or empty names and for any name containing a character from
        /// Path.GetInvalidFileNameChars or the extra : / ? * \ " set. Regex.Escape keeps those
        /// characters literal inside the bracketed class.
        /// </summary>
        public bool isVMNameValidFilePath(string vmname)
        {
            writetrace("Entered isVMNameValidFilePath for vm: " + vmname);
            if (string.IsNullOrEmpty(vmname))
                return false;
            try
            {
                string invalidChars = new string(Path.GetInvalidFileNameChars())+":/?*\\\"";
                Regex r = new Regex("[" + Regex.Escape(invalidChars) + "]");
                return !r.IsMatch(vmname);
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Exception isVMNameValidFilePath for vm: {0} :: {1}", vmname, ex));
                return false;
            }
        }

        /// <summary>
        /// Trims whitespace, then trailing dots, then removes every invalid file-name character by
        /// splitting on them and joining the pieces. Example: " my:vm. " becomes "my:vm.", then
        /// "my:vm", then "myvm". If the removal throws, the trimmed name is returned.
        /// </summary>
        public string modifyVMNameToValidFilePath(string vmname)
        {
            writetrace("Entered modifyVMNameToValidFilePath for vm: " + vmname);
            if (string.IsNullOrEmpty(vmname))
                return string.Empty;
            string modifiedName = vmname.Trim().TrimEnd('.');
            try
            {
                string invalidChars = new string(Path.GetInvalidFileNameChars())+":/?*\\\"";

                modifiedName = String.Concat(modifiedName.Split(invalidChars.ToCharArray()));
            }
            catch (Exception ex)
            {
                writetrace(string.Format("Exception modifyVMNameToValidFilePath for vm: {0} :: {1}", vmname, ex));
            }
            writetrace("Return name for vm: " + modifiedName);
            return modifiedName;
        }

    }
}
