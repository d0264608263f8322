using System;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.Views.Windows;
using IDUserControlLib.ViewModels.FolderSelection;

namespace BriveDor.ViewModels.Backup
{
    /// <summary>
    /// Fills the drive browse window's tree with the drives a backup location can be on and
    /// shows the drive chosen before. With no such drive the window closes unconfirmed.
    /// </summary>
    public class DriveBrowseViewModel : BaseViewModel
    {
        public delegate void DriveBrowseWindowOpenHandler(bool status);
        public delegate void DriveTreeItemModificationHandler();

        public event DriveBrowseWindowOpenHandler DriveBrowseWindowCloseReceived;
        public event DriveTreeItemModificationHandler DriveTreeItemModificationReceived;

        private readonly DriveBrowseWindow window;

        public DriveBrowseViewModel(string previousSelectedDrive, DriveBrowseWindow window, bool isEntireMachineBackup, bool isShowFixedDrivesExceptOSDrive)
        {
            this.window = window;
            window.Loaded += (s, e) => LoadDrives(previousSelectedDrive, isEntireMachineBackup, isShowFixedDrivesExceptOSDrive);
        }

        /// <summary>
        /// Ready drives go in; an entire-machine backup or the fixed-drives option keeps fixed
        /// drives only, and the option also leaves out the drive Windows runs from.
        /// </summary>
        private void LoadDrives(string previousSelectedDrive, bool isEntireMachineBackup, bool isShowFixedDrivesExceptOSDrive)
        {
            string osDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? string.Empty;
            var drives = DriveInfo.GetDrives().Where(d => d.IsReady
                && (!(isEntireMachineBackup || isShowFixedDrivesExceptOSDrive) || d.DriveType == DriveType.Fixed)
                && !(isShowFixedDrivesExceptOSDrive && string.Equals(d.Name, osDrive, StringComparison.OrdinalIgnoreCase))).ToList();
            if (drives.Count == 0)
            {
                DriveBrowseWindowCloseReceived?.Invoke(false);
                return;
            }
            foreach (DriveInfo drive in drives)
            {
                window.root.AddChildNode(new DirectoryNodeViewModel(drive.Name, drive.Name, DirectoryNodeType.Drive, window.root));
            }
            window.root.IsExpanded = true;
            DriveTreeItemModificationReceived?.Invoke();
            if (!string.IsNullOrEmpty(previousSelectedDrive))
            {
                window.FocusItem(previousSelectedDrive);
            }
        }
    }
}
