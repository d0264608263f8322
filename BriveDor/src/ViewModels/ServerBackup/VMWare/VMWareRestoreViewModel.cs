/*
 * Validates a restore request for backed-up virtual machines and starts it, and builds the tree of
 * backed-up machines grouped by data centre and host. VMWareRestoreNowCommandExecute checks the
 * user's selection and then either starts a cloud restore on a background task through RestoreNow,
 * or collects checked disk paths from VMWareTreeRestoreData and passes them to StartRestore.
 * FillVMBkpTreeListvCenter groups machine info into VMwDictDataCenter, then into VMwDictVCenter
 * per host. It turns each host's list into VMwDictEsx through UpdateDictionaryEsx and builds model
 * nodes whose ticks come from VerifyIfChecked against the saved backup set. These dictionaries are
 * shared fields that each step clears and refills, so every step reads what the step just before
 * it wrote. CollapseUncheckedNodesVcenter runs last and collapses view nodes for hosts that have
 * no ticked machine.
 */
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.VMWare;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using static BriveDor.ViewModels.ViewModelServices.ViewModelService;
using TC = IDComponent.Utility.Constants;

namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    public partial class VMwareRestoreViewModel : BaseViewModel, TreeControls.Tree.ITreeModel
    {
        #region VMware Restore
        /// <summary>
        /// Command handler for the restore button, declared async void. It turns the button off
        /// first, and the finally block turns it back on at every exit, including each early
        /// return. Nothing in it is awaited, so for a cloud restore the finally block runs as soon
        /// as the background task has been scheduled, not when the restore ends.
        /// </summary>
        private async void VMWareRestoreNowCommandExecute(object o)
        {

            // Stores the calling thread's synchronization context in the shared uiContext field
            // before any background work is started.
            uiContext = SynchronizationContext.Current;
            string backupSetFolderName = string.Empty, vMName = string.Empty, s_UserName = string.Empty, vhdxPath = string.Empty, s_PathName = string.Empty, fileName = string.Empty, backupSetFolder = string.Empty;
            IsVMWareRestoreButtonEnabled = false;

            // Only the local-restore branch fills this list; the cloud branch leaves it empty.
            List<string> restorePath = new List<string>();
            VmwareBackup.VmwareStreamingClient _vmwClient = new VmwareBackup.VmwareStreamingClient();
            try
            {
                #region Restore from cloud
                // Cloud restore: validation happens first, then the progress UI is set up, then
                // RestoreNow is queued on the thread pool.
                if (IsRestoreFromCloud)
                {
                    // Refuses to start while ViewModelService reports that another restore is
                    // already running.
                    if (ViewModelService.Instance.IsRestoreInProgress)
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_RST_UNABLE_RESTORE"), PopupType.ERROR, WindowType.MESSAGE);
                        return;
                    }
                    // The flag makes sure the TCP progress and completion handlers are attached
                    // only once. Without it, each click would add another subscription, and every
                    // message would then be handled once per click.
                    if (!isVMWareRestoreProgressSubScribed)
                    {
                        TCPClientOperations.Instance.RestoreProgressResponseReceived += RestoreProgressResponseReceived;
                        TCPClientOperations.Instance.RestoreCompletedMessageReceived += RestoreCompletedMessageReceived;
                        isVMWareRestoreProgressSubScribed = true;
                    }
                    if (IsVSphereRestoreSelected && IsRestoreFromCloud)
                    {
                        string sMessage = "Select the " + TC.VMWARE_BKP_FOLDER + " Folder you wish to restore";
                        List<string> fileNames = new List<string>();
                        // With an empty restore set list, the popup closes and the user is told to
                        // pick the backup folder.
                        if (!VMWareViewModel.Instance.VMwareRestoreVM.GetRestoreSetList().Any())
                        {
                            CloseVMwarePopupCommand.Execute(null);
                            BriveDorMessageBoxForm.Show(sMessage, PopupType.ERROR, WindowType.MESSAGE);
                            return;
                        }
                        // When existing machines are not being overwritten, every new name must be
                        // absent from _hostVmNameList and unique among the selected machines.
                        // Names are lowercased before both checks.
                        if (!OverWriteExistingVM)
                        {
                            var newVMNameList = new List<string>();
                            foreach (VMDisplayModel vmDisplayModel in SelectedVMs)
                            {
                                var item = vmDisplayModel.NewVMName.ToLower();
                                // newVMNameList collects each clashing name once, so the error
                                // message lists no repeats.
                                if (_hostVmNameList.Contains(item) && !newVMNameList.Contains(item))
                                {
                                    newVMNameList.Add(item);
                                }
                            }

                            if (newVMNameList.Count > 0)
                            {
                                string vmnames = String.Join(Environment.NewLine, newVMNameList);
                                BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizedMessage("VMW_VM_ALREADY_EXISTS"),vmnames ), PopupType.ERROR, WindowType.MESSAGE);
                                return;
                            }

                            // Case-insensitive duplicate check: selected names "Web1" and "web1"
                            // both become "web1", form a group of count 2, and "web1" is reported.
                            var duplicates = SelectedVMs.GroupBy(vm => vm.NewVMName.ToLower())
                             .Where(g => g.Count() > 1)
                             .Select(g => g.Key).ToList();
                            if (duplicates.Count > 0)
                            {
                                string vmnames = String.Join(Environment.NewLine, duplicates);
                                BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizationString("VMW_UNIQUE_NAME"), vmnames), PopupType.ERROR, WindowType.MESSAGE);
                                return;
                            }
                        }
                        // The popup closes only after validation passes, so on a name error the
                        // user is still in the popup with the selection intact.
                        CloseVMwarePopupCommand.Execute(null);

                        var fileName1 = "VMwareStreamingRestoresetData";

                        string backupSetFilePath = AppPath + IBCOMMON + "\\" + BriveDor.ViewModels.Utility.CurrentUserData.Username + "\\" + fileName1 + ".txt";

                        string ResultFileName = IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + "\\" + BriveDor.ViewModels.Utility.CurrentUserData.Username + "\\" + "VMwareStreamingRestoresetDataResult.txt";
                        // Any result file left from an earlier run is deleted before the new
                        // restore begins.
                        if (File.Exists(ResultFileName))
                        {
                            SecureFile.Delete(ResultFileName);
                        }
                        // Marks a server restore as started with the progress message, shows the
                        // progress text and tab, and resets the shared progress panel with an
                        // empty file name.
                        ViewModelService.Instance.ServerRestoreStartStopStatus(true, String.Format(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "VMWare Server")));
                        IsRestoreProgressTextVisible = true;
                        IsVMWareRestoreInProgress = true;
                        IsRestoreProgressTabVisible = true;
                        VmwareRestoreProgressInstance.IsElapsedTimeVisible = true;
                        VmwareRestoreProgressInstance.ProgressReset(false);
                        VmwareRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("VMWARE_RES_PRGS");
                        VmwareRestoreProgressInstance.FileName = "";
                        // The snapshot back button stays disabled while the restore runs, but only
                        // when the snapshot view is showing.
                        if (IsSnapshotViewVisible)
                        {
                            IsSnapshotBackButtonEnabled = false;
                        }
                        StopRestoreTransfer(false);
                        // The task is fire-and-forget: an exception thrown inside RestoreNow is
                        // not caught by this method's try block.
                        Task.Run(() => VMWareViewModel.Instance.VMwareRestoreVM.RestoreNow());
                    }
                    else if (IsVirtualDiskRestoreSelected)
                    {
                        // Unlike the vSphere branch, this branch closes the popup before
                        // validating, so a validation error leaves the user outside the popup.
                        CloseVMwarePopupCommand.Execute(null);
                        string sMessage = "Select the " + TC.VMWARE_BKP_FOLDER + " Folder you wish to restore";
                        List<string> fileNames = new List<string>();
                        fileNames = VMWareViewModel.Instance.VMwareRestoreVM.GetRestoreSetList();
                        
                        if (!fileNames.Any())
                        {
                            BriveDorMessageBoxForm.Show(sMessage, PopupType.ERROR, WindowType.MESSAGE);
                            return;
                        }
                        if (fileNames.Count > 0)
                        {
                            // Rejects a selection in which every entry contains "backup.ini". For
                            // example, ["a\\backup.ini"] is rejected, but ["a\\backup.ini",
                            // "a\\disk.vmdk"] passes because All needs every entry to match.
                            if (fileNames.All(x => x.Contains("backup.ini")))
                            {
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMW_PARTIAL_DATA_SELECTED"), PopupType.ERROR, WindowType.MESSAGE);
                                return;
                            }
                        }
                        ViewModelService.Instance.ServerRestoreStartStopStatus(true, String.Format(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "VMWare Server")));
                        IsRestoreProgressTextVisible = true;
                        IsVMWareRestoreInProgress = true;
                        IsRestoreProgressTabVisible = true;
                        VmwareRestoreProgressInstance.IsElapsedTimeVisible = true;
                        VmwareRestoreProgressInstance.ProgressReset(false);
                        VmwareRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("VMWARE_RES_PRGS");
                        VmwareRestoreProgressInstance.FileName = "";
                        if (IsSnapshotViewVisible)
                        {
                            IsSnapshotBackButtonEnabled = false;
                        }
                        StopRestoreTransfer(false);
                        Task.Run(() => VMWareViewModel.Instance.VMwareRestoreVM.RestoreNow());

                    }
                }
                #endregion
                #region Restore from local
                else if (!IsRestoreFromCloud)
                {
                    // If vmwbkp.txt exists in the IBCOMMON app-data folder, the restore is refused
                    // with the action-disabled message.
                    if (System.IO.File.Exists(IDComponent.Utility.Util.GetAppDataPath() + "IBCOMMON\\vmwbkp.txt"))
                    {
                        CloseVMwarePopupCommand.Execute(null);
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_OFFICE365_ACTION_DISABLED"), PopupType.ERROR, WindowType.MESSAGE);
                        IsVMWareRestoreButtonEnabled = true;
                        return;
                    }
                    // A local restore needs VMWareBackupSetFolder to be set; without it the user
                    // is asked to choose the backup directory.
                    if (string.IsNullOrEmpty(VMWareViewModel.Instance.VMwareRestoreVM.VMWareBackupSetFolder))
                    {
                        CloseVMwarePopupCommand.Execute(null);
                        BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizationString("VMWARE_SEL_BKP_DIR"),IBIDVMWAREDATA), PopupType.ERROR, WindowType.MESSAGE);
                        IsVMWareRestoreButtonEnabled = true;
                        return;
                    }

                    string sAppPath = BriveDor.ViewModels.Utility.CurrentUserData.AppPath + @"\bin\vmdisk.exe";
                    if (VMVersion.StartsWith("6.5") || VMVersion.StartsWith("6.7") || VMVersion.StartsWith("7.0") || VMVersion.StartsWith("8.0") || VMVersion.StartsWith("9.0"))
                    {
                        sAppPath = BriveDor.ViewModels.Utility.CurrentUserData.AppPath + @"\bin\vmdisk6.5.exe";
                    }

                    // There are two ways to collect the selection. In tree mode, GetCheckedNodes
                    // returns text lines and only lines starting with "vmdk=" are kept. In
                    // backup-folder mode, GetCheckedVmPaths returns paths for each root node.
                    if (IsRestoreFromLocal && !IsRestoreFromBKPFolder)
                    {
                        for (int vCount = 0; vCount < VMWareTreeRestoreData.Count; vCount++)
                        {
                            string checkedVMDisks = VMWareVirtualMachinesModel.GetCheckedNodes(VMWareTreeRestoreData[vCount].Children);
                            // The split accepts CRLF, CR or LF and drops empty lines. For example,
                            // "vmdk=a\r\n\r\nname=b" gives ["vmdk=a", "name=b"], and only "vmdk=a"
                            // is added.
                            var lines = checkedVMDisks.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string line in lines)
                            {
                                if (line.StartsWith("vmdk="))
                                {
                                    restorePath.Add(line);
                                }
                            }
                        }
                    }
                    else if (IsRestoreFromLocal && IsRestoreFromBKPFolder)
                    {
                        for (int vCount = 0; vCount < VMWareTreeRestoreData.Count; vCount++)
                        {
                            // Each root is wrapped in a one-element collection because
                            // GetCheckedVmPaths takes a collection; the empty string is passed as
                            // its second argument.
                            List<string> checkedVMDisks = VMWareVirtualMachinesModel.GetCheckedVmPaths(new System.Collections.ObjectModel.ObservableCollection<VMWareVirtualMachinesModel> { VMWareTreeRestoreData[vCount] }, "");
                            restorePath.AddRange(checkedVMDisks);
                        }
                    }
                    // A new List starts with capacity zero and grows only when an item is added,
                    // and nothing is ever removed here. A capacity of zero therefore means no disk
                    // was collected, which resets the progress UI and asks the user to select a
                    // machine.
                    if (restorePath.Capacity <= 0)
                    {
                        CloseVMwarePopupCommand.Execute(null);
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_SEL_VM_4_RESTORE"), PopupType.ERROR, WindowType.MESSAGE);
                        IsRestoreProgressTextVisible = false;
                        IsRestoreProgressTabVisible = false;
                        IsVMWareRestoreButtonEnabled = true;
                        return;
                    }
                    else
                    {
                        // When the VerifySSLCertificates value is missing under the virtual disk
                        // kit's registry key, it is created as DWORD 0. If the write fails, the
                        // restore stops with only a trace entry and no message to the user.
                        if (IDComponent.Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Wow6432Node\VMware, Inc.\VMware Virtual Disk Development Kit", "VerifySSLCertificates") == null)
                        {
                            if (!IDComponent.Utility.Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Wow6432Node\VMware, Inc.\VMware Virtual Disk Development Kit", "VerifySSLCertificates", "0", "DWORD"))
                            {
                                CloseVMwarePopupCommand.Execute(null);
                                ObjUtil.Write_Trace(@"Error: Unable to write into registry - HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\VMware, Inc.\VMware Virtual Disk Development Kit");
                                IsRestoreProgressTextVisible = false;
                                IsRestoreProgressTabVisible = false;
                                IsVMWareRestoreButtonEnabled = true;
                                return;
                            }
                        }

                        if (!IsRestoreFromBKPFolder)
                        {
                            string vmdName = string.Empty;
                            string vmName = string.Empty;
                            string vmPath = string.Empty;
                            foreach (string vmdkPath in restorePath)
                            {
                                backupSetFolderName = vmdkPath.Substring(vmdkPath.LastIndexOf("\\") + 1);
                                vMName = backupSetFolderName.Substring(0, backupSetFolderName.IndexOf("/"));
                                if (!vmdName.Contains(vMName))
                                {
                                    vmdName = vmdName + "\n" + vMName;
                                }
                                vmPath = vmdkPath.Substring(vmdkPath.IndexOf("\\") + 1);
                                vmPath = vmPath.Substring(0, vmPath.IndexOf("\\"));
                                vmName = vmName + "\n" + vmPath + " : " + backupSetFolderName;
                            }
                        }
                        // The same new-name checks as in the cloud branch, run after the registry
                        // step. These returns leave the restore-in-progress flags untouched
                        // because nothing has been started yet.
                        if (!OverWriteExistingVM)
                        {
                            var newVMNameList = new List<string>();
                            foreach (VMDisplayModel vmDisplayModel in SelectedVMs)
                            {
                                var item = vmDisplayModel.NewVMName.ToLower();
                                if (_hostVmNameList.Contains(item) && !newVMNameList.Contains(item))
                                {
                                    newVMNameList.Add(item);
                                }
                            }

                            if (newVMNameList.Count > 0)
                            {
                                string vmnames = String.Join(Environment.NewLine, newVMNameList);
                                BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizedMessage("VMW_VM_ALREADY_EXISTS"),vmnames), PopupType.ERROR, WindowType.MESSAGE);
                                return;
                            }

                            var duplicates = SelectedVMs.GroupBy(vm => vm.NewVMName.ToLower())
                             .Where(g => g.Count() > 1)
                             .Select(g => g.Key).ToList();
                            if (duplicates.Count > 0)
                            {
                                string vmnames = String.Join(Environment.NewLine, duplicates);
                                BriveDorMessageBoxForm.Show(String.Format(LocalizationUtility.GetLocalizationString("VMW_UNIQUE_NAME"), vmnames), PopupType.ERROR, WindowType.MESSAGE);
                                return;
                            }
                        }
                        CloseVMwarePopupCommand.Execute(null);
                        // The user must confirm two warnings, one about overwriting disks and one
                        // about powering off. Answering No re-enables the button and returns
                        // before any restore status is set.
                        if (!IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.
                            ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("LBLMSG1") + ": \n" +
                            "* " + LocalizationUtility.GetLocalizationString("VMWARE_RST_OVERWRITE_VMDK") + "\n" +
                            "* " + LocalizationUtility.GetLocalizationString("VMWARE_REST_OVERWRITE_PWROFF")))
                        {
                            IsVMWareRestoreButtonEnabled = true;
                            return;
                        }
                        // Marks the server restore as started and hands the collected disk paths
                        // to StartRestore.
                        ViewModelService.Instance.ServerRestoreStartStopStatus(true, String.Format(IDComponent.Utility.Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "VMWare Server")));
                        StartRestore(restorePath);
                    }
                }
                // Resets ABORT_REASON_restore to "0" in the user profile INI. This runs only when
                // a branch finishes without returning early or throwing.
                ObjUtil.WriteUserProfile(IDComponent.Utility.Util.GetAppDataPath() + "IBCOMMON\\", ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "ABORT_REASON_restore", "0");
                #endregion
            }
            catch (Exception ex)
            {
                // Shows the localized error prefix followed by the exception message; the button
                // is re-enabled here and again in finally.
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("VMWARE_ERR_WHILE_RST") + ex.Message.ToString(), PopupType.ERROR, WindowType.MESSAGE);
                IsVMWareRestoreButtonEnabled = true;
            }
            finally
            {
                IsVMWareRestoreButtonEnabled = true;
            }
        }
        /// <summary>
        /// Clears the host address, the selected host entry, the user name and the password. The
        /// now-empty password is passed to any UpdateVMWarePassword subscriber. Any exception is
        /// ignored.
        /// </summary>
        private void VMWareResetLoginDetailsCommandExecute(object o)
        {
            try
            {
                VMWareIPAdress = string.Empty;
                SelectedVMWareIP = new ComboBoxItem() { item = "" };
                VMWareUserName = string.Empty;
                VMWarePassword = string.Empty;
                UpdateVMWarePassword?.Invoke(VMWarePassword);
            }
            catch (Exception)
            {
            }
        }
        private async void VMWareScheduleNowCommandExecute(object o)
        {

        }
        /// <summary>
        /// Method to handle the VMWare DLL Dowload response
        /// </summary>
        private void HandleVDDKDownloadResponse(bool IsSuccess, string ErrorMessage)
        {
            // Handles the result of a disk-kit download. On failure, the error text is shown
            // unless it contains the user-cancellation message or is empty. On success,
            // bVDDKDownLoadSuccess is set and the TCP message handler is detached.
            try
            {
                ObjUtil.Write_Trace("VMWareControl: Received AdvanceBackupResponse for HandleVDDKDownloadResponse TCP message.");

                if (!IsSuccess)
                {
                    if (!ErrorMessage.Contains("Operation canceled by user. Form was closed while operation was in progress.") && !string.IsNullOrEmpty(ErrorMessage))
                        BriveDorMessageBoxForm.Show(ErrorMessage, PopupType.ERROR, WindowType.MESSAGE);
                    return;
                }

                bVDDKDownLoadSuccess = true;
                // Blocks the calling thread for two seconds before detaching the message handler.
                Thread.Sleep(2000);
                // Removing a freshly created delegate still works, because delegate equality
                // compares the target and the method, so the handler attached earlier for
                // Instance_MessageReceived is the one removed.
                IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived -= new IDComponent.TCP.MessageReceivedEventHandler(Instance_MessageReceived);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
            }
        }
        /// <summary>
        /// Rebuilds VMwDictEsx so it holds exactly one entry: the given address mapped to this
        /// call's machine details. Each call therefore replaces the previous host's entry. A null
        /// list returns early and leaves the earlier contents in place.
        /// </summary>
        public void UpdateDictionaryEsx(string VMWareLocalIPAdress, List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo> VMWareVirtualMachinesinfo, Util.VMwareHostType Hosttype)
        {
            try
            {
                if (VMWareVirtualMachinesinfo == null)
                {
                    return;
                }
                VMwDictEsx.Clear();
                VMWareViewModel.VMWareVirtualMachineDetails vmDetail = new VMWareViewModel.VMWareVirtualMachineDetails();

                List<VMWareViewModel.VMWareVirtualMachineDetails> vmDetaillist = new List<VMWareViewModel.VMWareVirtualMachineDetails>();
                string datastorename = string.Empty;

                foreach (VmwareBackup.VmwareStreamingClient.VirtualMachineInfo VMWareVirtualMachineinfo in VMWareVirtualMachinesinfo)
                {
                    long tempSize;
                    // For ESXi hosts the data-centre field is left empty; for other host types it
                    // is copied from the source.
                    if (Hosttype == Util.VMwareHostType.ESXi)
                    {
                        vmDetail.strDataCentre = string.Empty;
                        vmDetail.strVMName = VMWareVirtualMachineinfo.strVMName;
                        vmDetail.strVMXPath = VMWareVirtualMachineinfo.strVMXPath;
                        vmDetail.isVmOn = VMWareVirtualMachineinfo.isVmOn;
                        vmDetail.strMoref = VMWareVirtualMachineinfo.moRef;
                        tempSize = VMWareVirtualMachineinfo.strVMSize;
                        vmDetail.strVMSize = tempSize.ToString();
                    }
                    else
                    {
                        vmDetail.strDataCentre = VMWareVirtualMachineinfo.strDataCentre;
                        vmDetail.strVMName = VMWareVirtualMachineinfo.strVMName;
                        vmDetail.strVMXPath = VMWareVirtualMachineinfo.strVMXPath;
                        vmDetail.isVmOn = VMWareVirtualMachineinfo.isVmOn;
                        vmDetail.strMoref = VMWareVirtualMachineinfo.moRef;
                        tempSize = VMWareVirtualMachineinfo.strVMSize;
                        vmDetail.strVMSize = tempSize.ToString();
                    }
                    // Replaces the raw byte count written above with FormatSize's display text.
                    // VerifyIfChecked later compares this formatted text against the saved size.
                    vmDetail.strVMSize = IDComponent.Utility.Util.FormatSize(Convert.ToInt64(VMWareVirtualMachineinfo.strVMSize));
                    vmDetail.strIP = VMWareVirtualMachineinfo.host;
                    vmDetaillist.Add(vmDetail);
                }
                // Adding is safe because the dictionary was cleared at the start. If an exception
                // occurs before this line, the catch leaves VMwDictEsx empty.
                VMwDictEsx.Add(VMWareLocalIPAdress, vmDetaillist);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ticks a machine node that appears in the saved backup set. It reads the user name from
        /// the profile INI, loads that user's content for backupSet, and takes VMWareTempPath from
        /// the first entry whether or not anything matches. A match needs equal address, name, size
        /// text and VMX path. The method returns false when ObjUtil is null, when nothing matches,
        /// or when an exception occurs.
        /// </summary>
        private bool VerifyIfChecked(ref VMWareVirtualMachinesModel ChildNode, string backupSet, string ip, string datacenter = "")
        {
            try
            {
                string usr = string.Empty, sPath = string.Empty;
                if (ObjUtil == null)
                    return false;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref usr);
                List<Util.VMListDetails> list = ObjUtil.GetVMwareBackupsetContent(usr, backupSet);
                if (list.Count > 0)
                {
                    VMWareTempPath = list[0].VMServerDetails.BackupPath;
                    foreach (Util.VMListDetails VMList in list)
                    {
                        if (ip.Equals(VMList.VMIP) && ChildNode.VMName.Equals(VMList.VMName) && ChildNode.VMSize.Equals(VMList.VMSize) &&
                            ChildNode.VMXPath.Equals(VMList.VMXPath))
                        {
                            ChildNode.IsChecked = true;
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception inside VMWareViewModel.VerifyIfChecked" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Turns a flat list of machines into data-centre, host and machine nodes in
        /// VMWareTreeBackupData. Existing ticks are restored from the saved backup set, and the
        /// view is then told to add the nodes.
        /// </summary>
        private void FillVMBkpTreeListvCenter(List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo> VirtualMachines)
        {
            #region locals

            try
            {
                ObjUtil.Write_Trace("Entered VMwareControl.FillVMBkpTreeListvCenter.");
                List<string> tempHostList = new List<string>();
                List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo> tempDictVMs = new List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>();
                string DatastoreName = string.Empty;
                string ProductID = string.Empty;
                string ApiType = string.Empty;
                VMwDictDataCenter.Clear();
                VMWareTreeBackupData.Clear();

                // Backup set name used for matching: VMWARE_BKPSET + "(host1)" for address host1,
                // with "[Express]" or "[Local]" added. When both flags are set, the Express suffix
                // wins.
                string backupset = TC.VMWARE_BKPSET + "(" + VMWareIPAdress + ")";

                if (VMWareExpressBackupOnly)
                    backupset += "[Express]";
                else if (VMWareLocalBackupOnly)
                    backupset += "[Local]";

            #endregion locals

                //Group by DataCenter
                foreach (VmwareBackup.VmwareStreamingClient.VirtualMachineInfo virtualMachine in VirtualMachines)
                {
                    // Despite the variable's name, the value is the machine's data centre, which
                    // is the first grouping key.
                    DatastoreName = virtualMachine.strDataCentre;
                    try
                    {
                        // Group by data centre. Any existing list for the key is taken out and
                        // removed, the machine is added, and the key is re-added with a new copy.
                        // tempDictVMs is cleared and reused on the next pass, so the dictionary
                        // needs its own list. Example: A(dc1), B(dc2), C(dc1) gives dc1:[A,C] and
                        // dc2:[B].
                        tempDictVMs.Clear();
                        if (VMwDictDataCenter.ContainsKey(DatastoreName))
                        {
                            tempDictVMs = VMwDictDataCenter[DatastoreName];
                            VMwDictDataCenter.Remove(DatastoreName);
                            tempHostList.Remove(DatastoreName);
                        }

                        tempDictVMs.Add(virtualMachine);
                        if (!string.IsNullOrEmpty(ApiType))
                        {
                            tempDictVMs.Add(virtualMachine);
                        }
                        VMwDictDataCenter.Add(DatastoreName, new List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>(tempDictVMs.ToArray()));
                        tempHostList.Add(DatastoreName);
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_Trace("Error in VMwareControl.FillVMBkpTreeListvCenter 1: " + ex.Message.ToString());
                    }
                }

                int iLocation = 0;
                ObservableCollection<VMWareVirtualMachinesModel> tempObjectList = new ObservableCollection<VMWareVirtualMachinesModel>();
                // Each data centre becomes one top-level model node. Its hosts are grouped next,
                // then its machines.
                foreach (KeyValuePair<string, List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>> keyvalue in VMwDictDataCenter)
                {
                    VMWareVirtualMachinesModel dataCenterNode = new VMWareVirtualMachinesModel(keyvalue.Key, string.Empty, string.Empty);

                    #region Group Host by Data Store
                    // Cleared for each data centre, so VMwDictVCenter holds only the hosts of the
                    // current data centre.
                    VMwDictVCenter.Clear();
                    foreach (VmwareBackup.VmwareStreamingClient.VirtualMachineInfo vmObj in keyvalue.Value)
                    {
                        ProductID = vmObj.host;
                        try
                        {
                            // Same take-remove-add-copy pattern, keyed by the machine's host. The
                            // copy made with ToArray stops the next Clear from emptying the stored
                            // list.
                            tempDictVMs.Clear();
                            if (VMwDictVCenter.ContainsKey(ProductID))
                            {
                                tempDictVMs = VMwDictVCenter[ProductID];
                                VMwDictVCenter.Remove(ProductID);
                                tempHostList.Remove(ProductID);
                            }

                            tempDictVMs.Add(vmObj);

                            VMwDictVCenter.Add(ProductID, new List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>(tempDictVMs.ToArray()));
                        }
                        catch (Exception ex)
                        {
                            ObjUtil.Write_Trace("Error in VMwareControl.FillVMBkpTreeListvCenter 2: " + ex.Message.ToString());
                        }
                    }
                    #endregion

                    #region Group VMs by Host
                    foreach (KeyValuePair<string, List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>> DSKeyvalue in VMwDictVCenter)
                    {
                        VMWareVirtualMachinesModel hostNode;
                        List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo> hostTemp = new List<VmwareBackup.VmwareStreamingClient.VirtualMachineInfo>();
                        hostTemp = DSKeyvalue.Value;
                        // If the first entry's text contains the marker string that is also
                        // filtered below, the host is labelled as having no machines. Otherwise
                        // the label shows the count, for example "host1 (3 VMs)".
                        if (hostTemp[0].ToString().Contains("!!)*&%test!!)*&%"))
                        {
                            hostNode = new VMWareVirtualMachinesModel(DSKeyvalue.Key + " (There are no VMs in this server.)", string.Empty, string.Empty);
                        }
                        else
                        {
                            hostNode = new VMWareVirtualMachinesModel(DSKeyvalue.Key + " (" + hostTemp.Count.ToString() + " VMs)", string.Empty, string.Empty);
                        }

                        // Refills VMwDictEsx with just this host's machines, so the loop below
                        // walks only this host, and kb.Key is the host address.
                        UpdateDictionaryEsx(DSKeyvalue.Key, hostTemp, Util.VMwareHostType.VCENTER);

                        #region GroupVMsAsNodes
                        try
                        {
                            foreach (KeyValuePair<string, List<VMWareViewModel.VMWareVirtualMachineDetails>> kb in VMwDictEsx)
                            {
                                foreach (VMWareViewModel.VMWareVirtualMachineDetails c in kb.Value)
                                {
                                    // Entries whose name equals the marker string produce no
                                    // machine node.
                                    if (c.strVMName != "!!)*&%test!!)*&%")
                                    {
                                        // VMSize is set to the formatted size from
                                        // UpdateDictionaryEsx, and Tag keeps the full detail
                                        // record. Initialize is called after these properties are
                                        // assigned.
                                        VMWareVirtualMachinesModel vmNode = new VMWareVirtualMachinesModel(c.strVMName, c.strVMXPath, c.strVMSize);
                                        vmNode.VMRef = c.strVMName;
                                        vmNode.isVmOn = c.isVmOn;
                                        vmNode.VMSize = c.strVMSize;
                                        vmNode.Tag = c;
                                        vmNode.Initialize();
                                        // A machine found in the saved backup set is ticked, and
                                        // its data-centre and host nodes are expanded so the tick
                                        // is visible.
                                        if (VerifyIfChecked(ref vmNode, backupset, kb.Key))
                                        {
                                            dataCenterNode.IsExpanded = true;
                                            hostNode.IsExpanded = true;
                                        }

                                        hostNode.Children.Add(vmNode);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ObjUtil.Write_Trace("Error in VMwareControl.FillVMBkpTreeListvCenter 3: " + ex.Message.ToString());
                        }
                        #endregion
                        // Each node is initialized only after all its children have been added,
                        // and then attached to its parent or to VMWareTreeBackupData.
                        hostNode.Initialize();
                        dataCenterNode.Children.Add(hostNode);
                    }
                    dataCenterNode.Initialize();
                    VMWareTreeBackupData.Add(dataCenterNode);
                    iLocation++;
                    #endregion
                }
                // The view is notified only after the whole model tree is built.
                // CollapseUncheckedNodesVcenter must come next because it walks the view tree that
                // this notification fills.
                AddChildrenToTreeView?.Invoke();
                CollapseUncheckedNodesVcenter();
            }
            catch (Exception ex)
            {
                // An exception here stops building, so VMWareTreeBackupData keeps only the data
                // centres finished so far.
                ObjUtil.Write_Trace("Error in VMwareControl.FillVMBkpTreeListvCenter: " + ex.Message.ToString());
            }

            // Runs whether or not an exception occurred, because it sits outside the try block.
            ObjUtil.Write_Trace("Returned from VMwareControl.FillVMBkpTreeListvCenter.");
        }
        /// <summary>
        /// for collapse unchecked nodes and expand checked nodes
        /// </summary>
        private void CollapseUncheckedNodesVcenter()
        {
            // For each host model with no ticked machine, finds the view host nodes under the
            // first child of _treeList.Root whose Tag name equals the host label and collapses
            // them. Matching is by label across all data centres. Hosts that have a ticked machine
            // are not touched here. Any exception, such as an empty root, is ignored.
            try
            {
                foreach (var dcNode in VMWareTreeBackupData)
                {
                    foreach (var hostNode in dcNode.Children)
                    {
                        bool isChildChecked = false;

                        foreach (var vmNode in hostNode.Children)
                        {
                            if (vmNode.IsChecked)
                            {
                                isChildChecked = true;
                                break;
                            }
                        }

                        if (!isChildChecked)
                        {
                            TreeControls.Tree.TreeNode.NodeCollection children = _treeList.Root.Children[0].Children;
                            foreach (TreeControls.Tree.TreeNode eachDatacenter in children)
                            {
                                foreach (TreeControls.Tree.TreeNode eachHostNode in eachDatacenter.Children)
                                {
                                    if (hostNode.VMName.Equals(eachHostNode.Tag.Name))
                                    {
                                        eachHostNode.IsExpanded = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion VMware Restore
    }
}
