/*
 * Drives a backup progress panel: its properties raise change notifications so a bound view can
 * show the percent, file counts, times and header text, and two commands send the stop and pause
 * buttons to methods here. Stopping clears the backup flags on the shared view-model services,
 * raises their stop event and sends a stop command for the current user through the TCP client
 * wrapper. Pausing flips IsBackupPaused, swaps the localized in-progress and paused wording inside
 * HeaderText, and copies the new state into the same services. CheckIfPausedBackup instead reads
 * the paused state from a stored profile value. ProgressReset puts back the zero defaults that the
 * constructor sets, so one panel can be reused for a new run.
 */
using System;
using System.Diagnostics;
using IDComponent.TCP;
using IxteZo.DiskImage;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using System.Timers;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using System.Threading;

namespace BriveDor.ViewModels.ServerBackup.CommonControls
{
    public class ServerBackupProgressViewModel : BaseViewModel
    {
        private static readonly object padlock = new object();
        static ServerBackupProgressViewModel instance = null;

        /// <summary>
        /// Check whether the data is yet to cached while recieving the progress response
        /// </summary>
        bool islocalprogress = false;

        /// <summary>
        /// Event will be raised to update the properties of the progress views
        /// </summary>
        public event Action<bool> configureControls;

        System.Timers.Timer backupElapsed_Timer;
        Stopwatch backupElapsed_Stopwatch;

        ProgressResponse cachedresponse;
        bool bcachedresponserecieved = false;
        bool bPauseBackup = false;
        public long StartMillisecond;
        /// <summary>
        /// Both commands pass a can-execute callback that always returns true, so the command never
        /// disables the bound buttons.
        /// </summary>
        public RelayCommand StopProgressCommand { get; set; }
        public RelayCommand PauseCommand { get; set; }

        string SCH_TERM_FILE = string.Empty;

        /// <summary>
        /// Like most setters here, this one raises the change notification on every write, even
        /// when the value is unchanged; IsPauseVisible is the one exception.
        /// </summary>
        private int progressBarValue;
        public int ProgressBarValue
        {
            get
            {
                return progressBarValue;
            }
            set
            {
                progressBarValue = value;
                RaisePropertyChanged("ProgressBarValue");
            }
        }

        private string elapsedTime;
        public string ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
            set
            {
                elapsedTime = value;
                RaisePropertyChanged("ElapsedTime");
            }
        }

        private string estimatedTimeLeft;
        public string EstimatedTimeLeft
        {
            get
            {
                return estimatedTimeLeft;
            }
            set
            {
                estimatedTimeLeft = value;
                RaisePropertyChanged("EstimatedTimeLeft");
            }
        }

        private bool isEstimatedTimeLeftVisible;
        public bool IsEstimatedTimeLeftVisible
        {
            get
            {
                return isEstimatedTimeLeftVisible;
            }
            set
            {
                isEstimatedTimeLeftVisible = value;
                RaisePropertyChanged("IsEstimatedTimeLeftVisible");
            }
        }

        /// <summary>
        /// The file counts are kept as text and start at "0", so the bound view shows zero before
        /// the first progress update arrives.
        /// </summary>
        private string completedFiles = "0";
        public string CompletedFiles
        {
            get
            {
                return completedFiles;
            }
            set
            {
                completedFiles = value;
                RaisePropertyChanged("CompletedFiles");
            }
        }

        private bool isCompletedRemainingFilesVisible = true;
        public bool IsCompletedRemainingFilesVisible
        {
            get
            {
                return isCompletedRemainingFilesVisible;
            }
            set
            {
                isCompletedRemainingFilesVisible = value;
                RaisePropertyChanged("IsCompletedRemainingFilesVisible");
            }
        }

        private string remainingFiles = "0";
        public string RemainingFiles
        {
            get
            {
                return remainingFiles;
            }
            set
            {
                remainingFiles = value;
                RaisePropertyChanged("RemainingFiles");
            }
        }

        bool _isPauseVisible = false;
        public bool IsPauseVisible
        {
            get { return _isPauseVisible; }
            set
            {
                // Writing the current value again returns here, so it raises no notification and
                // does not reset IsBackupPaused.
                if (IsPauseVisible == value) return;
                if (value == true) //Reset "IsBackupPaused" to false since pause button is made visible again
                    IsBackupPaused = false;
                // Stores the new value and passes the property name for its change notification;
                // the paused flag has already been reset by then when the button is being shown.
                SetProperty(ref _isPauseVisible, value, nameof(IsPauseVisible));
            }
        }

        private bool isElapsedTimeVisible;
        public bool IsElapsedTimeVisible
        {
            get
            {
                return isElapsedTimeVisible;
            }
            set
            {
                isElapsedTimeVisible = value;
                RaisePropertyChanged("IsElapsedTimeVisible");
            }
        }

        private bool isRemainingFilesVisible;
        public bool IsRemainingFilesVisible
        {
            get
            {
                return isRemainingFilesVisible;
            }
            set
            {
                isRemainingFilesVisible = value;
                RaisePropertyChanged("IsRemainingFilesVisible");
            }
        }

        private string progressPercent;
        public string ProgressPercent
        {
            get
            {
                return progressPercent;
            }
            set
            {
                progressPercent = value;
                RaisePropertyChanged("ProgressPercent");
            }
        }

        private bool isProgressPercentVisible;
        public bool IsProgressPercentVisible
        {
            get
            {
                return isProgressPercentVisible;
            }
            set
            {
                isProgressPercentVisible = value;
                RaisePropertyChanged("IsProgressPercentVisible");
            }
        }

        private string headerText;
        public string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                headerText = value;
                RaisePropertyChanged("HeaderText");
            }
        }

        private bool showConnecting;
        public bool ShowConnecting
        {
            get
            {
                return showConnecting;
            }
            set
            {
                showConnecting = value;
                RaisePropertyChanged("ShowConnecting");
            }
        }


        private bool isBackupProgress;
        public bool IsBackupProgress
        {
            get
            {
                return isBackupProgress;
            }
            set
            {
                isBackupProgress = value;
                RaisePropertyChanged("IsBackupProgress");
            }
        }

        /// <summary>
        /// Written by PauseCommandExecute, CheckIfPausedBackup and the IsPauseVisible setter; each
        /// write raises a notification.
        /// </summary>
        bool isBackupPaused;
        public bool IsBackupPaused
        {
            get { return isBackupPaused; }
            set
            {
                isBackupPaused = value;
                RaisePropertyChanged("IsBackupPaused");
            }
        }

        string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// HeaderText is not set here and stays null until ProgressReset or another caller assigns
        /// it, which matters for the string replacement in PauseCommandExecute.
        /// </summary>
        public ServerBackupProgressViewModel()
        {
            StopProgressCommand = new RelayCommand(o =>
            {
                StopProgressCommandExecute(o);
            }, o =>
            {
                return true;
            });

            PauseCommand = new RelayCommand(o =>
            {
                PauseCommandExecute(o);
            }, o =>
            {
                return true;
            });

            IsEstimatedTimeLeftVisible = true;
            IsRemainingFilesVisible = true;
            IsProgressPercentVisible = true;

            backupElapsed_Stopwatch = new Stopwatch();
            backupElapsed_Timer = new System.Timers.Timer();
            backupElapsed_Timer.Interval = 1000;
            IsBackupPaused = false;

            ProgressBarValue = 0;
            ProgressPercent = "0%";
            EstimatedTimeLeft = "00:00:00";
            CompletedFiles = "0";
            RemainingFiles = "0";
            ElapsedTime = "00:00:00";
            IsBackupProgress = true;
        }

        /// <summary>
        /// ShowConnecting is turned on before the stop is sent, so the view can show a waiting
        /// state; nothing in this method turns it off again.
        /// </summary>
        public void StopProgressCommandExecute(object o)
        {
            try
            {
                ShowConnecting = true;
                StopBackup();
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupProgressViewModel.StopProgressCommandExecute : " + e.Message.ToString());
            }
        }


        /// <summary>
        /// The local flags are cleared and the stop event is raised before the TCP message is sent.
        /// If SendMessage throws, the services already report that no backup is running, and the
        /// exception is only logged.
        /// </summary>
        public void StopBackup()
        {
            try
            {
                ViewModelService.Instance.IsBackupInProgress = false;
                BackupViewModelService.Instance.IsDataBackingUp = false;
                BackupViewModelService.Instance.RaiseStopBackup();


                TCPClientWrapper.Instance.SendMessage(new BkpRestStopCommand(CurrentUserData.Username, true,"1"));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupProgressViewModel.StopBackup : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// val becomes IsBackupProgress. Setting IsPauseVisible to false hides the pause button
        /// but, because of that setter's early return, leaves IsBackupPaused unchanged.
        /// </summary>
        public void ProgressReset(bool val)
        {
            ProgressBarValue = 0;
            ProgressPercent = "0%";
            EstimatedTimeLeft = "00:00:00";
            CompletedFiles = "0";
            RemainingFiles = "0";
            ElapsedTime = "00:00:00";
            HeaderText = "";
            IsBackupProgress = val;
            IsPauseVisible = false;
        }

        /// <summary>
        /// To Handle the pause and reusme operation
        /// </summary>
        /// <param name="o"></param>
        public void PauseCommandExecute(object o)
        {
            try
            {
                // A bool argument makes the final state equal to that argument. For example,
                // o=true while not paused: the check fails, IsBackupPaused is set to false, and
                // the toggle below makes it true. If o already equals the current state, the
                // method returns with nothing changed.
                if (o is bool)
                {
                    if ((bool)o == IsBackupPaused)
                        return;
                    else
                        IsBackupPaused = !(bool)o;
                }
                // Any argument that is not a bool, such as a null command parameter from a plain
                // button, simply inverts the current state.
                IsBackupPaused = !IsBackupPaused;
                string paused = LocalizationUtility.GetLocalizationString("MSG_PROGRESS_PAUSED");
                string progress = LocalizationUtility.GetLocalizationString("MSG_PROGRESS_IN_PROGRESS");
                if (IsBackupPaused)
                {
                    // Replace only changes the header if it contains the exact localized
                    // in-progress text; otherwise the header stays the same. If HeaderText is
                    // still null, Replace throws and the catch logs it. In that case
                    // IsBackupPaused has already flipped, but the service flags below are not
                    // updated.
                    HeaderText = HeaderText.Replace(progress, paused);
                    // The two service flags are set to opposite values: paused gives
                    // IsBackupPauseResume false and IsBackupPauseClicked true, and resume reverses
                    // both.
                    BackupViewModelService.Instance.IsBackupPauseResume = false;
                    ViewModelService.Instance.IsBackupPauseClicked = true;
                }
                else
                {
                    HeaderText = HeaderText.Replace(paused, progress);
                    BackupViewModelService.Instance.IsBackupPauseResume = true;
                    ViewModelService.Instance.IsBackupPauseClicked = false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ProgressViewModel.PauseCommandExecute : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// This method is used to Check if the logged in user has paused the backup either from the another window with the same account or the same window.
        /// </summary>
        public void CheckIfPausedBackup()
        {
            try
            {
                string sUsername = string.Empty;               
                ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUsername);
                string sIsbackupPaused = string.Empty;
                // Reads the PAUSEBACKUP_SCH value from the profile under the application path, not
                // the log path used by the line above.
                ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref sIsbackupPaused);
                // Only the exact string "1" counts as paused. An empty, missing or any other value
                // clears the flag. If the read throws, IsBackupPaused keeps its previous value.
                if (sIsbackupPaused == "1")
                    IsBackupPaused = true;
                else
                    IsBackupPaused = false;
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("Error in ProgressViewModel.CheckIfPausedBackup : " + e.Message.ToString());
            }
        }
    }

}
