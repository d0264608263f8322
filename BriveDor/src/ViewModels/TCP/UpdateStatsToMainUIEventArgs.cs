using System;
using System.Collections.Generic;
using IDComponent.MFTEnumeration;

namespace BriveDor.ViewModels.TCP
{
    /// <summary>
    /// Enumeration statistics of a backup set for the main window. A new instance tells whether
    /// the set's enumeration has completed (its totals are recorded).
    /// </summary>
    public class UpdateStatsToMainUIEventArgs : EventArgs
    {
        public UpdateStatsToMainUIEventArgs(string userName, string backupSetName)
        {
            UserName = userName;
            BackupSetName = backupSetName;
            var totals = EnumerationStatistics.Instance.GetTotalStatistics(userName, backupSetName);
            IsEnumCompleted = totals.Count > 0 || totals.Size > 0;
            stats = new List<BackupSetItemStatistics>();
        }

        public string UserName { get; set; }
        public string BackupSetName { get; set; }
        public bool IsEnumCompleted { get; set; }

        /// <summary>Per backup set item (file or folder path) counts and sizes.</summary>
        public List<BackupSetItemStatistics> stats { get; set; }
    }
}
