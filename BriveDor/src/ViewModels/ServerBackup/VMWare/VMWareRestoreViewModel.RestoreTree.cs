/*
 * Builds the VMware restore tree from backup folders on disk and handles device selection, refresh
 * and vCenter host lookup for the restore view. Setting VMWareBackupSetFolder starts a load. When
 * IsRestoreFromBKPFolder is set, FillRestoreVMWareMachinedetailsForBkp scans the folder, sorts
 * each backup directory into vCenter or ESXi results keyed by root IP, and FillRestoreTreeBkp
 * builds one root node per IP. A vCenter root nests datacenter, host and VM nodes, while an ESXi
 * root holds VM nodes directly. Each VM's datastore and vmdk children come from the "Disks=" line
 * of backup.ini, or from ProcessFallbackLogic when that line is absent. FillRestoreTreeEsx is a
 * separate builder that reads per-VM backup.ini and viminfo.ini values through
 * ObjUtil.ReadUserProfile.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

using BriveDor.Views;

using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;

using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.ViewModels.MessageBoxServices;

using TreeControls.Tree;
using VmwareBackup;
using IDComponent.Utility;
using System.IO;

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel : BaseViewModel, ITreeModel
    {
        #region Public Member Variables

        /// <summary>
        /// VMWareBackupSetFolder used for refresh
        /// </summary>
        public string VMWareBackupSetFolder
        {
            get
            {
                return _vMWareBackupSetFolder;
            }
            set
            {
                _vMWareBackupSetFolder = value;
                // Loading only runs for a non-empty folder. Setting null or empty leaves the
                // current tree as it is, but the change is still raised below.
                if (!string.IsNullOrEmpty(_vMWareBackupSetFolder))
                {
                    // IsRestoreFromBKPFolder chooses the directory-scan builder in this file;
                    // otherwise the other fill routine is used.
                    if (IsRestoreFromBKPFolder)
                    {
                        FillRestoreVMWareMachinedetailsForBkp();
                    }
                    else
                    {
                        FillRestoreVMWareMachinedetails();
                    }
                }
                RaisePropertyChanged("VMWareBackupSetFolder");
            }
        }

        /// <summary>
        /// Property that holds list of ContextTreeModel which were going to be used for populaing the data and
        /// also used for listing in the child controls.
        /// </summary>
        public ObservableCollection<VMWareVirtualMachinesModel> VMWareTreeRestoreData
        {
            get
            {
                return _VMWareTreeRestoreData;
            }
            set
            {
                // Reassigning the same collection instance raises no notification, so bindings are
                // only refreshed when a new collection is set.
                if (_VMWareTreeRestoreData != value)
                {
                    _VMWareTreeRestoreData = value;
                    RaisePropertyChanged("VMWareTreeRestoreData");
                }
            }
        }

        /// <summary>
        /// Device chosen in the restore view. A real change publishes it to the shared
        /// ViewModelService, resets the stored restore set data and reloads the tree through
        /// RefreshCommandExecuteDevice.
        /// </summary>
        public ComboBoxItemDeviceID SelectedMachine
        {
            get
            {
                return this.selectedMachine;
            }
            set
            {
                // Setting the same device again does nothing: no refresh and no notification.
                if (this.selectedMachine != value)
                {
                    this.selectedMachine = value;
                    if (!this.MachineChangeDueToRefresh)
                    {
                        List<string> filterset = new List<string>();
                    }
                    if (this.selectedMachine != null)
                    {
                        // Publishing to the singleton service lets other view models read the
                        // device chosen here. A null selection is not published, so the previous
                        // device stays in the service.
                        ViewModelService.Instance.SelectedDeviceInRestore = this.SelectedMachine;
                    }
                    if (this.selectedMachine != null)
                    {
                        // An empty list is written under the "RestoresetData" name, so restore set
                        // data kept for the previous device is dropped when a device is chosen.
                        ViewModelUtility.WriteRestoreSetData(new List<string>(), "RestoresetData");
                    }
                    // The refresh also runs when the selection becomes null.
                    this.RefreshCommandExecuteDevice();
                    this.RaisePropertyChanged("SelectedMachine");
                }
            }
        }
        /// <summary>
        /// Reloads the tree for the current device. When called from the refresh command it first
        /// reselects the first streaming machine; if that differs from the current one, the
        /// SelectedMachine setter runs this method again with the default argument before this call
        /// continues.
        /// </summary>
        public void RefreshCommandExecuteDevice(bool isFromRefreshcommand = false)
        {
            try
            {
                if (isFromRefreshcommand && StreamingRestoreMachineList != null)
                    SelectedMachine = StreamingRestoreMachineList.FirstOrDefault();

                /* Check for treeloading */
                if ((!ViewModelService.Instance.IsTreeLoading))
                {

                    // The trash tree type is switched to the online type in the shared service, so
                    // a refresh that starts from the trash view continues as an online refresh.
                    if (ViewModelService.Instance.authlistType == AuthListType.TrashTreeview)
                        ViewModelService.Instance.authlistType = AuthListType.OnlineTreeview;

                    // Only the view model whose RestoreType matches the service's current list
                    // type reloads, so other restore views ignore the refresh.
                    if (ViewModelService.Instance.authlistType == this.RestoreType)
                    {
                        // The lock serialises refreshes that reach this point from different
                        // threads. The clear and the rebuild run inside it as one unit.
                        lock (_objectRefresh)
                        {
                            ShowProcesssing(LocalizationUtility.GetLocalizedMessage("MSG_RETRVNG_DATA"));
                            ClearAuthListTasks();

                            // Send runs the delegate synchronously on the captured UI context, so
                            // the items are cleared before UpdateTreeView starts. Both steps are
                            // skipped when no context was captured.
                            if (uiContext != null)
                            {
                                uiContext.Send(x =>
                                {
                                    this._treeList1.ClearItems();
                                }, null);
                            }

                            if (uiContext != null)
                                uiContext.Send(x => this.UpdateTreeView(), null);
                        }
                        // The Next button state is re-evaluated after the tree has been rebuilt.
                        this.EvaluateNextButtonEnabledProp();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only traced, so a failed refresh leaves whatever the tree already
                // held.
                ObjUtil.Write_UITrace("Error in RestoreGridViewModel.RefreshCommandExecute: " + e.Message);
            }
        }

        /// <summary>
        /// Builds one root node, keyed "ipaddr" and without a checkbox, for all backup directories
        /// that share a root IP. Its children come from the vCenter or ESXi builder, and the root
        /// is then appended to VMWareTreeRestoreData.
        /// </summary>
        private void FillRestoreTreeBkp(IGrouping<string, KeyValuePair<string, string>> ipgroup, bool isVCenter)
        {
            try
            {
                // The group key, the root IP, becomes the root node's display name.
                VMWareVirtualMachinesModel rootNode = new VMWareVirtualMachinesModel(ipgroup.Key, string.Empty, string.Empty, "", false)
                {
                    key = "ipaddr",
                    IsCheckboxVisible = false
                };

                if (isVCenter)
                {
                    ProcessVCenterStructure(ipgroup, rootNode);
                }
                else
                {
                    ProcessESXiStructure(ipgroup, rootNode);
                }

                VMWareTreeRestoreData.Add(rootNode);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in FillRestoreTreeExpress :" + ex.Message);
            }
        }
        /// <summary>
        /// Nests entries by datacenter, then host, then VM name. Each level is a GroupBy over the
        /// entries of the level above, so a host name found under two datacenters yields a separate
        /// host node under each one.
        /// </summary>
        private void ProcessVCenterStructure(
           IGrouping<string, KeyValuePair<string, string>> ipgroup,
           VMWareVirtualMachinesModel rootNode)
        {
            try
            {
                foreach (var datacenterGroup in ipgroup.GroupBy(pair => ExtractDCFromPath(pair.Value)))
                {
                    var datacenterName = datacenterGroup.Key;

                    // Entries whose datacenter comes back empty are dropped together with all
                    // their hosts and VMs. The same applies to an empty host name below.
                    if (string.IsNullOrEmpty(datacenterName)) continue;
                    var datacenterNode = new VMWareVirtualMachinesModel(datacenterName, string.Empty, string.Empty, "", false)
                    {
                        key = "datacenter",
                        IsCheckboxVisible = false
                    };
                    rootNode.Children.Add(datacenterNode);

                    foreach (var hostGroup in datacenterGroup.GroupBy(pair => ExtractHostFromPath(pair.Value)))
                    {
                        var hostName = hostGroup.Key;

                        if (string.IsNullOrEmpty(hostName))
                            continue;

                        var hostNode = new VMWareVirtualMachinesModel(hostName, string.Empty, string.Empty, "", false)
                        {
                            key = "hostip",
                            IsCheckboxVisible = false
                        };

                        datacenterNode.Children.Add(hostNode);

                        // The VM name is taken from the parent directory of each entry, which is
                        // the directory whose backup.ini made the entry qualify during the scan.
                        foreach (var vmGroup in hostGroup.GroupBy(pair => ExtractVMNameFromDirPath(
                            Path.GetDirectoryName(pair.Value))))
                        {
                            ProcessVMNode(vmGroup, hostNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ProcessVCenterStructure :" + ex.Message);
            }
        }
        /// <summary>
        /// ESXi backups have no datacenter or host level, so VM nodes are attached straight to the
        /// IP root.
        /// </summary>
        private void ProcessESXiStructure(
            IGrouping<string, KeyValuePair<string, string>> ipgroup,
            VMWareVirtualMachinesModel rootNode)
        {
            try
            {
                string rootIP = ipgroup.Key;

                foreach (var vmGroup in ipgroup.GroupBy(pair => ExtractVMNameFromDirPath(
                    Path.GetDirectoryName(pair.Value))))
                {
                    ProcessVMNode(vmGroup, rootNode);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ProcessESXiStructure :" + ex.Message);
            }
        }

        /// <summary>
        /// Adds one checkable VM node and fills its datastore and disk children from the backup.ini
        /// in the VM's folder. The node is added before backup.ini is checked, so a VM without that
        /// file still appears, with no children.
        /// </summary>
        private void ProcessVMNode(
            IGrouping<string, KeyValuePair<string, string>> vmGroup,
            VMWareVirtualMachinesModel parentNode)
        {
            try
            {
                var vmNode = new VMWareVirtualMachinesModel(vmGroup.Key, string.Empty, string.Empty, "", false)
                {
                    key = "backupvm",
                    IsCheckboxVisible = true
                };

                parentNode.Children.Add(vmNode);

                // Only the first entry of the group is used to locate the folder; every entry in
                // the group shares the same VM name.
                string vmdkPath = vmGroup.First().Value;
                string strDir = string.IsNullOrEmpty(vmdkPath) ? string.Empty : Path.GetDirectoryName(vmdkPath);
                // If the path was empty, Path.Combine gives a bare "backup.ini", which is resolved
                // against the current working directory.
                string backupIniPath = Path.Combine(strDir, "backup.ini");
                if (!File.Exists(backupIniPath))
                    return;

                // The "Disks=" line takes priority. The fallback parser runs only when no such
                // line was found or reading the file failed.
                if (!ProcessDisksLine(strDir, vmNode))
                {
                    ProcessFallbackLogic(strDir, vmNode);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ProcessVMNode :" + ex.Message);
            }
        }
        /// <summary>
        /// Returns true as soon as the first "Disks=" line (case-insensitive, leading spaces
        /// ignored) has been parsed and added, even when that line produced no disk nodes. Returns
        /// false when the file has no such line or could not be read.
        /// </summary>
        private bool ProcessDisksLine(string strDir, VMWareVirtualMachinesModel VMNode)
        {
            try
            {
                string ini = Path.Combine(strDir, "backup.ini");
                // Process Disks= Line
                foreach (string line in File.ReadAllLines(ini))
                {
                    if (line.Trim().StartsWith("Disks=",
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var datastoreVmdks = ParseDisksLine(line);
                            AddDatastoreNodes(datastoreVmdks, strDir, VMNode);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // If one "Disks=" line throws, the loop moves on and tries any later
                            // "Disks=" line.
                            ObjUtil.Write_UITrace("Exception in ParseDisksLine :" + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ProcessDisksLine :" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Turns a "Disks=" line into datastore name → vmdk file names. Example: "Disks=[ds1]
        /// vm/a.vmdk vm/b.vmdk [ds2] vm/c.vmdk" gives ds1 → [a.vmdk, b.vmdk] and ds2 → [c.vmdk].
        /// Returns an empty dictionary for blank input or on any exception.
        /// </summary>
        private Dictionary<string, List<string>> ParseDisksLine(string sVmdkLine)
        {
            var datastoreVmdks = new Dictionary<string, List<string>>();
            try
            {
                if (string.IsNullOrWhiteSpace(sVmdkLine))
                    return datastoreVmdks;

                // Control characters other than CR and LF are removed before parsing.
                string cleanedValue = new string(sVmdkLine.Where(c => !char.IsControl(c) || c == '\r' || c == '\n').ToArray());

                // The prefix is stripped only when it is at the very start. Otherwise the text
                // before the first '[' has no ']' and is skipped by the loop below.
                if (cleanedValue.StartsWith("Disks=", System.StringComparison.OrdinalIgnoreCase))
                    cleanedValue = cleanedValue.Substring(6).Trim();

                // Each piece after a '[' starts with a datastore name that ends at the first ']'.
                // Pieces without ']' are ignored.
                foreach (var entry in cleanedValue.Split(new[] { '[' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int endBracketIndex = entry.IndexOf(']');
                    if (endBracketIndex != -1)
                    {
                        string datastore = entry.Substring(0, endBracketIndex).Trim();
                        string vmdkPart = entry.Substring(endBracketIndex + 1).Trim();

                        int startVmdk = 0;
                        while (true)
                        {
                            // Each file name ends at the next ".vmdk", so names that contain
                            // spaces still parse. In "vm/a.vmdk vm/b.vmdk", ".vmdk" is found at
                            // index 4, the slice 0..9 is "vm/a.vmdk", and the search resumes at
                            // index 9.
                            int vmdkEndIndex = vmdkPart.IndexOf(".vmdk", startVmdk, System.StringComparison.OrdinalIgnoreCase);
                            if (vmdkEndIndex == -1)
                                break;

                            // The slice is the text from startVmdk up to and including ".vmdk"
                            // (its 5 characters), trimmed. Only the file name part is kept.
                            string fileName = Path.GetFileName(vmdkPart.Substring(startVmdk, vmdkEndIndex - startVmdk + 5).Trim());

                            // A datastore that appears twice in one line adds its files to the
                            // same list.
                            if (!datastoreVmdks.ContainsKey(datastore))
                                datastoreVmdks[datastore] = new List<string>();

                            datastoreVmdks[datastore].Add(fileName);
                            startVmdk = vmdkEndIndex + 5;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ParseDisksLine :" + ex.Message);
                return new Dictionary<string, List<string>>();
            }
            return datastoreVmdks;
        }

        /// <summary>
        /// Creates one "datastore" node per datastore under the VM node. Under it, a "vmdk" node is
        /// created for each listed file that exists at strDir\datastore\file. A datastore node is
        /// still added when none of its files exist.
        /// </summary>
        private void AddDatastoreNodes(
            Dictionary<string, List<string>> datastoreVmdks,
            string strDir,
            VMWareVirtualMachinesModel VMNode)
        {
            try
            {
                var dictDatastoreNodes = new Dictionary<string, VMWareVirtualMachinesModel>();

                foreach (var kvp in datastoreVmdks)
                {
                    string datastoreName = kvp.Key;
                    VMWareVirtualMachinesModel datastoreNode;

                    // The cache maps each datastore name to the node already created for it, so a
                    // name is never added twice under this VM.
                    if (!dictDatastoreNodes.TryGetValue(datastoreName, out datastoreNode))
                    {
                        datastoreNode = new VMWareVirtualMachinesModel(datastoreName, string.Empty, string.Empty, "", false)
                        {
                            key = "datastore",
                            IsCheckboxVisible = false
                        };
                        VMNode.Children.Add(datastoreNode);
                        dictDatastoreNodes[datastoreName] = datastoreNode;
                    }

                    foreach (string vmdkFile in kvp.Value)
                    {
                        string filePath = Path.Combine(strDir, datastoreName, vmdkFile);
                        // A file is skipped if it is missing on disk or if a child with the same
                        // name (case-insensitive) is already under this datastore.
                        if (File.Exists(filePath) && !datastoreNode.Children.Any(c =>
                            c.VMName.Equals(vmdkFile, StringComparison.OrdinalIgnoreCase)))
                        {
                            var vmdkModel = new VMWareVirtualMachinesModel(vmdkFile, string.Empty, string.Empty, "", false)
                            {
                                key = "vmdk",
                                IsCheckboxVisible = false
                            };
                            // Initialize is called before the node is attached, as in
                            // FillRestoreTreeEsx.
                            vmdkModel.Initialize();
                            datastoreNode.Children.Add(vmdkModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in AddDatastoreNodes :" + ex.Message);
            }
        }
        /// <summary>
        /// Used when backup.ini has no usable "Disks=" line. It reads datastore entries of the form
        /// "[ds] path=value" from the lines above the section named after the VM folder. Unlike
        /// AddDatastoreNodes, it creates the disk nodes without checking that the files exist.
        /// </summary>
        private void ProcessFallbackLogic(string strDir, VMWareVirtualMachinesModel VMNode)
        {
            try
            {
                // The last path segment is the VM folder name. An empty path leaves no segments,
                // and the index below then throws; the catch logs it.
                string[] sdirpaths = strDir.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                string lastfolder = sdirpaths[sdirpaths.Length - 1];
                List<string> lstLines = new List<string>();

                using (StreamReader reader = new StreamReader(Path.Combine(strDir, "backup.ini")))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lstLines.Add(line);
                        // Reading stops at the header "[lastfolder]", case-insensitive. The header
                        // itself is kept but later skipped because it ends with ']'. Without such
                        // a header, the whole file is read.
                        if (line.Trim().Equals("[" + lastfolder + "]", System.StringComparison.OrdinalIgnoreCase))
                            break;
                    }
                }

                ObjUtil.Write_Trace("VMware Restore TreeLoad Fallback 1");

                var datastoreVmdks = new Dictionary<string, List<string>>();
                foreach (var line in lstLines)
                {
                    // Only lines that start with '[' but do not end with ']' count as datastore
                    // entries. Section headers and other lines are skipped.
                    if (!string.IsNullOrWhiteSpace(line) && line.StartsWith("[") && !line.EndsWith("]"))
                    {
                        int endBracketIndex = line.IndexOf(']');
                        if (endBracketIndex != -1)
                        {
                            string datastore = line.Substring(1, endBracketIndex - 1).Trim();
                            // The path is the text after ']' up to the first '='. For example,
                            // "[ds1] vm/vm-000001.vmdk=x" gives datastore "ds1" and path
                            // "vm/vm-000001.vmdk".
                            string vmdkPath = line.Substring(endBracketIndex + 1).Trim().Split('=')[0].Trim();
                            string vmdkFileName = Path.GetFileName(vmdkPath);

                            // A six-digit "-nnnnnn" suffix directly before ".vmdk" is removed, so
                            // "vm-000001.vmdk" and "vm.vmdk" map to the same disk name.
                            vmdkFileName = Regex.Replace(vmdkFileName, "-\\d{6}(?=\\.vmdk$)", "", RegexOptions.IgnoreCase);

                            if (!datastoreVmdks.ContainsKey(datastore))
                                datastoreVmdks[datastore] = new List<string>();

                            datastoreVmdks[datastore].Add(vmdkFileName);
                        }
                    }
                }

                // Create Datastore Nodes
                foreach (var datastoreEntry in datastoreVmdks)
                {
                    var datastoreNode = new VMWareVirtualMachinesModel(datastoreEntry.Key, string.Empty, string.Empty, "", false)
                    {
                        key = "datastore",
                        IsCheckboxVisible = false
                    };
                    VMNode.Children.Add(datastoreNode);

                    // Because of the suffix removal, one disk can appear several times. Distinct
                    // (case-insensitive) keeps a single node for it.
                    foreach (var vmdkFile in datastoreEntry.Value.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        var vmdkNode = new VMWareVirtualMachinesModel(vmdkFile, string.Empty, string.Empty, "", false)
                        {
                            key = "vmdk",
                            IsCheckboxVisible = false
                        };
                        datastoreNode.Children.Add(vmdkNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in ProcessFallbackLogic :" + ex.Message);
            }
        }

        /// <summary>
        /// Builds server → VM → vmdk nodes from the top-level subfolders of sDirPath, or of
        /// VMWareBackupSetFolder when sDirPath is empty. When datacenternode is given, the server
        /// nodes are nested under it. Any exception is swallowed, so a partial tree may remain.
        /// </summary>
        private void FillRestoreTreeEsx(string sDirPath = "", VMWareVirtualMachinesModel datacenternode = null)
        {
            string strDirPath = VMWareBackupSetFolder.Trim();
            string strValue = string.Empty;
            string[] sStatus = { string.Empty };
            List<string> vCenterList = new List<string>();
            string strvCenterName = string.Empty;
            string strSubDir = string.Empty;
            string strParentName = string.Empty;

            try
            {
                // Checking Directory Values for SubFolder Files
                if (!string.IsNullOrEmpty(sDirPath))
                {
                    strDirPath = sDirPath;
                }
                string[] sVmNames = Directory.GetDirectories(strDirPath, "*",
                System.IO.SearchOption.TopDirectoryOnly);
                foreach (string sSubDir in sVmNames)
                {
                    // A subfolder counts only if it contains backup.ini. The first space-separated
                    // word of its name is taken as the server name; for example, a folder named
                    // "HOST1 MyVM" gives "HOST1". Repeated server names are listed once.
                    if (!string.IsNullOrEmpty(sSubDir.Trim()) && File.Exists(sSubDir + "\\" + "backup.ini"))
                    {
                        strSubDir = Path.GetFileName(sSubDir).Trim();
                        if (!string.IsNullOrEmpty(strSubDir))
                        {
                            sStatus = strSubDir.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        if (sStatus.Length > 0 && !vCenterList.Contains(sStatus[0]))
                        {
                            vCenterList.Add(sStatus[0]);
                        }
                    }
                }

                //Creating Treeview node from Backup.ini and Viminfo.ini file
                foreach (string vCenterName in vCenterList)
                {
                    if (!string.IsNullOrEmpty(vCenterName.Trim()))
                    {
                        VMWareVirtualMachinesModel Parentmodel = new VMWareVirtualMachinesModel(vCenterName, string.Empty, string.Empty, "", false);
                        Parentmodel.key = "ipaddr";
                        strValue = string.Empty;
                        ObjUtil.ReadUserProfile(strDirPath, "viminfo.ini", vCenterName, "backupvm", ref strValue);
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            strValue.Trim().Split(new string[] { SeparatorHash }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        foreach (var strPathName in sVmNames)
                        {
                            strSubDir = Path.GetFileName(strPathName).Trim();
                            // The prefix test is case-sensitive. Replace removes every occurrence
                            // of the server name from the folder name, so "HOST1 MyVM" leaves the
                            // VM name "MyVM".
                            if (strSubDir.StartsWith(vCenterName))
                            {
                                strParentName = strSubDir.Replace(vCenterName, "").Trim();
                                strValue = string.Empty;
                                ObjUtil.ReadUserProfile(strPathName, "backup.ini", strParentName, "BackupStatus", ref strValue);
                                // Only VMs whose section in backup.ini has BackupStatus equal to
                                // "success" (case-insensitive) get a node.
                                if (!string.IsNullOrEmpty(strValue) && strValue.Trim().ToLowerInvariant() == "success".ToLowerInvariant())
                                {
                                    VMWareVirtualMachinesModel ChildModel = new VMWareVirtualMachinesModel(strParentName, string.Empty, string.Empty, "", false);
                                    ChildModel.key = "backupvm";
                                    strValue = string.Empty;
                                    bool bIssnapshot = false;
                                    string strVmxGuestName = string.Empty;
                                    string strLine = string.Empty;
                                    foreach (var fileLine in File.ReadAllLines(strPathName + "\\backup.ini"))
                                    {
                                        strLine = fileLine.Trim();
                                        // Lines starting with '#' describe disks. A '#' line with
                                        // fewer than two '#' or without '=' ends the scan and sets
                                        // the flag to false, so the fallbacks below run even if
                                        // earlier lines already added nodes.
                                        if (strLine.StartsWith("#"))
                                        {
                                            try
                                            {
                                                char cLineHash = '#';
                                                if (strLine.Split(cLineHash).Length - 1 < 2)
                                                {
                                                    bIssnapshot = false;
                                                    break;
                                                }
                                                cLineHash = '=';
                                                if (strLine.Split(cLineHash).Length - 1 < 1)
                                                {
                                                    bIssnapshot = false;
                                                    break;
                                                }

                                                // Example: "#ds1#vm/disk.vmdk=x" becomes
                                                // "[ds1]vm/disk.vmdk=x", then is cut at '=' to
                                                // "[ds1]vm/disk.vmdk". The text after the first '/'
                                                // is "disk.vmdk", which must exist in the VM folder.
                                                strLine = "[" + strLine.Substring(1);
                                                int cLine = strLine.IndexOf("#");
                                                strLine = strLine.Remove(cLine, 1).Insert(cLine, "]");
                                                strLine = strLine.Substring(0, strLine.IndexOf("="));
                                                strVmxGuestName = strLine.Substring(strLine.IndexOf('/') + 1);
                                                if (File.Exists(strPathName + "\\" + strVmxGuestName))
                                                {
                                                    bIssnapshot = true;
                                                    // The node is named with the full "[datastore]path"
                                                    // form, not just the file name. The VM's checkbox
                                                    // becomes visible only once it has a disk.
                                                    VMWareVirtualMachinesModel ChildNode = new VMWareVirtualMachinesModel(strLine, string.Empty, string.Empty, "", false);
                                                    ChildNode.key = "vmdk";
                                                    ChildNode.Initialize();
                                                    ChildModel.IsCheckboxVisible = true;
                                                    ChildModel.Children.Add(ChildNode);
                                                }
                                            }
                                            catch
                                            {
                                                // A line that throws while being reshaped is
                                                // skipped, and scanning continues with the next
                                                // line.
                                                continue;
                                            }
                                        }
                                    }

                                    if (!bIssnapshot)
                                    {
                                        ObjUtil.Write_Trace("VMware Restore TreeLoad Fallback 1");
                                        ObjUtil.ReadUserProfile(strPathName, "backup.ini", strParentName, "vmxpath", ref strValue);
                                        if (!string.IsNullOrEmpty(strValue))
                                        {
                                            // The prefix runs up to and including the first '/' of
                                            // the vmxpath value. For example, "[ds1] vm/vm.vmx"
                                            // gives "[ds1] vm/", which is put in front of every
                                            // .vmdk file found in the folder. Without a '/', the
                                            // prefix is empty.
                                            strvCenterName = strValue.Substring(0, strValue.IndexOf('/') + 1);
                                            foreach (string sVmdkFile in Directory.GetFiles(strPathName, "*.vmdk", System.IO.SearchOption.TopDirectoryOnly))
                                            {
                                                string sGuestVMDKFile = Path.GetFileName(sVmdkFile).Trim();
                                                sGuestVMDKFile = strvCenterName + sGuestVMDKFile;
                                                VMWareVirtualMachinesModel ChildNode = new VMWareVirtualMachinesModel(sGuestVMDKFile, string.Empty, string.Empty, "", false);
                                                ChildNode.key = "vmdk";
                                                ChildNode.Initialize();
                                                ChildModel.IsCheckboxVisible = true;
                                                ChildModel.Children.Add(ChildNode);
                                            }
                                        }
                                        else
                                        {
                                            ObjUtil.Write_Trace("VMware Restore TreeLoad Fallback 2");
                                            string vminipath = strDirPath;
                                            // The viminfo.ini section name is built from the
                                            // node's full path. Two parts are joined with
                                            // SeparatorHash. Three parts become first, tab,
                                            // second, SeparatorHash, third. Any other count leaves
                                            // the name empty.
                                            string[] vNames = ChildModel.GetFullPath().Trim().Split('\\');
                                            string vName = string.Empty;
                                            if (vNames.Length == 2)
                                            {
                                                vName = vNames[0] + SeparatorHash + vNames[1];
                                            }
                                            else if (vNames.Length == 3)
                                            {
                                                vName = vNames[0] + "\t" + vNames[1] + SeparatorHash + vNames[2];
                                            }
                                            strValue = string.Empty;
                                            ObjUtil.ReadUserProfile(vminipath, "viminfo.ini", vName, "vmdk", ref strValue);
                                            if (!string.IsNullOrEmpty(strValue))
                                            {
                                                // The "vmdk" value holds disk names separated by
                                                // SeparatorHash. Each one becomes a disk node.
                                                foreach (string sVmname in strValue.Trim().Split(new string[] { SeparatorHash }, StringSplitOptions.RemoveEmptyEntries))
                                                {
                                                    VMWareVirtualMachinesModel ChildNode = new VMWareVirtualMachinesModel(sVmname, string.Empty, string.Empty, "", false);
                                                    ChildNode.key = "vmdk";
                                                    ChildNode.Initialize();
                                                    ChildModel.IsCheckboxVisible = true;
                                                    ChildModel.Children.Add(ChildNode);
                                                }
                                            }
                                        }
                                    }
                                    ChildModel.Initialize();
                                    Parentmodel.Children.Add(ChildModel);
                                }
                            }
                        }
                        // Initialize runs after all VM children have been added to the server
                        // node.
                        Parentmodel.Initialize();
                        // When a data center node is passed, every server node is added under it
                        // and that node is added to the tree only once.
                        if (datacenternode != null)
                        {
                            datacenternode.Children.Add(Parentmodel);
                            datacenternode.Initialize();
                            if (!VMWareTreeRestoreData.Contains(datacenternode))
                                VMWareTreeRestoreData.Add(datacenternode);
                        }
                        else
                        {
                            VMWareTreeRestoreData.Add(Parentmodel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Adds up sizes separated by SeparatorHash and formats the total. For example, "1,024 KB"
        /// and "2 MB" give 1,048,576 + 2,097,152 = 3,145,728 bytes. Commas are removed first. Only
        /// KB, MB and GB suffixes (case-sensitive) count; any other entry adds 0.
        /// </summary>
        private string GetProperSize(string strSize)
        {
            string strValue = string.Empty;
            try
            {
                long formattedSize = 0;
                long totalSize = 0;
                foreach (string s in strSize.Trim().Split(new string[] { SeparatorHash }, StringSplitOptions.RemoveEmptyEntries))
                {
                    formattedSize = 0;
                    strValue = s.Replace(",", string.Empty);
                    if (strValue.EndsWith("KB"))
                    {
                        strValue = strValue.Replace("KB", string.Empty).Trim();
                        // Convert.ToInt64 throws on a decimal part such as "1.5". The empty catch
                        // then makes the method return whatever strValue last held.
                        formattedSize = Convert.ToInt64(strValue) * 1024;
                    }
                    else if (strValue.EndsWith("MB"))
                    {
                        strValue = strValue.Replace("MB", string.Empty).Trim();
                        formattedSize = Convert.ToInt64(strValue) * 1024 * 1024;
                    }
                    else if (strValue.EndsWith("GB"))
                    {
                        strValue = strValue.Replace("GB", string.Empty).Trim();
                        formattedSize = Convert.ToInt64(strValue) * 1024 * 1024 * 1024;
                    }
                    totalSize = totalSize + formattedSize;
                }
                strValue = Util.FormatSizeWithCulture(totalSize);
            }
            catch (Exception ex)
            {
            }
            return strValue;
        }
        /// <summary>
        /// Open and close events fire only on a real change, and before the property notification,
        /// so their handlers run first.
        /// </summary>
        public bool IsSnapshotViewVisible
        {
            get => isSnapshotViewVisible;
            set
            {
                if (isSnapshotViewVisible == value)
                    return;

                isSnapshotViewVisible = value;

                if (value)
                    SnapShotViewOpened?.Invoke();
                else
                    SnapShotViewClosed?.Invoke();

                RaisePropertyChanged(nameof(IsSnapshotViewVisible));
            }
        }
        #endregion Public Member Variables
        #region Public Methods

        /// <summary>
        /// Fills EsxiHostRestoreItems with the ESXi hosts that the streaming client returns for the
        /// stored vCenter address, credentials and port, and selects the first one. The restore
        /// button is enabled up front and disabled again only when the call succeeds but returns no
        /// hosts.
        /// </summary>
        public void LoadVcenterHostsForRestore()
        {
            try
            {
                this.IsVMWareRestoreButtonEnabled = true;
                List<string> vcenterHosts = new List<string>();
                try
                {
                    string errorStatus = string.Empty;
                    VmwareStreamingClient VmwareObj = new VmwareStreamingClient();
                    VmwareObj.GetVcenterHostList(VMWareIPAdress, VMWareUserName,
                        VMWarePassword, VMWarePort, ref vcenterHosts, ref errorStatus);
                    ObjUtil.Write_Trace("GetVcenterHostList error ::" + errorStatus);
                    // A null or empty result shows a message, disables the button and returns,
                    // leaving the previous host list unchanged.
                    if (vcenterHosts == null || vcenterHosts.Count == 0)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString
                            ("MSG_POPUP_VMWARE_VCENTER_NO_ESXI"), PopupType.INFORMATION);
                        ObjUtil.Write_Trace($"Error VMW-NULL-01: VcenterHosts returned null. Parameters: IP={this.VMWareIPAdress}, User={this.VMWareUserName}, Port={this.VMWarePort}");
                        this.IsVMWareRestoreButtonEnabled = false;
                        return;
                    }
                }
                catch (NullReferenceException ex)
                {
                    ObjUtil.Write_Trace($"Error VMW-NULL-02: NullReferenceException in VcenterHosts. Message: {ex.Message}, StackTrace: {ex.StackTrace}");
                    // When the call throws, no message is shown. The button stays enabled and the
                    // host list is replaced with an empty one below.
                    vcenterHosts = new List<string>();
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_Trace($"Error VMW-NULL-03: Exception in VcenterHosts. Message: {ex.Message}, StackTrace: {ex.StackTrace}");
                    vcenterHosts = new List<string>();
                }

                if (vcenterHosts != null && vcenterHosts.Count > 0)
                {
                    this.EsxiHostRestoreItems = new ObservableCollection<string>(vcenterHosts);
                    this.SelectedEsxiHostForRestore = this.EsxiHostRestoreItems.FirstOrDefault();
                }
                else
                {
                    this.EsxiHostRestoreItems = new ObservableCollection<string>();
                }
            }
            catch (Exception) { this.EsxiHostRestoreItems = new ObservableCollection<string>(); }
        }
        /// <summary>
        /// Scans every subfolder of the backup set folder, recursively. A folder qualifies when its
        /// parent contains backup.ini. Each qualifying folder is checked as a vCenter or ESXi path
        /// and collected under its root IP. The tree is then rebuilt from those groups.
        /// </summary>
        public void FillRestoreVMWareMachinedetailsForBkp()
        {
            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(this.VMWareBackupSetFolder, "*", System.IO.SearchOption.AllDirectories);
                var vCenterResults = new List<KeyValuePair<string, string>>();
                var eSXiResults = new List<KeyValuePair<string, string>>();
                foreach (string sDir in dirs)
                {
                    // Checking the parent means the VM folder is the one holding backup.ini, and
                    // the qualifying folder is one level below it.
                    if (!string.IsNullOrWhiteSpace(sDir) && System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sDir), "backup.ini")))
                    {
                        if (this.IsVCenter(sDir))
                        {
                            if (!IsValidVCenterPath(sDir, out string rootIP))
                            {
                                // A message is shown for each folder that fails validation, so
                                // several invalid folders produce several popups.
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString
                                                ("VMWARE_INALID_DIR_PATH_VCNTR"), PopupType.INFORMATION);
                            }
                            else
                            {
                                vCenterResults.Add(new KeyValuePair<string, string>(rootIP, sDir));
                            }
                        }
                        else
                        {
                            if (!IsValidExsiPath(sDir, out string rootIP))
                            {
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString
                                                ("VMWARE_INALID_DIR_PATH"), PopupType.INFORMATION);
                            }
                            else
                            {
                                // ESXi results with an empty root IP are dropped without a
                                // message.
                                if (!string.IsNullOrEmpty(rootIP))
                                {
                                    eSXiResults.Add(new KeyValuePair<string, string>(rootIP, sDir));
                                }
                            }
                        }
                    }
                }

                // The tree is cleared only after the scan. If directory enumeration throws, the
                // previous tree stays.
                this.VMWareTreeRestoreData.Clear();

                // vCenter roots are added before ESXi roots. Within each kind, roots follow the
                // order in which their IP first appeared.
                foreach (var ipgroup in vCenterResults.GroupBy(x => x.Key))
                {
                    FillRestoreTreeBkp(ipgroup, true);
                }
                foreach (var ipgroup in eSXiResults.GroupBy(x => x.Key))
                {
                    FillRestoreTreeBkp(ipgroup, false);
                }

                if (this.VMWareTreeRestoreData.Count == 0)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString
                            ("VMWARE_SEL_VM_4_RESTORE"), PopupType.INFORMATION);
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("Exception in FillRestoreVMWareMachinedetailsForExpress :" + ex.Message);
            }
        }
        /// <summary>
        /// Accepts a path in which, after the first segment equal to the backup root name
        /// (case-insensitive), the next three segments are an IP, a non-IP name and another IP. For
        /// example, root\IP\DC1\IP\VM1 qualifies, and the first IP is returned as rootIP.
        /// </summary>
        private bool IsValidVCenterPath(string strDir, out string rootIP)
        {
            rootIP = string.Empty;
            if (string.IsNullOrWhiteSpace(strDir))
                return false;

            var pathParts = strDir.Split(new[]
            {
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar
            }, StringSplitOptions.RemoveEmptyEntries);

            int backupIndex = Array.FindIndex(pathParts, p =>
                p.Equals("IDVMwareBkp", StringComparison.OrdinalIgnoreCase));
            // At least three segments must follow the root segment, so that indexes +1 to +3
            // exist. A path that ends earlier is rejected before it is indexed.
            if (backupIndex < 0 || pathParts.Length < backupIndex + 4)
                return false;

            if (System.Net.IPAddress.TryParse(pathParts[backupIndex + 1], out _)
                && !string.IsNullOrWhiteSpace(pathParts[backupIndex + 2])
                && !System.Net.IPAddress.TryParse(pathParts[backupIndex + 2], out _)
                && System.Net.IPAddress.TryParse(pathParts[backupIndex + 3], out _))
            {
                rootIP = pathParts[backupIndex + 1];
                return true;
            }

            return false;
        }
        /// <summary>
        /// A folder counts as vCenter exactly when it has the vCenter path shape above; every other
        /// folder is checked as ESXi.
        /// </summary>
        private bool IsVCenter(string strDir)
        {
            return IsValidVCenterPath(strDir, out _);
        }
        #endregion Public Methods
    }
}
