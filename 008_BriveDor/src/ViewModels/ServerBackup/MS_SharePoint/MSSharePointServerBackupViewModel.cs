using System;
using System.Collections.ObjectModel;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using SharepointLib;

namespace BriveDor.ViewModels.ServerBackup.MS_SharePoint
{
    /// <summary>The SharePoint backup tab: the farm's web applications and sites, and where the backup goes.</summary>
    public class MSSharePointServerBackupViewModel : BaseViewModels.BaseViewModel
    {
        private ObservableCollection<MSSharePointModel> sharePointWebsites = new ObservableCollection<MSSharePointModel>();

        /// <summary>True collapses the left columns of the backup grid.</summary>
        public event Action<bool> ChangeLeftGridSize;

        public bool IsLocalBackupOnly { get; set; }
        public bool IsBrivedorExpressCloudBackup { get; set; }

        /// <summary>Drive of a local or express backup; empty for an online backup.</summary>
        public string BackupDestination { get; set; } = string.Empty;

        public ObservableCollection<MSSharePointModel> SharePointWebsites
        {
            get { return sharePointWebsites; }
            set { SetProperty(ref sharePointWebsites, value); }
        }

        /// <summary>Lists the farm's web applications, sites and lists for the backup tree.</summary>
        public void ConfigureMSSharePointBackupSetControls()
        {
            SharePointWebsites = MSSharePointModel.MSSharePointDataLoad(new Sharepoint().GetWebApplications());
        }

        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsLocalCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = IsBrivedorExpressCloudBackup = false;
            BackupDestination = string.Empty;
            ChangeLeftGridSize?.Invoke(false);
        }

        public void ConfigureBrivedorExpressBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsOnlineCloudBackup = false;
            selection.IsLocalCloudBackup = false;
            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = true;
            BackupDestination = selection.ExpressBackupDestination;
        }

        public void ConfigureLocalCloudBackupControls(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            selection.IsOnlineCloudBackup = false;
            selection.IsBrivedorExpressCloudBackup = false;
            IsBrivedorExpressCloudBackup = false;
            IsLocalBackupOnly = true;
            BackupDestination = selection.LocalBackupDestination;
        }

        /// <summary>A new drive chosen in the selection view becomes the destination of a local or express backup.</summary>
        public void ConfigureBackupLocation(object sender, EventArgs e)
        {
            OnlineLocalCloudDriveSelectionViewModel selection = sender as OnlineLocalCloudDriveSelectionViewModel;
            if (IsLocalBackupOnly)
                BackupDestination = selection.LocalBackupDestination;
            else if (IsBrivedorExpressCloudBackup)
                BackupDestination = selection.ExpressBackupDestination;
        }
    }
}
