using System;
using System.Collections.Generic;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>ViewModelService members the backup screens use.</summary>
    public sealed partial class ViewModelService
    {
        /// <summary>Raised with the selected backup-set items when archive cleanup is asked for; a BackupControl opens its window.</summary>
        public event Action<List<string>> LoadArchiveCleanupWindow;

        /// <summary>True while a server backup's progress is paused by its pause button.</summary>
        public bool IsBackupPauseClicked { get; set; }

        public void LaunchSelectedArchiveCleanup(List<string> selectedBackupSetItems)
        {
            LoadArchiveCleanupWindow?.Invoke(selectedBackupSetItems);
        }
    }
}
