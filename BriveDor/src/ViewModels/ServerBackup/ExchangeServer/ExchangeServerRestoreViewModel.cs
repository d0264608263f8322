/*
 * Backs the Exchange restore tab. Setting RestoreFolder reads the backup's INI into a tree of
 * storage groups and databases. The restore command sends the paths of the ticked leaves to the
 * shared MSExchangeServer object on a worker thread. The status text reports a missing selection,
 * success or failure.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.ExchangeServer
{
    /// <summary>
    /// The Exchange Server restore tab: the databases held in a restored backup folder, restored
    /// over the server's databases or into a recovery database.
    /// </summary>
    public class ExchangeServerRestoreViewModel : BaseViewModels.BaseViewModel
    {
        public const string EXCHBACKUPINI = "ExchBackupINI.ini";
        private ObservableCollection<ExchangeBrickLevelModel> backedUpDatabases = new ObservableCollection<ExchangeBrickLevelModel>();
        private string restoreFolder = string.Empty;
        private string restoreStatus = string.Empty;

        public ExchangeServerRestoreViewModel()
        {
            // RestoreNow runs on the thread pool, so RestoreStatus is raised from that thread; the
            // button is enabled only while the tree has entries.
            ExchangeRestoreNowCommand = new RelayCommand(async o => await Task.Run(() => RestoreNow()), o => BackedUpDatabases.Count > 0);
        }

        public RelayCommand ExchangeRestoreNowCommand { get; set; }

        /// <summary>True restores into the recovery database named RecoveryDatabaseName.</summary>
        public bool IsRecoveryDB { get; set; }
        public string RecoveryDatabaseName { get; set; } = string.Empty;

        /// <summary>The folder the backup was brought back to (its ExchBackupINI.ini and databases).</summary>
        public string RestoreFolder
        {
            get { return restoreFolder; }
            // Null becomes empty, and every set reloads the tree, even with the same folder.
            set { restoreFolder = value ?? string.Empty; RaisePropertyChanged(nameof(RestoreFolder)); LoadBackedUpDatabases(); }
        }

        public ObservableCollection<ExchangeBrickLevelModel> BackedUpDatabases
        {
            get { return backedUpDatabases; }
            set { backedUpDatabases = value; RaisePropertyChanged(nameof(BackedUpDatabases)); }
        }

        public string RestoreStatus
        {
            get { return restoreStatus; }
            set { restoreStatus = value; RaisePropertyChanged(nameof(RestoreStatus)); }
        }

        private MSExchangeServer Server
        {
            get
            {
                // Created on first use and stored on the control view model's singleton, so every
                // user of it shares one object.
                if (ExchangeServerControlViewModel.Instance.exchangeServer == null)
                    ExchangeServerControlViewModel.Instance.exchangeServer = new MSExchangeServer(ExchangeServerUtil.sExchangeVersion);
                return ExchangeServerControlViewModel.Instance.exchangeServer;
            }
        }

        /// <summary>Lists the storage groups and databases the backup's ExchBackupINI.ini names.</summary>
        public void LoadBackedUpDatabases()
        {
            string sServer = string.Empty;
            string sVersion = string.Empty;
            Hashtable backup = new Hashtable();
            // With no folder the INI is not read: sServer and backup stay empty, and the tree is
            // rebuilt from them.
            if (!string.IsNullOrEmpty(RestoreFolder))
                Server.ReadExchangeBackupIni(RestoreFolder.TrimEnd('\\') + "\\" + EXCHBACKUPINI, ref sServer, ref sVersion, ref backup);
            BackedUpDatabases = ExchangeBrickLevelModel.FillBackupTreeView(sServer, backup);
        }

        /// <summary>Restores the ticked databases from RestoreFolder; the status tells how it went.</summary>
        public bool RestoreNow()
        {
            // Flattens the ticked leaves of every root into one list of full paths.
            var selected = BackedUpDatabases.SelectMany(r => r.CheckedLeaves()).Select(d => d.FullPath).ToList();
            // Refuses when no database is ticked, or when recovery mode is chosen with a blank
            // recovery name.
            if (selected.Count == 0 || (IsRecoveryDB && string.IsNullOrWhiteSpace(RecoveryDatabaseName)))
            {
                RestoreStatus = "Select the databases to restore" + (IsRecoveryDB ? " and name the recovery database." : ".");
                return false;
            }
            // Outside recovery mode an empty string is passed in place of the recovery database
            // name.
            bool bRestored = Server.ExchangeRestore(selected, Util.CurrentUser(ObjUtil.APPDATA_PATH), RestoreFolder.TrimEnd('\\'), IsRecoveryDB ? RecoveryDatabaseName : string.Empty, ExchangeServerUtil.sExchangeVersion);
            RestoreStatus = bRestored ? "Exchange databases restored." : "Exchange restore failed; see the trace.";
            return bRestored;
        }
    }
}
