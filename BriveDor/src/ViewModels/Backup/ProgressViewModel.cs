using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.TCP;
using IDComponent.TCP;
using IDComponent.Utility;
using System;
using System.Diagnostics;

namespace BriveDor.ViewModels.Backup
{
    /// <summary>
    /// Singleton view model for the backup progress panel (ProgressBarControl, MinimzedProgressControl):
    /// percentage, elapsed time, pause state and stop of the running interactive backup.
    /// </summary>
    internal class ProgressViewModel : BaseViewModel
    {
        private static readonly Lazy<ProgressViewModel> instance = new Lazy<ProgressViewModel>(() => new ProgressViewModel());
        private readonly System.Timers.Timer elapsedTimer = new System.Timers.Timer(1000);
        private readonly Stopwatch elapsedStopwatch = new Stopwatch();
        private string progressPercentage = string.Empty;
        private double progressValue;
        private bool isProgressBarVisible;
        private bool isBackupPaused;
        private string elapsedTime = string.Empty;

        public static ProgressViewModel Instance => instance.Value;

        private ProgressViewModel()
        {
            elapsedTimer.Elapsed += (s, e) =>
            {
                TimeSpan t = elapsedStopwatch.Elapsed;
                ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)Math.Floor(t.TotalHours), t.Minutes, t.Seconds);
            };
        }

        /// <summary>Percentage text of the last progress message; empty until one arrives.</summary>
        public string ProgressPercentage
        {
            get { return progressPercentage; }
            set { SetProperty(ref progressPercentage, value); }
        }

        public double ProgressValue
        {
            get { return progressValue; }
            set { SetProperty(ref progressValue, value); }
        }

        public bool IsProgressBarVisible
        {
            get { return isProgressBarVisible; }
            set { SetProperty(ref isProgressBarVisible, value); }
        }

        public bool IsBackupPaused
        {
            get { return isBackupPaused; }
            set { SetProperty(ref isBackupPaused, value); }
        }

        public string ElapsedTime
        {
            get { return elapsedTime; }
            set { SetProperty(ref elapsedTime, value); }
        }

        /// <summary>Starts the elapsed-time clock of a new run and clears the previous run's figures.</summary>
        public void StartTimer()
        {
            ProgressPercentage = string.Empty;
            ProgressValue = 0;
            IsBackupPaused = false;
            ElapsedTime = string.Empty;
            elapsedStopwatch.Restart();
            elapsedTimer.Start();
        }

        /// <summary>A backup progress message of the service (BackupViewModel hands it on): the panel shows its percentage.</summary>
        public void ProgressReceived(ProgressResponse response)
        {
            var details = BriveDor.ViewModels.Utility.ProgressParser.GetAttributeDetailsFromXml(response.Contents.Split(new[] { "::" }, StringSplitOptions.None), "backup");
            if (details == null || string.IsNullOrEmpty(details.FileTotalPercentage))
                return;
            ProgressPercentage = details.FileTotalPercentage + "%";
            ProgressValue = double.Parse(details.FileTotalPercentage, System.Globalization.CultureInfo.InvariantCulture);
            IsProgressBarVisible = true;
        }

        /// <summary>The service reports the backup paused (true) or resumed (false): the clock stops or goes on.</summary>
        public void PauseCommandExecute(bool paused)
        {
            IsBackupPaused = paused;
            if (paused)
                elapsedStopwatch.Stop();
            else
                elapsedStopwatch.Start();
        }

        /// <summary>
        /// Stops the running backup: the signed-in user's backup terminate file is set to "3" (as
        /// BackupGridViewModel's StopBackupTransfer does) and the service is told to stop it.
        /// </summary>
        public void StopProgressCommandExecute(object o)
        {
            try
            {
                string appPath = Util.GetAppDataPath();
                string userName = SignedInUserName;
                ObjUtil.WriteintoUTF8file(appPath, "backup_term_" + userName + ".txt", "3", true);
                TCPClientOperations.Instance.SendMessage(new BkpRestStopCommand(userName, true, "1"));
                elapsedTimer.Stop();
                elapsedStopwatch.Stop();
                IsProgressBarVisible = false;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ProgressViewModel.StopProgressCommandExecute: " + ex.Message);
            }
        }
    }
}
