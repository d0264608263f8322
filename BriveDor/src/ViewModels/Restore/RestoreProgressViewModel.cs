/*
 * Backs the restore progress panel with bindable text and numbers filled from progress attribute
 * records. FillProgressDetails turns each record into title, percentage, bar value, current file,
 * time left and file counts. On its first qualifying call it starts a one-second
 * System.Timers.Timer whose ticks add a Stopwatch reading to StartMillisecond to show elapsed
 * time. FillVmwareRestoreProgress writes a similar record into the VMware restore view's own
 * progress model instead. A Windows Forms timer started by StartTimer cycles PreparingProgresValue
 * while a file list is prepared, and the stop command reads ProgressTitle to pick which service
 * handles it.
 */
using BriveDor.ViewModels.BaseViewModels;
using System;
using System.Diagnostics;

namespace BriveDor.ViewModels.Restore
{
    internal partial class RestoreProgressViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards the lazy creation in Instance so that two threads racing on the first read build
        /// only one object.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Milliseconds already elapsed before the local stopwatch started, taken from a record's
        /// H:M:S text; the elapsed display adds this offset to the stopwatch reading.
        /// </summary>
        public long StartMillisecond;

        private static RestoreProgressViewModel instance = null;
        private double preparingProgresValue = 0;
        private bool isStopButtonEnabled = true;
        /// <summary>
        /// Bound flag for the stop button; set true in the constructor and cleared on the shared
        /// instance when a disk-image stop is raised.
        /// </summary>
        private bool stopButtonContent = false;
        private string preparingFileListContent = string.Empty;
        private string elapsedTime = string.Empty;
        private string estimatedTimeLeft = string.Empty;
        private string completedFiles = string.Empty;
        private string remainingFiles = string.Empty;
        private string totalFiles = string.Empty;
        private bool isBackupPaused = false;
        private bool isProgressBarVisible = false;
        private double progressValue = 0.0;
        private string progressTitle = string.Empty;
        private string _fileInProgress = string.Empty;
        private string progressPercentage = string.Empty;
        /// <summary>
        /// Drives the preparing-list animation; a new one is built by each StartTimer call, and as
        /// a Windows Forms timer it ticks on the thread that created it.
        /// </summary>
        private System.Windows.Forms.Timer progressTimer;
        /// <summary>
        /// Raises Elapsed on a thread-pool thread once a second; its Enabled state is what
        /// FillProgressDetails checks to decide whether the elapsed clock still needs starting.
        /// </summary>
        private System.Timers.Timer elapsedProgressTimer;
        /// <summary>
        /// Returns one shared instance, created on first access with a double-checked lock; the
        /// constructor is public, so objects made with new are separate from this one.
        /// </summary>
        public static RestoreProgressViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new RestoreProgressViewModel();
                        }
                    }
                }
                return instance;
            }
        }
        public IDUserControlLib.ViewModels.Commands.RelayCommand StopProgressCommand { get; set; }

        public IDUserControlLib.ViewModels.Commands.RelayCommand PauseCommand { get; private set; }

        public IDUserControlLib.ViewModels.Commands.RelayCommand ExpandProgressCommand { get; private set; }

        /// <summary>
        /// Created in the constructor; FillVmwareRestoreProgress does not write here but to the
        /// VMware view's own VmwareRestoreProgressInstance.
        /// </summary>
        public ServerBackup.CommonControls.ServerBackupProgressViewModel VmwareRestoreProgressInstance { get; set; }

        public double PreparingProgresValue
        {
            get
            {
                return preparingProgresValue;
            }
            set
            {
                if (preparingProgresValue == value)
                { return; }
                preparingProgresValue = value;
                RaisePropertyChanged("PreparingProgresValue");
            }
        }

        public bool StopButtonContent
        {
            get
            {
                return stopButtonContent;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged, unlike the guarded
                // setters further down.
                stopButtonContent = value;
                RaisePropertyChanged("StopButtonContent");
            }
        }
        public bool IsStopButtonEnabled
        {
            get
            {
                return isStopButtonEnabled;
            }
            set
            {
                isStopButtonEnabled = value;
                RaisePropertyChanged("IsStopButtonEnabled");
            }
        }

        public string PreparingFileListContent
        {
            get
            {
                return preparingFileListContent;
            }
            set
            {
                preparingFileListContent = value;
                RaisePropertyChanged("PreparingFileListContent");
            }
        }

        public string ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
            set
            {
                if (elapsedTime == value)
                { return; }
                elapsedTime = value;
                RaisePropertyChanged("ElapsedTime");
            }
        }

        public string EstimatedTimeLeft
        {
            get
            {
                return estimatedTimeLeft;
            }
            set
            {
                if (estimatedTimeLeft == value)
                { return; }
                estimatedTimeLeft = value;
                RaisePropertyChanged("EstimatedTimeLeft");
            }
        }

        public string CompletedFiles
        {
            get
            {
                return completedFiles;
            }
            set
            {
                if (completedFiles == value)
                { return; }
                completedFiles = value;
                RaisePropertyChanged("CompletedFiles");
            }
        }

        public string RemainingFiles
        {
            get
            {
                return remainingFiles;
            }
            set
            {
                if (remainingFiles == value)
                { return; }
                remainingFiles = value;
                RaisePropertyChanged("RemainingFiles");
            }
        }

        public string TotalFiles
        {
            get
            {
                return totalFiles;
            }
            set
            {
                if (totalFiles == value)
                { return; }
                totalFiles = value;
                RaisePropertyChanged("TotalFiles");
            }
        }

        public bool IsBackupPaused
        {
            get
            {
                return isBackupPaused;
            }
            set
            {
                if (isBackupPaused == value)
                { return; }
                isBackupPaused = value;
                RaisePropertyChanged("IsBackupPaused");
            }
        }

        public bool IsProgressBarVisible
        {
            get
            {
                return isProgressBarVisible;
            }
            set
            {
                if (isProgressBarVisible != value)
                {
                    isProgressBarVisible = value;
                    RaisePropertyChanged("IsProgressBarVisible");
                }
            }
        }
        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }
            set
            {
                if (progressTitle == value)
                { return; }
                progressTitle = value;
                RaisePropertyChanged("ProgressTitle");
            }
        }

        public string FileInProgress
        {
            get
            {
                return _fileInProgress;
            }
            set
            {
                if (_fileInProgress == value)
                { return; }
                _fileInProgress = value;
                RaisePropertyChanged("FileInProgress");
            }
        }

        public string ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
            set
            {
                // The check compares the raw incoming text with the stored normalized text, so
                // "105%" differs from a stored "100%" and notifies again.
                if (progressPercentage == value)
                { return; }

                int percentValue;
                // Strips any percent sign and outer spaces and caps whole numbers at 100: "105%"
                // becomes "100%", " 40 " becomes "40%". Text that is not a whole number, such as
                // "12.5%", is stored unchanged. The value must not be null because Replace is
                // called on it.
                if (Int32.TryParse(value.Replace("%", "").Trim(), out percentValue))
                {
                    progressPercentage = Math.Min(percentValue, 100).ToString() + '%';
                }
                else
                {
                    progressPercentage = value;
                }
                RaisePropertyChanged("ProgressPercentage");
            }
        }

        public double ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                if (progressValue == value)
                { return; }
                progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }
        public RestoreProgressViewModel()
        {
            // Both commands report that they can always execute.
            StopProgressCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(o => { StopProgressCommandExecute(o); }, o => true);
            ExpandProgressCommand = new IDUserControlLib.ViewModels.Commands.RelayCommand(o => { ExpandProgressCommandExecute(o); }, o => true);
            StopButtonContent = true;
            // Built here so FillProgressDetails can read its Enabled state before any start; no
            // ticks arrive until StartElapsedTimeTimer starts it.
            elapsedProgressTimer = new System.Timers.Timer()
            {
                Interval = (1 * 1000) //1 second interval
            };
            elapsedProgressTimer.Elapsed += ElpasedProgressTimer_Tick;

            VmwareRestoreProgressInstance = new ServerBackup.CommonControls.ServerBackupProgressViewModel();
        }
        private void SetProgressBarGridVisible()
        {
            IsProgressBarVisible = true;

        }
        public void StopProgressCommandExecute(object o)
        {
            try
            {
                // Matches case-insensitively; a title built by FillProgressDetails from BackupType
                // "System image " or "Drive image " takes this branch and raises the disk-image
                // stop event, while any other title goes to the restore view's common grid.
                if (ProgressTitle.ToLowerInvariant().Contains("system image") || ProgressTitle.ToLowerInvariant().Contains("drive image"))
                {
                    // Sets the flag on the shared Instance, which is not necessarily this object.
                    Instance.StopButtonContent = false;
                    ViewModelServices.ViewModelService.Instance.RaiseDiskImageStopEvent();
                }
                else
                {
                    ViewModelServices.RestoreViewModelService.Instance.RestoreVM.RestoreCommonGrid.StopProgressCommandExecute(o);
                }
            }
            catch (Exception ex)
            { ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.StopProgressCommandExecute : " + ex.Message.ToString()); }
        }
        public void ExpandProgressCommandExecute(object o)
        {
            try
            {
                // The command parameter's text must parse as a Boolean such as "True" or "false";
                // a null parameter or other text throws and is only logged.
                ViewModelServices.RestoreViewModelService.Instance.RaiseExpandProgress(bool.Parse(o.ToString()));
            }
            catch (Exception exp)
            {
                ObjUtil.Write_UITrace("Error in ProgressViewModel.ExpandProgressCommandExecute : " + exp.Message.ToString());
            }
        }
        /// <summary>
        /// Records described as MSG_PREP_FILE_LIST, and records whose backup set name contains none
        /// of the listed markers, change nothing. A retry record instead hides the bar and shows
        /// the localized retry text, falling back to the raw key when the lookup is empty. Any
        /// parse or null failure is logged and skips the remaining updates for that record.
        /// </summary>
        internal void FillProgressDetails(ViewModels.Utility.AttributeDetails fAttributes, string BackupSetName, string BackupType)
        {
            try
            {
                if (fAttributes.fDesc == "MSG_RETRYING")
                {
                    IsProgressBarVisible = false;
                    string _Desc = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString(fAttributes.fDesc);
                    if (string.IsNullOrEmpty(_Desc))
                    {
                        _Desc = fAttributes.fDesc;
                    }
                    PreparingFileListContent = _Desc;
                }
                else if (fAttributes.fDesc != "MSG_PREP_FILE_LIST" && (fAttributes.fBackUpsetName.Contains("Default") || fAttributes.fBackUpsetName.Contains("Local") ||
                fAttributes.fBackUpsetName.Contains("Express") || fAttributes.fBackUpsetName.Contains("_Trash") ||
                fAttributes.fBackUpsetName.Contains("_Snapshot") || fAttributes.fBackUpsetName.Contains("IDSQLServerBkset") ||
                 fAttributes.fBackUpsetName.Contains("IDSystemstateBkset") || fAttributes.fBackUpsetName.Contains(IDComponent.Utility.Constants.DISKIMG_BKPSET) ||
                fAttributes.fBackUpsetName.Contains("IDHyperVBkset") || fAttributes.fBackUpsetName.Contains(IDComponent.Utility.Constants.EXCH_BRICK_BKPSET) ||
                fAttributes.fBackUpsetName.Contains(IDComponent.Utility.Constants.OFFICE365_BKPSET) || fAttributes.fBackUpsetName.Contains(IDComponent.Utility.Constants.VMWARE_BKPSET)))
                {
                    SetProgressBarGridVisible();
                    // The clock is seeded and started only while the timer is not running, so
                    // later records do not reset it; StopElapsedTimer has to run before a new
                    // restore can reseed it.
                    if (!elapsedProgressTimer.Enabled)
                    {
                        // An empty elapsed value leaves StartMillisecond as it was from the
                        // previous seeding.
                        if (!string.IsNullOrEmpty(fAttributes.FileTotalElapse))
                        {
                            // Expects at least three colon-separated whole numbers read as hours,
                            // minutes and seconds: "01:02:03" gives 3,600,000 + 120,000 + 3,000 =
                            // 3,723,000 ms. Fewer parts or non-numeric text throws, and the rest
                            // of this record is skipped.
                            string[] str = fAttributes.FileTotalElapse.Split(':');
                            long secondstime = 0;
                            secondstime = (long.Parse(str[0]) * 60 * 60 * 1000) + (long.Parse(str[1]) * 60 * 1000) + (long.Parse(str[2]) * 1000);
                            StartMillisecond = secondstime;
                        }
                        StartElapsedTimeTimer();
                    }


                    ProgressTitle = BackupType + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("LBL_RESTORE_IN_PROGRESS");
                    // A percentage of "45.5" shows as "45.5%" because the setter only normalizes
                    // whole numbers, while the bar gets 45.5; "120" shows "100%" but the bar value
                    // stays 120.
                    ProgressPercentage = (string.IsNullOrEmpty(fAttributes.FileTotalPercentage)) ? "" : (fAttributes.FileTotalPercentage + '%');
                    ProgressValue = string.IsNullOrEmpty(fAttributes.FileTotalPercentage) ? 0.0 : double.Parse(fAttributes.FileTotalPercentage);
                    // Mirrors the bar value into the shared ViewModelService so other views can
                    // read it.
                    ViewModelServices.ViewModelService.Instance.RestoreProgressValue = ProgressValue;
                    // Forward slashes become backslashes before formatting; the size is appended
                    // in brackets only when the record has one.
                    string windowsFileName = fAttributes.FileName.Replace("/", "\\");
                    FileInProgress = ViewModels.Utility.ViewModelUtility.FormatFileName(windowsFileName) + ((string.IsNullOrEmpty(fAttributes.FileSize)) ? string.Empty : (" [" + fAttributes.FileSize + "]"));
                    EstimatedTimeLeft = fAttributes.FileTotalLeft;
                    // Compares the exact text including the trailing space, as BackupType is
                    // prefixed straight onto the title; image restores keep whatever file counts
                    // were shown before.
                    if (BackupType != "System image " && BackupType != "Drive image ")
                    {
                        TotalFiles = fAttributes.FileCompletedSize + IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_OUT_OF") + fAttributes.TotalFileSize;
                        CompletedFiles = fAttributes.FileBackedupFilesCount.ToString() + " (" + fAttributes.FileCompletedSize + ")";
                        RemainingFiles = fAttributes.FileRemainingFilesCount.ToString() + " (" + fAttributes.FileRemainingSize + ")";
                    }
                }
            }
            catch (Exception exp)
            { ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.FillProgressDetails: " + exp.Message.ToString()); }
        }

        /// <summary>
        /// Fills the progress model reached through VMWareViewModel.Instance.VMwareRestoreVM, using
        /// defaults where the record is empty: "0%" and a zero bar for no percentage,
        /// "Calculating..." for no time left. An empty elapsed time or file name leaves the earlier
        /// value shown. A percentage that is not a whole number throws at int.Parse and is logged,
        /// leaving the later fields from the previous record.
        /// </summary>
        internal void FillVmwareRestoreProgress(ViewModels.Utility.AttributeDetails fAttributes)
        {
            try
            {
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.HeaderText = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("VMWARE_ONL_RES_PRGS");

                if (!string.IsNullOrEmpty(fAttributes.FileTotalElapse))
                {
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.ElapsedTime = fAttributes.FileTotalElapse;
                }
                if (!string.IsNullOrEmpty(fAttributes.FileTotalPercentage))
                {
                    int percent = int.Parse(fAttributes.FileTotalPercentage);
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.ProgressPercent = percent.ToString() + '%';
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.ProgressBarValue = percent;
                }
                else
                {
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.ProgressPercent = "0%";
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.ProgressBarValue = 0;
                }

                if (!string.IsNullOrEmpty(fAttributes.FileTotalLeft))
                {
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.EstimatedTimeLeft = fAttributes.FileTotalLeft;
                }
                else
                {
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.EstimatedTimeLeft = "Calculating...";
                }


                // The count always appears and the size only when present, so 12 files and "3 MB"
                // give "12 (3 MB)".
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.CompletedFiles = fAttributes.FileBackedupFilesCount.ToString() + ((string.IsNullOrEmpty(fAttributes.FileCompletedSize)) ? string.Empty : (" (" + fAttributes.FileCompletedSize + ")"));

                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.RemainingFiles = fAttributes.FileRemainingFilesCount.ToString() + ((string.IsNullOrEmpty(fAttributes.FileRemainingSize)) ? string.Empty : (" (" + fAttributes.FileRemainingSize + ")"));

                if (!string.IsNullOrEmpty(fAttributes.FileName))
                {
                    var windowsFileName = fAttributes.FileName.Replace("/", "\\");
                    ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.FileName = ViewModels.Utility.ViewModelUtility.FormatFileName(windowsFileName);
                }
                // Every call makes all detail sections visible and marks the model as not showing
                // backup progress.
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsProgressPercentVisible = true;
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsElapsedTimeVisible = true;
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsEstimatedTimeLeftVisible = true;
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsCompletedRemainingFilesVisible = true;
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsRemainingFilesVisible = true;
                ViewModels.ServerBackup.VMWare.VMWareViewModel.Instance.VMwareRestoreVM.VmwareRestoreProgressInstance.IsBackupProgress = false;
            }
            catch (Exception exp)
            { ObjUtil.Write_UITrace("Error in RestoreViewModel.FillVmwareRestoreProgress: " + exp.Message.ToString()); }
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Adds one per tick and wraps once the value reaches 100, so at one tick a second
                // the bar climbs from 0 to 99 over about 100 seconds and starts again.
                double switchValue = PreparingProgresValue + 1;
                PreparingProgresValue = switchValue;
                if (PreparingProgresValue >= 100)
                {
                    PreparingProgresValue = 0;
                }
            }
            catch (Exception exp)
            { ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.ProgressTimer_Tick: " + exp.Message.ToString()); }
        }

        /// <summary>
        /// Runs on a thread-pool thread, where System.Timers.Timer raises Elapsed, and sets
        /// ElapsedTime from that thread.
        /// </summary>
        private void ElpasedProgressTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Elapsed time is the seeded offset plus the stopwatch reading: 3,723,000 ms plus
                // 5,000 measured shows "01:02:08". Hours come from the floored TotalHours, so they
                // pass 24 instead of wrapping: 26.5 hours shows "26:30:00".
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(StartMillisecond + Elapsed_Stopwatch.ElapsedMilliseconds);
                ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", Convert.ToInt32(Math.Floor(timeSpan.TotalHours)), timeSpan.Minutes, timeSpan.Seconds);
            }
            catch (Exception exp)
            { ObjUtil.Write_Trace("Error in ProgressViewModel.BackupTimer_Elapsed" + exp.Message); }
        }
        public void StartTimer()
        {
            try
            {
                // Each call builds a new timer, attaches the tick handler to it and restarts the
                // bar from zero.
                progressTimer = new System.Windows.Forms.Timer()
                {
                    Interval = (1 * 1000) //1 second interval
                };
                progressTimer.Tick += new EventHandler(ProgressTimer_Tick);
                progressTimer.Enabled = true;
                PreparingProgresValue = 0;
            }
            catch (Exception exp)
            {
                ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.StartTimer: " + exp.Message.ToString());
            }
        }

        public void StopTimer()
        {
            try
            {
                // If StartTimer has not run, progressTimer is null; the resulting exception is
                // swallowed without logging and the value is not reset.
                progressTimer.Enabled = false;
                PreparingProgresValue = 0;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Measures time since the last StartElapsedTimeTimer call and is replaced by a new
        /// instance on each start.
        /// </summary>
        public System.Diagnostics.Stopwatch Elapsed_Stopwatch;
        public void StartElapsedTimeTimer()
        {
            try
            {
                if (elapsedProgressTimer == null)
                {
                    elapsedProgressTimer = new System.Timers.Timer()
                    {
                        Interval = (1 * 1000) //1 second interval
                    };
                    elapsedProgressTimer.Elapsed += ElpasedProgressTimer_Tick;
                }
                // A fresh stopwatch per start means elapsed time restarts from StartMillisecond,
                // which should be set first, as FillProgressDetails does.
                Elapsed_Stopwatch = new System.Diagnostics.Stopwatch();
                Elapsed_Stopwatch.Reset();
                Elapsed_Stopwatch.Start();
                elapsedProgressTimer.Start();
                // The display stays blank until the first tick, one second later.
                ElapsedTime = "";
            }
            catch (Exception exp)
            {
                ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.StartElapsedTimeTimer: " + exp.Message.ToString());
            }
        }

        public void StopElapsedTimer()
        {
            try
            {
                // Stopping clears Enabled, which lets the next FillProgressDetails record reseed
                // and restart the clock.
                elapsedProgressTimer.Stop();
                ElapsedTime = "";
            }
            catch (Exception exp){ ObjUtil.Write_UITrace("Error in RestoreProgressViewModel.StopElapsedTimer : " + exp.Message.ToString()); }
        }
    }
}
