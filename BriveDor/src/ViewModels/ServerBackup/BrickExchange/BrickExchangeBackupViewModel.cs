using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.BrickExchange
{
    /// <summary>
    /// The Exchange brick level backup tab: the server's databases and mailboxes, the ones ticked
    /// for backup (from the saved set) and where the backup goes.
    /// </summary>
    public class BrickExchangeBackupViewModel : ServerBackupDestinationViewModel
    {
        private ObservableCollection<ExchangeBrickLevelModel> exchangeBrickLevelBackupData;
        private bool isCircularProgressVisible;
        private string clusterExchangeSelectedItem;

        /// <summary>Raised when another server of a clustered Exchange is picked.</summary>
        public event Action ClusterExchangeServerChanged;

        public BrickExchangeBackupViewModel()
        {
            ExchangeBrickBackupNowCommand = new RelayCommand(o => BackupNow(), o => ExchangeBrickLevelBackupData != null);
        }

        public RelayCommand ExchangeBrickBackupNowCommand { get; set; }

        public bool ExchangeBrickLevelBackup { get; set; }
        public bool IsClusterExchange { get; set; }

        public ObservableCollection<string> ClusterExchangeComboBox { get; } = new ObservableCollection<string>();

        public ObservableCollection<ExchangeBrickLevelModel> ExchangeBrickLevelBackupData
        {
            get { return exchangeBrickLevelBackupData; }
            set { exchangeBrickLevelBackupData = value; RaisePropertyChanged(nameof(ExchangeBrickLevelBackupData)); }
        }

        public bool IsCircularProgressVisible
        {
            get { return isCircularProgressVisible; }
            set { isCircularProgressVisible = value; RaisePropertyChanged(nameof(IsCircularProgressVisible)); }
        }

        public string ClusterExchangeSelectedItem
        {
            get { return clusterExchangeSelectedItem; }
            set
            {
                bool changed = clusterExchangeSelectedItem != null && clusterExchangeSelectedItem != value;
                clusterExchangeSelectedItem = value;
                RaisePropertyChanged(nameof(ClusterExchangeSelectedItem));
                if (changed)
                    ClusterExchangeServerChanged?.Invoke();
            }
        }

        /// <summary>The set the ticked mailboxes are saved in, by destination.</summary>
        public string BackupSetName => Constants.EXCH_BRICK_BKPSET + BackupSetSuffix;

        /// <summary>Ticks the databases and mailboxes that the saved set names.</summary>
        public void Initialize_ExchangeBrickLevelBackup_View()
        {
            try
            {
                if (ExchangeBrickLevelBackupData == null)
                    return;
                List<string> content = null;
                ObjUtil.ReadBackupSetContent(BackupSetName, SignedInUserName, ref content);
                foreach (ExchangeBrickLevelModel node in ExchangeBrickLevelBackupData.SelectMany(r => r.Descendants()).Where(n => n.Parent != null))
                {
                    if (content.Contains(node.FullPath, StringComparer.OrdinalIgnoreCase))
                        node.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BrickExchangeBackupViewModel.Initialize_ExchangeBrickLevelBackup_View: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the service to back up the ticked mailboxes ("database\mailbox"). Nothing ticked,
        /// or a local or express backup without a drive, is refused.
        /// </summary>
        public bool BackupNow()
        {
            List<string> items = (ExchangeBrickLevelBackupData ?? new ObservableCollection<ExchangeBrickLevelModel>())
                .SelectMany(r => r.CheckedLeaves()).Select(n => n.FullPath).ToList();
            if (items.Count == 0 || !HasDestination())
            {
                ObjUtil.Write_UITrace("BrickExchangeBackupViewModel.BackupNow: no mailbox or no destination drive chosen");
                return false;
            }
            IsProgressTabVisible = StartBackup(BackupSetName, BackupSetType.Exchange, items);
            return IsProgressTabVisible;
        }
    }
}
