namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using BriveDor.ViewModels.TCP;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ViewModelServices;
    using Client.ClientEVSOperations;
    using Client.Utility;
    using IDComponent;
    using IDComponent.TCP;
    using IDComponent.Utility;

    /// <summary>
    /// The VMware restore tab's own steps: the local backup folder's layout, the local restore run
    /// (streamed folder or two-step copies) and the cloud restore request to the engine.
    /// </summary>
    public partial class VMwareRestoreViewModel
    {
        // A streamed backup folder is ...\IDVMwareBkp\<server>\[<data center>\<host>\]<vm>\<datastore>.
        private static string[] SplitPath(string path)
        {
            return (path ?? string.Empty).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string PathPartAfterBackupFolder(string path, int offset)
        {
            string[] parts = SplitPath(path);
            int backupIndex = Array.FindIndex(parts, p => p.Equals(Constants.VMWARE_BKP_FOLDER, StringComparison.OrdinalIgnoreCase));
            return backupIndex >= 0 && parts.Length > backupIndex + offset ? parts[backupIndex + offset] : string.Empty;
        }

        private static string ExtractDCFromPath(string path)
        {
            return PathPartAfterBackupFolder(path, 2);
        }

        private static string ExtractHostFromPath(string path)
        {
            return PathPartAfterBackupFolder(path, 3);
        }

        /// <summary>The VM's folder name: the last part of the VM folder's path.</summary>
        private static string ExtractVMNameFromDirPath(string dirPath)
        {
            return SplitPath(dirPath).LastOrDefault() ?? string.Empty;
        }

        /// <summary>An ESXi backup folder: ...\IDVMwareBkp\&lt;server address&gt;\&lt;vm&gt;\&lt;datastore&gt;.</summary>
        private bool IsValidExsiPath(string strDir, out string rootIP)
        {
            rootIP = PathPartAfterBackupFolder(strDir, 1);
            return System.Net.IPAddress.TryParse(rootIP, out _) && !string.IsNullOrEmpty(PathPartAfterBackupFolder(strDir, 2));
        }

        /// <summary>
        /// Fills the local tree from a folder of two-step copies ("&lt;server&gt; &lt;vm&gt;" folders with backup.ini;
        /// a vCenter backup's sit one level lower, in a folder per data center).
        /// </summary>
        public void FillRestoreVMWareMachinedetails()
        {
            VMWareTreeRestoreData.Clear();
            FillRestoreTreeEsx();
            string folder = VMWareBackupSetFolder.Trim();
            foreach (string dataCenter in (Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0]).Where(d => !File.Exists(Path.Combine(d, "backup.ini"))))
            {
                FillRestoreTreeEsx(dataCenter, new VMWareVirtualMachinesModel(Path.GetFileName(dataCenter), string.Empty, string.Empty) { key = "datacenter" });
            }
        }

        /// <summary>
        /// From the ticked disk lines ("vmdk=[dc\]server\vm\[ds] vm/disk.vmdk"): "vmnames" gives each
        /// VM's path ("[dc\]server\vm") once, "vmdk" the disks ("[ds] vm/disk.vmdk") of vmName and
        /// "fullpath" the whole lines of vmName.
        /// </summary>
        private List<string> GetVmNameDetails(List<string> lines, string vmName, string mode)
        {
            var result = new List<string>();
            foreach (string line in lines ?? new List<string>())
            {
                string path = line.StartsWith("vmdk=") ? line.Substring(5) : line;
                int last = path.LastIndexOf('\\');
                if (last < 0)
                {
                    continue;
                }
                string vmPath = path.Substring(0, last);
                if (mode == "vmnames")
                {
                    if (!result.Contains(vmPath))
                    {
                        result.Add(vmPath);
                    }
                }
                else if (vmPath == vmName)
                {
                    result.Add(mode == "vmdk" ? path.Substring(last + 1) : line);
                }
            }
            return result;
        }

        /// <summary>A disk line with the VM part set to the receiving VM and the disk to its path there.</summary>
        private static string GetModifiedVMPath(string fullPath, string newVmName, string newDiskPath)
        {
            List<string> parts = fullPath.Split('\\').ToList();
            parts[parts.Count - 1] = newDiskPath;
            if (parts.Count >= 2)
            {
                parts[parts.Count - 2] = newVmName;
            }
            return string.Join("\\", parts);
        }

        private static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            int at = source.LastIndexOf(find, StringComparison.Ordinal);
            return at < 0 ? source : source.Remove(at, find.Length).Insert(at, replace);
        }

        /// <summary>The receiving VM's settings as the backup recorded them (the keys of the backup's ini).</summary>
        private static OrderedDictionary PrepareHashTable(long vmSize, string guestId, int memoryMB, OrderedDictionary scsiControllers, int numCpu,
            string networkAdapter, string networkAdapter1, string firmware, int videoNumDisplays, long videoRamSize, long videoGraphicsMemory,
            bool videoRamSizeSpecified, bool graphicsMemorySpecified, string video3dRender, bool enable3DSupport, Dictionary<string, string> diskTypes)
        {
            var settings = new OrderedDictionary
            {
                { "vmsize", vmSize }, { "guestid", guestId }, { "memoryMB", memoryMB }, { "numcpu", numCpu },
                { "network_adapter", networkAdapter }, { "network_adapter1", networkAdapter1 }, { "firmware", firmware },
                { "VideonumDisplays", videoNumDisplays }, { "videoramsize", videoRamSize }, { "videographicsmemory", videoGraphicsMemory },
                { "videoramsizespecified", videoRamSizeSpecified }, { "graphicsMemorySizeInKBSpecified", graphicsMemorySpecified },
                { "video3drender", video3dRender }, { "enable3DSupport", enable3DSupport }
            };
            foreach (System.Collections.DictionaryEntry controller in scsiControllers)
            {
                settings[controller.Key] = controller.Value;
            }
            foreach (var diskType in diskTypes)
            {
                settings["disktype " + diskType.Key] = diskType.Value;
            }
            return settings;
        }

        /// <summary>Lets the user choose the local folder that holds the VMware backups (the tree then reloads).</summary>
        private void GetSelectedPathforRestore(string description, object o)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description, SelectedPath = VMWareBackupSetFolder })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    VMWareBackupSetFolder = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Restores the ticked local backups in the background: a streamed folder (backup.ini per VM,
        /// restorePath holds the VM folders) or two-step copies (restorePath holds the disk lines).
        /// </summary>
        private void StartRestore(List<string> restorePath)
        {
            uiContext = SynchronizationContext.Current;
            IsRestoreProgressTextVisible = true;
            IsRestoreProgressTabVisible = true;
            IsVMWareRestoreButtonEnabled = false;
            bgwVMwareRestore = new BackgroundWorker { WorkerSupportsCancellation = true };
            if (IsRestoreFromBKPFolder)
            {
                bgwVMwareRestore.DoWork += bgVMwRestore_DoWorkBkp;
            }
            else
            {
                bgwVMwareRestore.DoWork += bgVMwRestore_DoWork;
            }
            bgwVMwareRestore.RunWorkerCompleted += bgVMwRestore_RunWorkerCompleted;
            bgwVMwareRestore.RunWorkerAsync(restorePath);
        }

        /// <summary>The service's answer to the disk kit request ends the restore's wait for it.</summary>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            VDDKDownloadCommand answer = message as VDDKDownloadCommand;
            if (answer != null)
            {
                bool ok = string.Equals((answer.Contents ?? string.Empty).Trim(), "true", StringComparison.OrdinalIgnoreCase);
                HandleVDDKDownloadResponse(ok, ok ? string.Empty : answer.Contents);
                bVDDKDownloadRespReceived = true;
            }
        }

        /// <summary>
        /// Asks the engine to restore the VMware backup folders ticked in the cloud tree (written to the
        /// VMware restore set file) to this computer, from the latest data or the chosen snapshot.
        /// </summary>
        public async Task RestoreNow()
        {
            try
            {
                List<string> restoreSet = GetRestoreSetList();
                ViewModelUtility.WriteRestoreSetData(restoreSet, "VMwareStreamingRestoresetData");
                string sessionFile = string.Empty;
                Util.CreateTimeStampFile(ref sessionFile);
                GlobalOperation op = new GlobalOperation();
                op.sUsername = CurrentUserData.Username;
                op.sPassword = CurrentUserData.Password;
                op.sPvtKey = CurrentUserData.PrivateKey;
                op.deviceID = UtilDedup.Instance.IsDedupServer ? ViewModelService.Instance.SelectedDeviceInRestore?.DeviceID : null;
                op.sRestoreVersion = "0";
                op.sSourcePath = "/";
                op.sDestPath = string.Empty;
                op.nTotRetryCount = 100;
                op.OpName = "restore";
                op.OpType = "Restore";
                op.sVSSTempPath = CurrentUserData.AppPath;
                op.sLocalTemp = CurrentUserData.ProfileName + "\\RestoreTemp";
                op.sBkpsetFile = ViewModelUtility.GetRestoreSetDataFileName("VMwareStreamingRestoresetData");
                op.sSessionFile = sessionFile;
                op.sPortNum = "443";
                op.IsSnapShotRestore = RestoreType == AuthListType.SnaphotTreeview;
                op.IsVmRestore = IsVSphereRestoreSelected;
                op.IsMultiEngineBackup = true;
                op.sTerminateFile = "restore_term_" + op.sUsername + ".txt";
                op.bNoMirrorPath = true;
                ViewModelService.Instance.IsRestoreInProgress = true;
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(op.sUsername, false, "0"));
                ExecuteThread executeThread = new ExecuteThread();
                CurrentUserData.SetDictionary(OperationType.Restore, executeThread);
                object snapshot = op.IsSnapShotRestore && RestoreSnapShotHeaderVM.startDate.HasValue && RestoreViewModelService.Instance.SnapshotSelectedDate.HasValue
                    ? new GlobalType.SnapshotDetail { startDate = RestoreSnapShotHeaderVM.startDate.Value, endDate = RestoreViewModelService.Instance.SnapshotSelectedDate.Value }
                    : null;
                await executeThread.ThreadInterfaceAsync(op, new GlobalType.SearchMethods(), new GlobalType.RenameDetail(), op.IsSnapShotRestore, snapshot);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.RestoreNow: " + ex.Message);
                ViewModelService.Instance.IsRestoreInProgress = false;
            }
        }

        /// <summary>The engine's restore progress fills this restore's progress panel.</summary>
        public void RestoreProgressResponseReceived(object sender, ProgressResponse e)
        {
            try
            {
                ViewModelService.Instance.Restrunningforprofile = e.ProfileName;
                BriveDor.ViewModels.Utility.AttributeDetails ad = ProgressParser.GetAttributeDetailsFromXml(e.Contents.Split(new[] { "::" }, StringSplitOptions.None), "restore");
                if (ad != null && VmwareRestoreProgressInstance != null)
                {
                    IsRestoreProgressTabVisible = true;
                    VmwareRestoreProgressInstance.FileName = ad.FileName;
                    VmwareRestoreProgressInstance.ProgressPercent = ad.FileTotalPercentage + "%";
                    VmwareRestoreProgressInstance.ElapsedTime = ad.FileTotalElapse;
                    VmwareRestoreProgressInstance.EstimatedTimeLeft = ad.FileTotalLeft;
                    double percent;
                    if (double.TryParse(ad.FileTotalPercentage, out percent))
                    {
                        VmwareRestoreProgressInstance.ProgressBarValue = (int)percent;
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in VMwareRestoreViewModel.RestoreProgressResponseReceived: " + ex.Message);
            }
        }

        /// <summary>The end of the cloud restore: progress off, the restore screen unlocked, the result shown in the log.</summary>
        public void RestoreCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            TCPClientOperations.Instance.RestoreProgressResponseReceived -= RestoreProgressResponseReceived;
            TCPClientOperations.Instance.RestoreCompletedMessageReceived -= RestoreCompletedMessageReceived;
            isVMWareRestoreProgressSubScribed = false;
            ObjUtil.Write_UITrace("VMware restore ended: " + (e.Result ? "success" : e.Errors));
            IsRestoreProgressTabVisible = false;
            IsRestoreProgressTextVisible = false;
            IsVMWareRestoreInProgress = false;
            IsVMWareRestoreButtonEnabled = true;
            ViewModelService.Instance.IsRestoreInProgress = false;
            ViewModelService.Instance.ServerRestoreStartStopStatus(false, string.Empty);
        }
    }
}
