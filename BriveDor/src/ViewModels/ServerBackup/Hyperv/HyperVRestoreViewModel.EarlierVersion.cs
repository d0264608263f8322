/*
 * Runs a Hyper-V restore screen. A chosen backup folder is parsed into a list of VMs, each with
 * its virtual disk files, and the user ticks the VMs to restore. A BackgroundWorker then restores
 * the selected VMs one after another. For each VM, RestoreHyperV writes a '\b'-separated argument
 * record to HypervInput.dat and sends a HyperVRestoreCommand over TCP. It then polls files in the
 * app-data IBCOMMON folder, sleeping 500 ms between checks, for progress and for the hypvrest.txt
 * result. Results return through the shared properties bHyperVRestoreSuccess and
 * HyperVstrRestoreErrorMsg, which DoWork reads after each call to build a summary and a session
 * log entry. Cancelling sets HyperVRestoreCancelled, which DoWork checks around each VM, and
 * RunWorkerCompleted resets the flags and the progress view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IDComponent.AdvanceBackup.HyperV;
using IDComponent.TCP;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using AppResource = IDComponent.AppResource;
using FolderSelection = IDUserControlLib.ViewModels.FolderSelection;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    public class HyperVRestoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Folder picked by the user. Setting it through HyperVBackupSetFolder rebuilds the VM
        /// list, and DoWork reads this field directly to find the per-VM subfolders.
        /// </summary>
        private string _hyperVBackupSetFolder;
        /// <summary>
        /// VMs shown for selection, built by UpdateHyperVRestoreView. Each top-level entry carries
        /// its disk file names as Children.
        /// </summary>
        private List<VMBackupInfo> _hyperVRestoreVMDetails;
        /// <summary>
        /// Set true as each VM starts in DoWork, and cleared in RunWorkerCompleted or when the
        /// restore command fails.
        /// </summary>
        private bool isHyperVRestorePregressTextVisible;
        private bool isRestoreProgressTabVisible;
        /// <summary>
        /// Collects the start, completion and cancel text for each VM during a run. It is cleared
        /// at the start of each Restore Now command, and if it is still empty when a VM finishes,
        /// that run counts as containing errors.
        /// </summary>
        private List<string> HyperVRestoreLogList = new List<string>();
        private List<string> HyperVVMSelectionList = new List<string>();
        /// <summary>
        /// Session log file name, filled by Util.CreateTimeStampFile at the start of each run. It
        /// is used in the Session\Restore log path and passed to WriteToXMLFile.
        /// </summary>
        private string sHyperVSessionlog = string.Empty;
        private bool _hyperVSelectAllChecked;
        /// <summary>
        /// Bound VM collection that CheckHypervSelectAllTrue walks. It is separate from
        /// HyperVRestoreVMDetails, which the select-all setter updates.
        /// </summary>
        private ObservableCollection<HyperVVMDBDetails> _hyperVVMDetails;
        private bool _hyperVBackup;
        /// <summary>
        /// Runs the restore off the UI thread, so every dialog shown from DoWork goes through
        /// Dispatcher.Invoke.
        /// </summary>
        private BackgroundWorker bgwHyperVRestore;
        private bool isProgressTabVisible;
        /// <summary>
        /// The three commands are created in the constructor; the restore and browse commands can
        /// always execute.
        /// </summary>
        public RelayCommand HyperVRestoreNowCommand { get; set; }
        public RelayCommand RestoreFileBrowseCommand { get; set; }
        public RelayCommand OnHelpHypervRestoreCommand { get; set; }
        /// <summary>
        /// Represents list of VMs available for restore
        /// </summary>
        public List<VMBackupInfo> HyperVRestoreVMDetails
        {
            get
            {
                return this._hyperVRestoreVMDetails;
            }
            set
            {
                // The list is compared by reference, so only assigning a new list raises the
                // change. Calling Clear() on the current list notifies nothing.
                if (_hyperVRestoreVMDetails != value)
                {
                    _hyperVRestoreVMDetails = value;
                    RaisePropertyChanged("HyperVRestoreVMDetails");
                }
            }
        }
        /// <summary>
        /// Controls visibility of progress
        /// </summary>
        public bool IsProgressTabVisible
        {
            get
            {
                return this.isProgressTabVisible;
            }
            set
            {
                this.isProgressTabVisible = value;
                RaisePropertyChanged("IsProgressTabVisible");
            }
        }

        /// <summary>
        /// Toggles the progress text for the VM currently being restored.
        /// </summary>
        public bool IsHyperVRestorePregressTextVisible
        {
            get
            {
                return isHyperVRestorePregressTextVisible;
            }
            set
            {
                isHyperVRestorePregressTextVisible = value;
                RaisePropertyChanged("IsHyperVRestorePregressTextVisible");
            }
        }
        /// <summary>
        /// Controls visibility of restore progress
        /// </summary>
        public bool IsRestoreProgressTabVisible
        {
            get
            {
                return this.isRestoreProgressTabVisible;
            }
            set
            {
                this.isRestoreProgressTabVisible = value;
                RaisePropertyChanged("IsRestoreProgressTabVisible");
            }
        }
        /// <summary>
        /// Flag which holds restore status
        /// </summary>
        public bool bHyperVRestoreSuccess { get; set; }
        /// <summary>
        /// Holds restore error message
        /// </summary>
        public string HyperVstrRestoreErrorMsg { get; set; }
        /// <summary>
        /// Holds restore is cancelled or not
        /// </summary>
        public bool HyperVRestoreCancelled { get; set; }
        /// <summary>
        /// Changing this value pushes it onto every top-level entry of HyperVRestoreVMDetails
        /// through SetHypervSelectAllTrue. Setting the same value again does nothing, so no entries
        /// are touched.
        /// </summary>
        public bool HyperVSelectAllChecked
        {
            get { return _hyperVSelectAllChecked; }
            set
            {
                if (_hyperVSelectAllChecked != value)
                {
                    _hyperVSelectAllChecked = value;
                    // The entries are updated before the change notifications, so bound views read
                    // the new Ischecked values when they refresh.
                    SetHypervSelectAllTrue(value);
                    RaisePropertyChanged("HyperVSelectAllChecked");
                    // A change is also raised for HyperVVMDetails so that views bound to that
                    // collection re-read it.
                    RaisePropertyChanged("HyperVVMDetails");
                }
            }
        }
        /// <summary>
        /// RestoreHyperV sets this to false before each VM's restore starts.
        /// </summary>
        public bool HyperVRestoreisFinished = false;
        /// <summary>
        /// Local start time of the run. Its ticks are the first line written to hypvrst.txt, and it
        /// is passed with the end time to WriteToXMLFile.
        /// </summary>
        private DateTime HyperVstartTime;
        /// <summary>
        /// Represents list of VM data
        /// </summary>
        public ObservableCollection<HyperVVMDBDetails> HyperVVMDetails
        {
            get
            {
                return _hyperVVMDetails;
            }
            set
            {
                if (_hyperVVMDetails != value)
                {
                    _hyperVVMDetails = value;
                    RaisePropertyChanged("HyperVVMDetails");
                }
            }
        }
        public bool HyperVBackup
        {
            get
            {
                return _hyperVBackup;
            }
            set
            {
                if (_hyperVBackup != value)
                {
                    _hyperVBackup = value;
                    RaisePropertyChanged("HyperVBackup");
                }
            }
        }
        /// <summary>
        /// Holds Backup SetFolder
        /// </summary>
        public string HyperVBackupSetFolder
        {
            get
            {
                return _hyperVBackupSetFolder;
            }
            set
            {
                // Only a real change reaches the rebuild below. An empty value skips the rebuild,
                // so clearing the folder leaves the old VM list in place;
                // Initialize_HyperV_RestoreView clears that list separately.
                if (_hyperVBackupSetFolder != value)
                {
                    _hyperVBackupSetFolder = value;
                    if (!string.IsNullOrEmpty(_hyperVBackupSetFolder))
                    {
                        // Parses the new folder right away, on the thread that set the property.
                        UpdateHyperVRestoreView();
                    }
                    RaisePropertyChanged("HyperVBackupSetFolder");
                }
            }
        }
        /// <summary>
        /// Progress panel model. Its stop command is wired to cancellation in the constructor, and
        /// CalculateHyperVRestoreProgress writes the percentage, times and file counts to it.
        /// </summary>
        public ServerBackupProgressViewModel HypervRestoreProgressInstance { get; set; }
        public HyperVRestoreViewModel()
        {
            // The handlers are attached once here; each run is started by RunWorkerAsync in
            // HyperVRestoreNowCommandExecute.
            bgwHyperVRestore = new BackgroundWorker();
            this.bgwHyperVRestore.DoWork += new DoWorkEventHandler(bgwHyperVRestore_DoWork);
            this.bgwHyperVRestore.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwHyperVRestore_RunWorkerCompleted);

            HyperVRestoreNowCommand = new RelayCommand(
            (o) =>
            {
                HyperVRestoreNowCommandExecute(o);
            },
            (o) =>
            {
                return true;
            });

            RestoreFileBrowseCommand = new RelayCommand(
            (o) =>
            {
                HyperVRestoreFileBrowseCommandExecute(o);
            },
            (o) =>
            {
                return true;
            });
            // This command is created without a can-execute predicate.
            OnHelpHypervRestoreCommand = new RelayCommand((o) => { OnHelpHypervRestoreCommandExecute(o); });
            HypervRestoreProgressInstance = new ServerBackupProgressViewModel();
            // The stop button on the progress panel routes to the cancel confirmation below.
            HypervRestoreProgressInstance.StopProgressCommand = new RelayCommand((o) => { CancelHyperVRestoreCommandExecute(o); }, (o) => { return true; });
            // Both progress areas start hidden, and DoWork shows them once a run begins.
            this.IsProgressTabVisible = false;
            this.IsRestoreProgressTabVisible = false;
        }
        /// <summary>
        /// Asks for confirmation. On yes, it writes a cancel note to hypvrst.txt and writes "3" to
        /// hyperv_rest_sch_term.txt. It then switches the progress panel out of backup mode and
        /// sets HyperVRestoreCancelled. Within this class, the flag stops DoWork from starting any
        /// further VM and marks the current VM cancelled once it returns. RestoreHyperV itself
        /// keeps polling until hypvrest.txt appears.
        /// </summary>
        public void CancelHyperVRestoreCommandExecute(object o)
        {
            try
            {
                bool bAnswer = BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("HYPERV_VMWARE_CANCEL_CONFIRMATION"), PopupType.QUESTION, WindowType.FOR_MAIN_WINDOW);

                // Answering no leaves the files and the flag untouched.
                if (!bAnswer)
                {
                    return;
                }

                string str = "Hyper-V restore cancelled by the user.";
                ObjUtil.Write_Trace(str);
                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", str, System.Text.Encoding.Unicode);
                string scheduleIdFile = string.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hyperv_rest_sch_term.txt");
                this.HypervRestoreProgressInstance.IsBackupProgress = false;
                // "3" is the same number DoWork passes to WriteToXMLFile as the status of a
                // cancelled run.
                SecureFile.WriteAllText(scheduleIdFile, "3");

                // The flag is set only after both files have been written.
                this.HyperVRestoreCancelled = true;
            }
            catch (System.Exception ex)
            {
                // Any failure is only traced, and in that case the flag may remain unset.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.CancelHyperVRestoreCommandExecute: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Opens help only when both the "AdvHelpHypVRst" resource and Util.HelpURL are non-empty,
        /// joining the two into one URL. Exceptions are ignored.
        /// </summary>
        public void OnHelpHypervRestoreCommandExecute(object o)
        {
            try
            {
                if (!string.IsNullOrEmpty(AppResource.ResourceDictionary.Resources.GetResource("AdvHelpHypVRst")))
                {
                    if (!string.IsNullOrEmpty(Util.HelpURL))
                    {
                        Util.OpenHelpUrl(Util.HelpURL + AppResource.ResourceDictionary.Resources.GetResource("AdvHelpHypVRst"));
                    }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Resets the screen: it clears select-all and the folder, then empties the VM list.
        /// Setting the folder to empty does not rebuild the list, which is why it is cleared
        /// explicitly here. Clear() keeps the same list instance, so no property change is raised
        /// for it.
        /// </summary>
        public void Initialize_HyperV_RestoreView()
        {
            try
            {
                // Going from true to false also unticks every entry through the setter.
                HyperVSelectAllChecked = false;
                HyperVBackupSetFolder = string.Empty;
                if (HyperVRestoreVMDetails != null)
                {
                    HyperVRestoreVMDetails.Clear();

                }

            }
            catch (System.Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.Initialize_HyperV_RestoreView: " + ex.Message.ToString());
            }

        }
        /// <summary>
        /// Walks HyperVVMDetails. The first unticked item sets select-all to false and stops the
        /// walk. Each ticked item before it sets the flag to true, and any change of the flag also
        /// pushes that value onto every HyperVRestoreVMDetails entry. Example: items [ticked,
        /// unticked] set the flag true, then false. An empty collection leaves the flag as it was.
        /// </summary>
        public void CheckHypervSelectAllTrue()
        {
            foreach (HyperVVMDBDetails item in HyperVVMDetails)
            {
                if (!item.Ischecked)
                {
                    HyperVSelectAllChecked = false;
                    return;
                }
                HyperVSelectAllChecked = true;
            }
        }
        /// <summary>
        /// Writes val, true or false, to Ischecked on each top-level entry of
        /// HyperVRestoreVMDetails. Children are not touched.
        /// </summary>
        public void SetHypervSelectAllTrue(bool val)
        {
            foreach (var dbDetails in HyperVRestoreVMDetails)
            {
                dbDetails.Ischecked = val;
            }
        }
        /// <summary>
        /// Asks for the backup folder through the shared HyperVControlViewModel picker, with
        /// "IDHyperVData" placed into the prompt.
        /// </summary>
        private void HyperVRestoreFileBrowseCommandExecute(object o)
        {
            try
            {
                string msg = string.Format(LocalizationUtility.GetLocalizationString("HYPERV_SEL_BKP_DIR"), "IDHyperVData");
                string selPath = HyperVControlViewModel.Instance.GetSelectedPath(msg, o, FolderSelection.FolderSelectionType.HYPERV_DATA);
                // An empty result, such as a cancelled picker, keeps the current folder. A
                // non-empty one goes through the setter and rebuilds the VM list.
                if (!string.IsNullOrEmpty(selPath))
                {
                    HyperVBackupSetFolder = selPath;
                }
            }
            catch (System.Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreFileBrowseCommandExecute: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Rebuilds HyperVRestoreVMDetails from the selected folder. HyperVUtil.ParseHyperVData
        /// lists the VMs, and for each one the disk names come from the Allvhds list in its
        /// Hypervbackup.ini, or else from a recursive file search. Only names ending in .vhd or
        /// .vhdx become children. Errors for a single disk entry are ignored, while a failed file
        /// search drops that VM.
        /// </summary>
        private void UpdateHyperVRestoreView()
        {
            try
            {
                // When true, entries come from the ini and are paths relative to the VM folder
                // that must exist to be shown. When false, they are full paths found on disk.
                bool bIsShowAllChildren = true;
                string strBackupDirPath = _hyperVBackupSetFolder;

                // A "Backup" subfolder under the chosen folder takes precedence. Picking X where
                // X\Backup exists parses X\Backup; otherwise X itself is parsed.
                if (Directory.Exists(strBackupDirPath + "\\Backup"))
                {
                    strBackupDirPath = strBackupDirPath + "\\Backup";
                }

                List<IDComponent.AdvanceBackup.HyperV.VMBackupInfo> listVMBackupInfo = HyperVUtil.ParseHyperVData(strBackupDirPath);
                List<VMBackupInfo> lstVMBackupInfo = new List<VMBackupInfo>();
                foreach (var vmInfo in listVMBackupInfo)
                {
                    bIsShowAllChildren = true;
                    // The display name is "Name (VMID)". HyperVRestoreNowCommandExecute cuts it
                    // back at " (" to recover the plain name, so this format and that parsing must
                    // stay in step.
                    VMBackupInfo srcBackupInfo = new VMBackupInfo
                    {
                        VHDFile = vmInfo.VHDFile,
                        Ischecked = false,
                        MetaDataFile = vmInfo.MetaDataFile,
                        Name = vmInfo.Name + " (" + vmInfo.VMID + ")",
                        VMID = vmInfo.VMID,
                        IsCheckboxVisible = true,
                    };

                    string strChildNodeList = string.Empty;

                    // Per-VM folder "<backup dir>\<converted name>_<VMID>\". DoWork and
                    // RestoreHyperV build the same path.
                    string vmbackupPath = strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID + "\\";
                    // Reads the "list" key of the "Allvhds" section of the VM's Hypervbackup.ini.
                    strChildNodeList = base.ObjUtil.ReadIniFile(vmbackupPath + "Hypervbackup.ini", "Allvhds", "list");

                    List<string> itemList = strChildNodeList.Trim().Split(new char[] { '\u0006' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                    // With no ini list, the VM folder is searched recursively for "*.vhd*" files.
                    // If the search throws, this VM is skipped entirely and never added to the
                    // list.
                    if (string.IsNullOrEmpty(strChildNodeList))
                    {
                        try
                        {
                            itemList = new List<string>(Directory.EnumerateFiles(strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID, "*.vhd*", SearchOption.AllDirectories));

                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        bIsShowAllChildren = false;
                    }
                    // Each item is kept only if its trimmed, lower-cased name ends in .vhdx or
                    // .vhd. "disk.avhdx" also passes because it ends in ".vhdx", while other names
                    // the search pattern matches are dropped.
                    foreach (var item in itemList)
                    {
                        try
                        {
                            string strNodePath = string.Empty;
                            if (bIsShowAllChildren)
                            {
                                strNodePath = item;
                            }
                            else
                            {
                                // Found files are shown by file name only, since their full path
                                // already proved they exist.
                                strNodePath = System.IO.Path.GetFileName(item);
                            }
                            if (strNodePath.Trim().ToLower().EndsWith(".vhdx") || strNodePath.Trim().ToLower().EndsWith(".vhd"))
                            {
                                VMBackupInfo vmChildConfig = new VMBackupInfo
                                {
                                    Name = System.IO.Path.GetFileName(strNodePath)
                                };
                                if (bIsShowAllChildren)
                                {
                                    // An ini entry such as "disk1.vhdx" is shown only if "<VM
                                    // folder>\disk1.vhdx" exists.
                                    if (System.IO.File.Exists(vmbackupPath + strNodePath))
                                    {
                                        srcBackupInfo.Children.Add(vmChildConfig);
                                    }
                                }
                                else
                                {
                                    srcBackupInfo.Children.Add(vmChildConfig);
                                }

                            }
                        }
                        catch
                        { }
                    }

                    // The VM is added even when it has no children.
                    lstVMBackupInfo.Add(srcBackupInfo);

                }
                // A fresh list is assigned so that the reference check in the setter raises the
                // change. An exception before this point leaves the previous list showing.
                HyperVRestoreVMDetails = lstVMBackupInfo;
            }
            catch (System.Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.UpdateHyperVRestoreView: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Worker body for one restore run. It resolves the backup folder, turning a mapped network
        /// drive into its UNC path after an authentication dialog. It then starts the session log
        /// and IBCOMMON working files, sums the disk sizes of the selected VMs, and restores each
        /// VM in turn through RestoreHyperV. Finally it shows a summary and deletes the working
        /// files. Early returns skip all of this, but RunWorkerCompleted still runs.
        /// </summary>
        private void bgwHyperVRestore_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool bSkippedVM = false;
                Dictionary<string, string> lstSkippedVMs = new Dictionary<string, string>();
                List<RestoreDetails> lstRestoreDetails = new List<RestoreDetails>();
                string strRestorePath = string.Empty;
                string strBackupDirPath = _hyperVBackupSetFolder;

                // Same Backup-subfolder rule as UpdateHyperVRestoreView, so both see the same VM
                // folders.
                if (Directory.Exists(strBackupDirPath + "\\Backup"))
                {
                    strBackupDirPath = strBackupDirPath + "\\Backup";
                }

                // Keeps the drive-letter form of the path. strBackupDirPath may be swapped for a
                // UNC path below, and both forms are later probed for Hypervbackup.ini.
                strRestorePath = strBackupDirPath;

                // Paths starting with a backslash, such as UNC paths, are used as they are. Only
                // drive-letter paths are checked for network drives.
                if (!strBackupDirPath.StartsWith("\\"))
                {
                    string strSourceVMFile = strBackupDirPath;
                    string sDestDriveLetter = strSourceVMFile[0].ToString();
                    // The first character must be a letter before DriveInfo is built from it. Only
                    // network drives take the UNC branch.
                    if (char.IsLetter(sDestDriveLetter, 0) && new System.IO.DriveInfo(sDestDriveLetter).DriveType == System.IO.DriveType.Network)
                    {
                        string strUNCPath = ObjUtil.LetterToUNCPath(sDestDriveLetter);

                        // With no UNC path for the letter, the user is told which drive failed and
                        // the run ends before any log or working file is created.
                        if (string.IsNullOrEmpty(strUNCPath.Trim()))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_VMREST_UNCERROR") + sDestDriveLetter, PopupType.INFORMATION, WindowType.FOR_MAIN_WINDOW, false);
                            }));
                            return;
                        }
                        // Substring(2) drops the "X:" prefix. "X:\data\Backup" becomes
                        // "<UNC>\data\Backup".
                        strSourceVMFile = strUNCPath + strSourceVMFile.Substring(2);
                        ObjUtil.Write_Trace("HyperVRestore UNC Path - Old: " + strSourceVMFile);
                        bool bAuthFailed = false;
                        // The authentication window must be created on the UI thread. Invoke
                        // blocks this worker until the dialog closes, so the flag and the path set
                        // inside the lambda can be read right after it.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow obj = new IDUserControlLib.Views.Windows.NetworkPathBox.MapDriveAuthWindow(sDestDriveLetter, strUNCPath, true);
                            // The window whose ToString() is "BriveDor.Shell" becomes the owner,
                            // so the dialog centers on it.
                            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                            {
                                if (window.ToString().Equals("BriveDor.Shell"))
                                {
                                    obj.Owner = window as System.Windows.Window;
                                }
                            }
                            obj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            obj.ShowDialog();
                            var authViewModel = (IDUserControlLib.ViewModels.Folder_Selection.MapDriveAuthWindowViewModel)obj.DataContext;
                            // This return leaves only the dispatcher lambda. The flag set here
                            // makes DoWork return after it.
                            if (!authViewModel.Result)
                            {
                                ObjUtil.Write_Trace("result " + authViewModel.Result);
                                bAuthFailed = true;
                                return;
                            }
                            else
                            {
                                // If the dialog returns a different UNC root, it replaces the root
                                // in the path while keeping the rest.
                                if (!string.IsNullOrEmpty(authViewModel.UNCPath) && authViewModel.UNCPath != strUNCPath)
                                {
                                    strSourceVMFile = strSourceVMFile.Replace(strUNCPath, authViewModel.UNCPath);
                                }
                            }
                        }));
                        if (bAuthFailed)
                            return;
                        ObjUtil.Write_Trace("HyperVRestore UNC Path: After update: " + strSourceVMFile);
                        // From here on, the per-VM folders are resolved under the UNC form.
                        strBackupDirPath = strSourceVMFile;
                    }
                }
                HyperVstartTime = DateTime.Now.ToLocalTime();
                // CreateTimeStampFile fills sHyperVSessionlog by reference. The header then goes
                // to <user>\Session\Restore\<that name>.
                Util.CreateTimeStampFile(ref sHyperVSessionlog);
                ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), "[HEADER:]", 0);
                string strBytesDoneDetails = string.Empty;
                // hypvrst.txt starts with two lines: the start ticks and the session log name.
                // DoWork later appends per-VM start messages to it.
                strBytesDoneDetails = HyperVstartTime.Ticks.ToString() + "\n";
                strBytesDoneDetails = strBytesDoneDetails + sHyperVSessionlog + "\n";
                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", strBytesDoneDetails, System.Text.Encoding.Unicode);
                ObjUtil.Write_Trace("HyperV Restore: Created log file");

                this.IsRestoreProgressTabVisible = true;

                // Progress, size and terminate files from an earlier run are removed, so
                // RestoreHyperV starts with no byte base and no stale progress reading.
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                // Total size is the sum of the .vhdx and .avhdx files directly inside each
                // selected VM folder. Subfolders and .vhd files are not counted, and the extension
                // match is case-sensitive. Example: 10 GB plus 5 GB gives 15 GB. A VM whose folder
                // cannot be read adds nothing.
                long dbTotalSize = 0;
                foreach (string item in HyperVVMSelectionList)
                {
                    try
                    {
                        VMBackupInfo vmInfo = new VMBackupInfo();
                        // Recovers the name and the VMID from the selection entry. If the
                        // separator is missing, indexing throws and the VM is left out of the
                        // total.
                        string[] itemSplit = item.Split(new char[] { '\u0008' }, StringSplitOptions.RemoveEmptyEntries);
                        vmInfo.Name = itemSplit[0];
                        vmInfo.VMID = itemSplit[1];
                        DirectoryInfo directoryInfo = new DirectoryInfo(strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID);
                        foreach (FileInfo fileInfo in directoryInfo.GetFiles())
                        {
                            if (fileInfo.Name.EndsWith(".vhdx") || fileInfo.Name.EndsWith(".avhdx"))
                            {
                                dbTotalSize += fileInfo.Length;
                            }
                        }
                    }
                    catch
                    { }
                }
                // RestoreHyperV reads this file back as the denominator for the progress
                // percentage.
                SecureFile.WriteAllText(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt", dbTotalSize.ToString());
                // One stopwatch spans the whole run, so elapsed time and estimates cover all the
                // VMs, not just the current one.
                Stopwatch swstopwatch = new Stopwatch();
                swstopwatch.Reset();
                swstopwatch.Start();
                // These counters go to RestoreHyperV by value, so progress shows the counts as
                // they stood when that VM started.
                int nCompletedFiles = 0;
                int nRemainingFiles = HyperVVMSelectionList.Count;
                // The progress panel runs in restore mode here; RunWorkerCompleted switches it
                // back to backup mode.
                this.HypervRestoreProgressInstance.IsBackupProgress = false;
                this.IsProgressTabVisible = true;
                bool bLogContainsError = false;
                this.HypervRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                foreach (string item in HyperVVMSelectionList)
                {
                    try
                    {
                        this.IsHyperVRestorePregressTextVisible = true;
                        RestoreDetails restoreDetails = new RestoreDetails();

                        VMBackupInfo vmInfo = new VMBackupInfo();
                        string[] itemSplit = item.Trim().Split(new char[] { '\u0008' }, StringSplitOptions.RemoveEmptyEntries);
                        vmInfo.Name = itemSplit[0];
                        vmInfo.VMID = itemSplit[1];
                        vmInfo.VHDFile = "";
                        // Metadata path passed to the restore record is the VM folder plus
                        // IBHypMetadata.xml.
                        vmInfo.MetaDataFile = strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID + "\\IBHypMetadata.xml";
                        ObjUtil.Write_Trace("strBackupDirPath :" + strBackupDirPath);
                        ObjUtil.Write_Trace("Restore ini path: " + strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID + "\\Hypervbackup.ini");
                        // The ini is looked for under the UNC form first, then under the
                        // drive-letter form. The flag is not reset per VM: once any VM's ini is
                        // found, it stays true for the rest of the loop and decides which summary
                        // is shown.
                        if (File.Exists(strBackupDirPath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID + "\\Hypervbackup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists." + strBackupDirPath + "\\" + vmInfo.Name + "_" + vmInfo.VMID + "\\Hypervbackup.ini");
                            bSkippedVM = true;
                        }
                        else if (File.Exists(strRestorePath + "\\" + Util.ConvertMachineNameForHyperVStatic(vmInfo.Name) + "_" + vmInfo.VMID + "\\Hypervbackup.ini"))
                        {
                            ObjUtil.Write_Trace("Restore ini file exists" + strBackupDirPath + "\\" + vmInfo.Name + "_" + vmInfo.VMID + "\\Hypervbackup.ini");
                            bSkippedVM = true;
                        }
                        try
                        {
                            ObjUtil.Write_Trace($"HyperVRestoreCancelled Flag: {HyperVRestoreCancelled}");
                            // Cancellation is checked before starting each VM. After a cancel, the
                            // remaining VMs are not started, but each still advances the counters
                            // and gets a cancel record.
                            if (!HyperVRestoreCancelled)
                            {
                                string strlogmsg = "Started HyperV Restore for " + vmInfo.Name + "_" + vmInfo.VMID + "/" + vmInfo.VHDFile;
                                HyperVRestoreLogList.Add(strlogmsg);
                                ObjUtil.WriteFile_Append(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", strlogmsg, System.Text.Encoding.Unicode);
                                // The return value is not used. This VM's outcome is read
                                // afterwards from bHyperVRestoreSuccess and
                                // HyperVstrRestoreErrorMsg.
                                this.RestoreHyperV(vmInfo, strBackupDirPath, swstopwatch, nCompletedFiles, nRemainingFiles);
                                strlogmsg = "HyperV Restore Completed for " + vmInfo.Name;
                                HyperVRestoreLogList.Add(strlogmsg);
                            }
                            // Checked again after the restore, so a cancel made while this VM ran
                            // marks it cancelled in the log even if it finished.
                            if (HyperVRestoreCancelled)
                            {
                                restoreDetails.vmName = vmInfo.Name;
                                restoreDetails.bSuccess = false;
                                restoreDetails.sError = "Restore cancelled for machine: " + vmInfo.Name;
                                HyperVRestoreLogList.Add(restoreDetails.sError);
                            }
                        }
                        finally
                        {
                            // The counters advance in finally, so they stay in step with the list
                            // even when an exception leaves the try.
                            nCompletedFiles++;
                            nRemainingFiles--;
                        }

                        if (bSkippedVM)
                        {
                            // A cancelled VM gets a fixed message, which is also the only text
                            // written to hypvrst.txt here.
                            if (HyperVRestoreCancelled)
                            {
                                this.HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";
                                restoreDetails.vmName = vmInfo.Name;
                                restoreDetails.bSuccess = false;
                                restoreDetails.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(restoreDetails);
                                HyperVRestoreLogList.Add(HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", HyperVstrRestoreErrorMsg, System.Text.Encoding.Unicode);
                            }
                            else
                            {
                                restoreDetails.vmName = vmInfo.Name;
                                // Records the shared results that RestoreHyperV left for this VM.
                                restoreDetails.bSuccess = bHyperVRestoreSuccess;
                                restoreDetails.sError = HyperVstrRestoreErrorMsg;
                                lstRestoreDetails.Add(restoreDetails);
                                HyperVRestoreLogList.Add(HyperVstrRestoreErrorMsg);
                                ObjUtil.WriteFile(Util.GetAppDataPath() + @"IBCOMMON\", "hypvrst.txt", HyperVstrRestoreErrorMsg, System.Text.Encoding.Unicode);
                            }
                        }
                        else
                        {
                            // Keyed by VM name, with VHDFile set to "" above. A repeated name
                            // makes Add throw, and the catch below then skips the rest of that
                            // VM's bookkeeping.
                            lstSkippedVMs.Add(vmInfo.Name, vmInfo.VHDFile);
                        }

                        // Reset for each VM, so only the last VM's log count decides this value
                        // before the summary.
                        bLogContainsError = false;
                        if (HyperVRestoreLogList.Count == 0)
                        {
                            bLogContainsError = true;
                        }


                    }
                    catch (System.Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + ex.Message.ToString());
                    }
                    // Removed after every VM, so the next VM's polling does not read this VM's
                    // last byte count.
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                }
                swstopwatch.Stop();
                swstopwatch.Reset();

                // With the flag set, the summary lists each recorded VM's outcome. Otherwise, a
                // finish message lists the entries in lstSkippedVMs.
                if (bSkippedVM)
                {
                    string strMessage = LocalizationUtility.GetLocalizedMessage("HDR_HYPERV_RESTORE_SUMMARY");
                    ObjUtil.Write_Trace($"Count of lstRestoreDetails: {lstRestoreDetails.Count}");
                    string strDetails = string.Empty;
                    string logDetails = string.Empty;
                    if (lstRestoreDetails.Count > 0)
                    {
                        // A success shows the success label. An error containing "Completed",
                        // which RestoreHyperV sets for empty or unrecognised results, shows the
                        // completed label. Anything else shows the failure label with the reason
                        // and marks the log as containing errors. Example: a VM that was still
                        // running gives "<name>:<fail label>" and then the reason line with its
                        // power-off message.
                        foreach (RestoreDetails details in lstRestoreDetails)
                        {
                            try
                            {
                                strDetails += details.vmName;
                                logDetails += details.vmName;
                                if (details.bSuccess)
                                {
                                    strDetails = strDetails + ":" + LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC") + "\n";
                                    logDetails = logDetails + ": " + LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_SUCC") + "\n";
                                }
                                else if (details.sError.Contains("Completed"))
                                {
                                    strDetails = strDetails + ":" + LocalizationUtility.GetLocalizationString("LBL_COMPLETED") + "\n";
                                    logDetails = logDetails + ": " + LocalizationUtility.GetLocalizationString("LBL_COMPLETED") + "\n";
                                }
                                else
                                {
                                    strDetails = strDetails + ":" + LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL") + "\n" + LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON") + details.sError + "\n";
                                    logDetails = logDetails + ": " + LocalizationUtility.GetLocalizationString("HDR_HYPERV_RESTORE_FAIL") + "\n" + LocalizationUtility.GetLocalizationString("MSG_EMAIL_REASON") + details.sError + "\n";
                                    bLogContainsError = true;
                                }
                                // Only the dialog text gets the extra blank line between VMs; the
                                // log text does not.
                                strDetails += Environment.NewLine;
                            }
                            catch
                            { }

                        }


                    }
                    try
                    {
                        if (HyperVRestoreLogList.Count == 0)
                        {
                            bLogContainsError = true;
                        }
                        ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", sHyperVSessionlog), string.Join("\n", new string[] { logDetails }), 0);
                        ObjUtil.Write_Trace(string.Format("HyperVCFlag:{0}, HyperVFFlag:{1}, HVSLog:{2}, HVLogCount:{3} ", HyperVRestoreCancelled, bLogContainsError, sHyperVSessionlog, HyperVVMSelectionList.Count));
                        // Status 3 means cancelled, 1 means no errors and 0 means errors. Example:
                        // not cancelled with one failed VM gives 0.
                        int resStatus = HyperVRestoreCancelled ? 3 : (!bLogContainsError ? 1 : 0);
                        ObjUtil.WriteToXMLFile(HyperVstartTime, DateTime.Now.ToLocalTime(), CurrentUserData.Username, sHyperVSessionlog, resStatus, HyperVVMSelectionList.Count, 0, 0, 0, "HyperV Restore", "string", true);
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_Trace("Exception occured while creating Hyper-V log " + ex.Message);
                    }
                    ObjUtil.Write_Trace("strDetails String: " + strDetails);
                    this.IsProgressTabVisible = false;
                    this.IsRestoreProgressTabVisible = false;
                    // Every working file, including hypvrst.txt, is removed before the summary is
                    // shown.
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                    // The summary dialog is shown on the UI thread, and this worker waits until
                    // that call returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BriveDorMessageBoxForm.Show(strMessage + "\r\n\n" + strDetails, PopupType.INFORMATION, WindowType.FOR_MAIN_WINDOW, false);
                    }));
                }
                else
                {
                    string strMessage = LocalizationUtility.GetLocalizedMessage("HYPERV_RST_FINISH");
                    // Each entry appears as "name - VHDFile". VHDFile is "" here, so VM "A" shows
                    // as "A - ". This branch writes no session log entry or XML status.
                    string strVMs = string.Join("\r\n", lstSkippedVMs.Select(item => item.Key.Trim() + " - " + item.Value.Trim()).ToArray());
                    this.IsProgressTabVisible = false;
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                    Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BriveDorMessageBoxForm.Show(strMessage + "\r\n " + strVMs, PopupType.INFORMATION, WindowType.FOR_MAIN_WINDOW, false);
                    }));
                    this.IsRestoreProgressTabVisible = false;
                }
            }
            catch (System.Exception ex)
            {
                // A failure anywhere outside the per-VM catches lands here. It removes the same
                // working files, and RunWorkerCompleted then resets the rest of the view.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.bgwHyperVRestore_DoWork: " + ex.Message.ToString());
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgress.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervTotalSize.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrstsizefile.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hypvrst.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\HypervProgressPercentage.txt");
                Util.DeleteFileEx(Util.GetAppDataPath() + @"IBCOMMON\hyperv_rest_sch_term.txt");
                this.IsRestoreProgressTabVisible = false;
            }
        }
        /// <summary>
        /// Runs after DoWork ends, including early returns. It hides the progress areas, clears the
        /// cancel flag so the next run starts uncancelled, resets the progress panel to backup
        /// mode, re-enables the restore tab and reports that the restore has stopped.
        /// </summary>
        private void bgwHyperVRestore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.IsHyperVRestorePregressTextVisible = false;
                this.IsRestoreProgressTabVisible = false;
                this.IsProgressTabVisible = false;
                this.HyperVRestoreCancelled = false;
                this.HypervRestoreProgressInstance.ProgressReset(true);
                this.HypervRestoreProgressInstance.IsBackupProgress = true;
                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;
                ViewModelServices.ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
            }
            catch (System.Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.bgwHyperVRestore_RunWorkerCompleted: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Checks that a folder is set and at least one VM is ticked, then asks for confirmation
        /// and starts the worker. The log list is cleared first, so each run starts its error
        /// tracking empty.
        /// </summary>
        private void HyperVRestoreNowCommandExecute(object o)
        {
            try
            {
                HyperVRestoreLogList.Clear();
                if (string.IsNullOrEmpty(HyperVBackupSetFolder))
                {
                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizationString("MSG_HYP_SEL_DIR"), "'IDHyperVData'"), PopupType.INFORMATION, WindowType.FOR_MAIN_WINDOW, false);
                    return;
                }
                this.HyperVVMSelectionList.Clear();
                HyperVVMSelectionList = (from node in HyperVRestoreVMDetails.Cast<VMBackupInfo>()
                                         where node.Ischecked
                                         select (node.Name.Substring(0, node.Name.IndexOf(" (")) + '\u0008' + node.VMID)
                                                            ).ToList();
                if (HyperVVMSelectionList == null || HyperVVMSelectionList.Count <= 0)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_HYP_SEL_VM_RST"), PopupType.INFORMATION, WindowType.FOR_MAIN_WINDOW, false);
                    return;
                }
                bool bAnswer;
                bAnswer = BriveDorMessageBoxForm.ShowYesNoDialog(AppResource.MKeys.HYPERV_MSG_VM, PopupType.QUESTION, WindowType.FOR_MAIN_WINDOW);
                if (!bAnswer)
                {
                    return;
                }
                // RunWorkerAsync throws if the worker is still busy. The catch below then restores
                // the idle view state.
                bgwHyperVRestore.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                // Mirrors the reset in RunWorkerCompleted, because no worker completion follows a
                // failure here.
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.HyperVRestoreNowCommandExecute: " + ex.Message.ToString());
                this.IsHyperVRestorePregressTextVisible = false;
                this.IsProgressTabVisible = false;
                this.HyperVRestoreCancelled = false;
                this.HypervRestoreProgressInstance.ProgressReset(true);
                this.HypervRestoreProgressInstance.IsBackupProgress = true;
                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;
                ViewModelServices.ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
            }
        }
        /// <summary>
        /// Command to create & send restore command to server
        /// </summary>
        private bool RestoreHyperV(VMBackupInfo vmInfo, string strBackupDirPath, Stopwatch stopwatch, int nCompletedFiles, int nRemainingFiles)
        {
            // The return value stays false. Callers read bHyperVRestoreSuccess,
            // HyperVstrRestoreErrorMsg and hypvrstsizefile.txt instead.
            bool bRetVal = false;
            try
            {
                string sDestVMFilePath = CurrentUserData.ExePath + "\\";
                string strAppName = string.Empty;
                string dataDirPath = strBackupDirPath;
                string entryMeta = string.Empty;
                string sCmdLine = string.Empty;
                string entryOption = string.Empty;

                // This path has no trailing backslash, so every file name below is appended with a
                // leading "\".
                string sDataFilePath = string.Format("{0}{1}", Util.GetAppDataPath(), @"IBCOMMON");

                string errorFile = string.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrsterrorfile.txt");
                string HyperVRestoreTotalSizeFile = string.Format(@"{0}{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrstsizefile.txt");
                ObjUtil.Write_Trace("Entered HyperVControl.RestoreHyperV()");
                // The error file from an earlier VM is removed before this one starts.
                Util.Delete(false, errorFile);

                {
                    string restoreStatusFile = string.Format(@"{0}\{1}\{2}", Util.GetAppDataPath(), @"IBCOMMON", @"hypvrstLaunchStatus.txt");
                    Util.Delete(false, restoreStatusFile);

                    // hypvrest.txt must not exist before the command is sent, because its
                    // appearance is what ends the polling loop below.
                    Util.DeleteFileEx(sDataFilePath + @"\hypvrest.txt");

                    // The launch status file is recreated empty for each VM.
                    if (!File.Exists(restoreStatusFile)) { SecureFile.CreateEmptyFile(restoreStatusFile); }
                }
                string sInputFilePath = string.Format(@"{0}\{1}", Util.GetAppDataPath(), @"HypervInput.dat");
                Util.Delete(false, sInputFilePath);

                entryMeta = vmInfo.MetaDataFile;
                entryOption = "-r";
                strAppName = AppResource.ResourceDictionary.Resources.GetResource("IB_ID_HYPERVBKPEXE");
                string sSourceVMFilePath = string.Format("\"{0}{1}\"", sDestVMFilePath, strAppName);

                ObjUtil.Write_Trace("Hyper-V Cmdline : " + sSourceVMFilePath);
                // The record holds, each followed by '\b': the VM name, the VMID, the IBCOMMON
                // folder with a trailing "\", the trace, error and status file names, the "-r"
                // option, the VM backup folder with a trailing "\", and the metadata path.
                // Example: VM "Web" with id "1234" starts "Web\b1234\b".
                sCmdLine = vmInfo.Name
                    + "\b" + vmInfo.VMID
                    + "\b" + sDataFilePath + "\\" + "\b" + "hypvrsttracefile.txt" + "\b" + "hypvrsterrorfile.txt" + "\b" + "hypvrststatusfile.txt" + "\b" + entryOption + "\b" + string.Format(@"{0}\{1}_{2}\", dataDirPath, Util.ConvertMachineNameForHyperVStatic(vmInfo.Name), vmInfo.VMID) + "\b" + entryMeta + "\b";
                ObjUtil.Write_Trace("Hyper-V Input data for restore: " + sCmdLine);

                // The record is written in Unicode to HypervInput.dat in the app-data root, after
                // the earlier copy was deleted above.
                SecureFile.WriteAllText(sInputFilePath, sCmdLine, Encoding.Unicode);

                // Results are reset before each VM so values from the previous VM cannot carry
                // over.
                this.HyperVRestoreisFinished = false;
                bHyperVRestoreSuccess = false;
                HyperVstrRestoreErrorMsg = string.Empty;
                if (File.Exists(sDataFilePath + @"\hypvrest.txt"))
                {
                    ObjUtil.Write_Trace("Before starting restore. File exists and deleting the file. " + sDataFilePath + @"\hypvrest.txt");
                    Util.DeleteFileEx(sDataFilePath + @"\hypvrest.txt");
                }
                else
                {
                    ObjUtil.Write_Trace("Before starting restore. File NOT exists. " + sDataFilePath + @"\hypvrest.txt");
                }
                HyperVControlViewModel.Instance.IsHyperVRestoreTabEnabled = true;
                // Reports the restore as started, with a progress message naming HyperV.
                ViewModelServices.ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "HyperV")));
                // The command carries only the quoted executable path; the per-VM details travel
                // through HypervInput.dat. Nothing here waits for a reply, and completion is
                // detected through hypvrest.txt.
                TCP.TCPClientOperations.Instance.SendMessage(new HyperVRestoreCommand(sSourceVMFilePath));

                // nPreBytesRestored is the last progress reading, and nTotalBytesRestored collects
                // readings from before a counter restart.
                long nPreBytesRestored = 0, nTotalBytesRestored = 0, dbTotalSize = 0;
                //Getting TotalSize
                if (File.Exists(sDataFilePath + @"\HypervTotalSize.txt"))
                {
                    // The total written by DoWork. If the file is missing, the total stays 0 and
                    // every progress update below is skipped.
                    using (StreamReader reader1 = new StreamReader(sDataFilePath + @"\HypervTotalSize.txt"))
                    {
                        dbTotalSize = Convert.ToInt64(reader1.ReadLine());
                        reader1.Close();
                    }
                }
                // The loop ends only when hypvrest.txt appears. Nothing inside it times out or
                // checks HyperVRestoreCancelled.
                while (true)
                {
                    System.Threading.Thread.Sleep(500);
                    System.Windows.Forms.Application.DoEvents();
                    if (File.Exists(sDataFilePath + @"\hypvrest.txt"))
                    {
                        ObjUtil.Write_Trace("hypvrest.txt exists inside loop. Hence breaking the loop. " + sDataFilePath + @"\hypvrest.txt");
                        break;
                    }
                    try
                    {
                        if (File.Exists(sDataFilePath + @"\HypervProgress.txt"))
                        {

                            long bytesDoneAlready = 0;
                            // hypvrstsizefile.txt holds the bytes of VMs already restored in this
                            // run and is the base for this VM's progress.
                            if (File.Exists(HyperVRestoreTotalSizeFile))
                            {
                                using (StreamReader reader1 = new StreamReader(HyperVRestoreTotalSizeFile))
                                {
                                    bytesDoneAlready = Convert.ToInt64(reader1.ReadLine());
                                    reader1.Close();
                                }
                            }
                            using (StreamReader reader = new StreamReader(sDataFilePath + @"\HypervProgress.txt"))
                            {
                                long nParsedBytesDone = Convert.ToInt64(reader.ReadLine());
                                // HypervProgress.txt holds a running byte count. If the value
                                // drops below the previous reading, the count has started again,
                                // and the earlier value is folded into nTotalBytesRestored. For
                                // example, with pre=800, parsed=100 and total=0, this gives
                                // total=800 and pre=100.
                                if (nParsedBytesDone < nPreBytesRestored)
                                {
                                    nTotalBytesRestored = nTotalBytesRestored + nPreBytesRestored;
                                    nPreBytesRestored = nParsedBytesDone;
                                }
                                // Once a reset has been seen, the shown value is the size file's
                                // base plus the accumulated total plus the current reading.
                                // Before any reset, it is simply the base plus the current
                                // reading. For example, with base 0, total 800 and parsed 100,
                                // the result is 900.
                                if (nTotalBytesRestored > 0)
                                {
                                    bytesDoneAlready = bytesDoneAlready + nTotalBytesRestored + nParsedBytesDone;
                                }
                                else
                                {
                                    bytesDoneAlready = bytesDoneAlready + nParsedBytesDone;
                                }
                                nPreBytesRestored = nParsedBytesDone;
                                reader.Close();
                            }
                            // Receives the cumulative bytes for the whole run, so the percentage
                            // spans all the selected VMs.
                            CalculateHyperVRestoreProgress(stopwatch, nCompletedFiles, nRemainingFiles, bytesDoneAlready, dbTotalSize);
                        }
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
                    }
                }
                ObjUtil.Write_Trace("hypvrest.txt exists after loop. ");
                // Pauses four seconds after the result file appears, before reading it.
                System.Threading.Thread.Sleep(4000);
                System.Windows.Forms.Application.DoEvents();
                if (File.Exists(sDataFilePath + @"\hypvrest.txt"))
                {
                    // Clears this VM's byte counter before the result is read.
                    Util.DeleteFileEx(sDataFilePath + @"\HypervProgress.txt");
                    string strItem = string.Empty;
                    try
                    {
                        // A read failure leaves strItem empty, and the result is then treated as
                        // "Completed".
                        strItem = File.ReadAllText(sDataFilePath + @"\hypvrest.txt");
                    }
                    catch (Exception ex)
                    {
                        ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + ex.Message.ToString());
                    }
                    if (!string.IsNullOrEmpty(strItem))
                    {
                        ObjUtil.Write_Trace(sDataFilePath + @"\hypvrest.txt File content is: " + strItem);
                        // Keywords are matched case-insensitively in order: success, failed,
                        // cancelled, then anything else. Text containing both "success" and
                        // "failed" counts as success.
                        if (strItem.Trim().ToLower().Contains("success"))
                        {
                            bHyperVRestoreSuccess = true;
                            // On success, this VM's .vhdx and .avhdx sizes are added to
                            // hypvrstsizefile.txt, giving the base for the next VM. Example: a
                            // base of 10 GB plus a 5 GB VM stores 15 GB.
                            long dRestoredSize = 0;
                            string vmPath = string.Format(@"{0}\{1}_{2}", strBackupDirPath, Util.ConvertMachineNameForHyperVStatic(vmInfo.Name), vmInfo.VMID);
                            if (File.Exists(HyperVRestoreTotalSizeFile))
                            {
                                using (StreamReader reader1 = new StreamReader(HyperVRestoreTotalSizeFile))
                                {
                                    dRestoredSize = Convert.ToInt64(reader1.ReadLine());
                                    reader1.Close();
                                }
                            }
                            DirectoryInfo dinfo = new DirectoryInfo(vmPath);
                            foreach (FileInfo file in dinfo.GetFiles())
                            {
                                if (file.Name.EndsWith(".vhdx") || file.Name.EndsWith(".avhdx"))
                                {
                                    dRestoredSize = dRestoredSize + file.Length;
                                }
                            }

                            SecureFile.WriteAllText(HyperVRestoreTotalSizeFile, dRestoredSize.ToString());
                        }
                        else if (strItem.Trim().ToLower().Contains("failed"))
                        {
                            // The part after "::" carries the reason. "failed::turned on" gives
                            // the power-off message. "failed::other" sets nothing, so the error
                            // stays "" and the summary shows a failure with an empty reason. Text
                            // with no "::" gives the configuration error.
                            string[] statusFailureSplit = strItem.Trim().Split(new string[] { "::" }, StringSplitOptions.None);
                            if (statusFailureSplit.Count() > 1)
                            {
                                if (statusFailureSplit[1].Trim().ToLower() == "turned on")
                                {
                                    bHyperVRestoreSuccess = false;
                                    HyperVstrRestoreErrorMsg = vmInfo.Name + ": Restore could not be completed because the virtual machine was not powered off. Power off the virtual machine and try again.";
                                }
                            }
                            else
                            {
                                bHyperVRestoreSuccess = false;
                                HyperVstrRestoreErrorMsg = vmInfo.Name + ": Failed due to configuration error.";
                            }
                        }
                        else if (strItem.Trim().ToLower().Contains("cancelled"))
                        {
                            bHyperVRestoreSuccess = false;
                            HyperVstrRestoreErrorMsg = "Restore operation has been cancelled.";
                        }
                        else
                        {
                            bHyperVRestoreSuccess = false;
                            // Unrecognised text is recorded as "Completed", which the summary
                            // shows with the completed label rather than as a failure.
                            HyperVstrRestoreErrorMsg = "Completed";
                        }
                    }
                    else
                    {
                        ObjUtil.Write_Trace(sDataFilePath + @"\hypvrest.txt File content is null.");
                        // An empty result also counts as "Completed", with success left false.
                        HyperVstrRestoreErrorMsg = "Completed";
                    }
                }
                else
                {
                    ObjUtil.Write_Trace("hypvrest.txt does not exists1");
                }
            }
            catch (System.Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVRestoreViewModel.RestoreHyperV: " + ex.Message.ToString());
            }
            return bRetVal;
        }
        /// <summary>
        /// To update restore progress based on changes in log file
        /// </summary>
        private void CalculateHyperVRestoreProgress(Stopwatch swStopWatch, int nCompletedFiles, int nRemainingFiles, long bytesRestored, long dbTotalSize)
        {
            // Computes a whole-number percentage from the bytes restored and the total size, then
            // derives elapsed and remaining time and writes them, with the file counts, to the
            // progress panel. If the percentage cannot be computed, the method returns without
            // touching the panel.
            string strPerVal = string.Empty;
            TimeSpan ts1 = new TimeSpan(0);
            TimeSpan ts2 = new TimeSpan(0);
            try
            {
                // Integer percentage, for example 3 GB of 12 GB gives 25. A total of 0 throws
                // DivideByZeroException, which leaves strPerVal empty so the method returns.
                strPerVal = (bytesRestored * 100 / dbTotalSize).ToString();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
            }
            if (string.IsNullOrEmpty(strPerVal)) { return; }
            try
            {
                long dbTotalBytesTransferred = 0;
                int nPercentage = 0;
                try
                {
                    nPercentage = Convert.ToInt32(strPerVal);
                    // Capped at 100, since the byte count can pass the total size.
                    if (nPercentage > 100)
                    {
                        nPercentage = 100;
                    }
                }
                catch (Exception ex)
                {
                    ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateHyperVRestoreProgress - Percentage Value: " + ex.ToString());
                }
                try
                {
                    // Bytes are rebuilt from the rounded percentage. A total of 1000 at 25% gives
                    // 250, even if 257 bytes were actually done.
                    dbTotalBytesTransferred = (dbTotalSize * nPercentage) / 100;
                }
                catch
                { }
                //Calculate time left to complete restore
                ts1 = swStopWatch.Elapsed;
                // TimeSpan.Hours drops whole days, so a run longer than a day shows only the
                // remaining hours.
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts1.Hours, ts1.Minutes, ts1.Seconds);
                ts2 = TimeSpan.FromSeconds(Convert.ToDouble(CalculateEstimatedTime(dbTotalSize.ToString(), dbTotalBytesTransferred.ToString(), ts1)));
                string estTimeLeft = String.Format("{0:00}:{1:00}:{2:00}", ts2.Hours, ts2.Minutes, ts2.Seconds);
                try
                {
                    this.HypervRestoreProgressInstance.IsElapsedTimeVisible = true;
                    this.HypervRestoreProgressInstance.HeaderText = LocalizationUtility.GetLocalizationString("HYPERV_RESTORE_INPROGRESS");
                    this.HypervRestoreProgressInstance.ElapsedTime = elapsedTime;
                    this.HypervRestoreProgressInstance.ProgressPercent = nPercentage.ToString() + "%";
                    this.HypervRestoreProgressInstance.ProgressBarValue = nPercentage;
                    this.HypervRestoreProgressInstance.EstimatedTimeLeft = estTimeLeft;
                    // These counts are the values DoWork passed in when this VM started.
                    this.HypervRestoreProgressInstance.CompletedFiles = nCompletedFiles.ToString();
                    this.HypervRestoreProgressInstance.RemainingFiles = nRemainingFiles.ToString();
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error in AdvanceBackupInterface.CalculateHyperVRestoreProgress - CalculateProgress: " + ex.ToString());
            }
        }
        /// <summary>
        /// Estimates seconds left as elapsed ÷ done × remaining, even though the second argument is
        /// named as the left size. Example: 60 s with 250 of 1000 done gives 60 / 250 × 750 = 180
        /// s. Zero done throws, and the catch returns 0.
        /// </summary>
        private static decimal CalculateEstimatedTime(string strTotalSize, string strCompletedSize, TimeSpan ts1)
        {
            decimal timeLeft;
            timeLeft = decimal.Zero;
            try
            {
                long dTotalSize = 0, dLeftSize = 0;
                dTotalSize = Convert.ToInt64(strTotalSize);
                dLeftSize = Convert.ToInt64(strCompletedSize);
                timeLeft = Convert.ToDecimal(ts1.TotalSeconds) / Convert.ToDecimal(dLeftSize) * Convert.ToDecimal(dTotalSize - dLeftSize);

            }
            catch (Exception)
            {

            }
            return timeLeft;
        }

        /// <summary>
        /// One VM's outcome for the summary: its name, whether it succeeded and its error text.
        /// DoWork creates a new one for each VM, and only VMs whose ini was found are added to the
        /// list.
        /// </summary>
        private struct RestoreDetails
        {
            public string vmName;
            public bool bSuccess;
            public string sError;

        }
    }
}
