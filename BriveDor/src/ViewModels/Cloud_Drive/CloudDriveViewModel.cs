using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BriveDor.Views.UserControls.Cloud_Drive;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using Sync;

namespace BriveDor.ViewModels.Cloud_Drive
{
    /// <summary>
    /// View model of the cloud drive page: shows the local sync folder, opens it, and moves it to
    /// a folder the user picks (the files are moved with progress, then the new place is saved in
    /// the sync configuration that the tray and the sync engine read).
    /// </summary>
    public class CloudDriveViewModel : BaseViewModels.BaseViewModel
    {
        public delegate void StartSyncFolderMoveHandler();

        /// <summary>Raised when a new place was chosen: the view opens the progress window, which starts the move.</summary>
        public event StartSyncFolderMoveHandler StartSyncFolderMoveEvent;

        /// <summary>Closes the progress window when the move ends.</summary>
        public Action CloseAction { get; set; }

        public BackgroundWorker bgMoveSyncFolderWorkerCopy;
        public string newLocation;

        private readonly CloudDriveControl view;
        private string syncLocation;
        private string quota;
        private int progressValue;

        public RelayCommand GoToMyCloudDriveFolderCommand { get; private set; }
        public RelayCommand MoveSyncFolderCommand { get; private set; }

        public CloudDriveViewModel(CloudDriveControl view)
        {
            this.view = view;
            bgMoveSyncFolderWorkerCopy = new BackgroundWorker { WorkerReportsProgress = true };
            bgMoveSyncFolderWorkerCopy.DoWork += (s, e) => MoveSyncFolder((string)e.Argument);
            bgMoveSyncFolderWorkerCopy.ProgressChanged += (s, e) => ProgressValue = e.ProgressPercentage;
            bgMoveSyncFolderWorkerCopy.RunWorkerCompleted += MoveSyncFolderCompleted;
            GoToMyCloudDriveFolderCommand = new RelayCommand(o => System.Diagnostics.Process.Start(SyncLocation));
            MoveSyncFolderCommand = new RelayCommand(o => ChooseNewLocation());
            SyncLocation = PathEngine.GetBriveDorSyncExplorerPath(ConfigFile, SignedInUserName);
            // The sync account's used and total space, asked of the engine off the UI thread.
            System.Threading.Tasks.Task.Run(() => Quota = new CloudDriveQuota().SetQuota());
        }

        public string SyncLocation { get { return syncLocation; } set { syncLocation = value; RaisePropertyChanged("SyncLocation"); } }
        public string Quota { get { return quota; } set { quota = value; RaisePropertyChanged("Quota"); } }
        public int ProgressValue { get { return progressValue; } set { progressValue = value; RaisePropertyChanged("ProgressValue"); } }

        private string ConfigFile { get { return PathEngine.GetSyncConfigFullFilePath(SignedInUserName); } }

        private void ChooseNewLocation()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                string target = Path.Combine(dialog.SelectedPath, Path.GetFileName(SyncLocation.TrimEnd(Path.DirectorySeparatorChar, '\\')));
                // The sync folder can't move into itself, nor onto a folder that already exists.
                if (target.StartsWith(SyncLocation, StringComparison.OrdinalIgnoreCase) || Directory.Exists(target))
                    return;
                newLocation = target;
                view.IsEnabled = false;
                StartSyncFolderMoveEvent?.Invoke();
                view.IsEnabled = true;
            }
        }

        /// <summary>Moves every file of the sync folder to the new place, reporting progress by file count.</summary>
        private void MoveSyncFolder(string target)
        {
            string source = SyncLocation;
            string[] files = Directory.Exists(source) ? Directory.GetFiles(source, "*", SearchOption.AllDirectories) : new string[0];
            Directory.CreateDirectory(target);
            foreach (string dir in Directory.Exists(source) ? Directory.GetDirectories(source, "*", SearchOption.AllDirectories) : new string[0])
                Directory.CreateDirectory(Path.Combine(target, dir.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar)));
            for (int i = 0; i < files.Length; i++)
            {
                File.Move(files[i], Path.Combine(target, files[i].Substring(source.Length).TrimStart(Path.DirectorySeparatorChar)));
                bgMoveSyncFolderWorkerCopy.ReportProgress((i + 1) * 100 / files.Length);
            }
            if (Directory.Exists(source) && !Directory.EnumerateFileSystemEntries(source, "*", SearchOption.AllDirectories).Any(File.Exists))
                Directory.Delete(source, true);
            UserSettingsReaderWriter.SetConfigurationValue(ConfigFile, ConfigurationKey.SyncExplorerPath, target);
        }

        private void MoveSyncFolderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                ObjUtil.Write_UITrace("Error in CloudDriveViewModel.MoveSyncFolder : " + e.Error.Message);
            else
                SyncLocation = newLocation;
            CloseAction?.Invoke();
        }
    }
}
