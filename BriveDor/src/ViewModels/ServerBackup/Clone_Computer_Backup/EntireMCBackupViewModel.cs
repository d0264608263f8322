using System;
using System.Collections.Generic;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    /// <summary>
    /// Entire machine backup tab: the destination chosen in the selection view and the request
    /// that asks the service for a backup of the whole machine (the service's MachineBackup job).
    /// </summary>
    public class EntireMCBackupViewModel : ServerBackupDestinationViewModel
    {
        public const string MachineBackupSetName = "MachineBackup";

        private readonly OnlineLocalCloudDriveSelectionViewModel selectionVM;

        public EntireMCBackupViewModel(OnlineLocalCloudDriveSelectionViewModel selectionVM)
        {
            this.selectionVM = selectionVM;
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => true);
        }

        public RelayCommand BackupNowCommand { get; set; }

        /// <summary>The handlers act on the selection view model given at construction.</summary>
        protected override OnlineLocalCloudDriveSelectionViewModel SelectionOf(object sender) => selectionVM;

        public void BackupLocationChanged(object sender, EventArgs e) => ConfigureBackupLocation(sender, e);

        /// <summary>
        /// Asks the service to back up the whole machine to the chosen destination. A local or
        /// express backup without a drive is refused.
        /// </summary>
        public bool BackupNow()
        {
            if (!HasDestination())
                return false;
            return StartBackup(MachineBackupSetName, BackupSetType.IDMachineBkset, new List<string> { MachineBackupSetName });
        }
    }
}
