using System;
using System.Collections.Generic;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.System_State
{
    /// <summary>
    /// System state backup and restore screens: the destination chosen in the selection view and
    /// the request that asks the service to back up the system state there.
    /// </summary>
    public class SystemStateViewModel : ServerBackupDestinationViewModel
    {
        public const string SystemStateSetName = "SystemState";

        private static SystemStateViewModel instance;
        private bool isFullScreenExpand;

        public SystemStateViewModel()
        {
            BackupNowCommand = new RelayCommand(o => BackupNow(), o => true);
        }

        /// <summary>Shared by the backup and restore controls; the backup control clears it on unload.</summary>
        public static SystemStateViewModel Instance
        {
            get { return instance ?? (instance = new SystemStateViewModel()); }
            set { instance = value; }
        }

        public RelayCommand BackupNowCommand { get; set; }

        public bool IsFullScreenExpand
        {
            get { return isFullScreenExpand; }
            set
            {
                isFullScreenExpand = value;
                RaisePropertyChanged("IsFullScreenExpand");
                RaiseChangeLeftGridSize(value);
            }
        }

        /// <summary>Choosing online backup leaves the grid as IsFullScreenExpand set it.</summary>
        protected override bool ShowsLeftGridForOnlineBackup => false;

        /// <summary>
        /// Asks the service to back up the system state to the chosen destination. A local or
        /// express backup without a drive is refused.
        /// </summary>
        public bool BackupNow()
        {
            if (!HasDestination())
                return false;
            return StartBackup(SystemStateSetName, BackupSetType.SystemState, new List<string> { SystemStateSetName });
        }
    }
}
