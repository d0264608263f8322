using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.ServerBackup.ExchangeServer
{
    /// <summary>
    /// The Exchange Server backup tab: the server's storage groups and their databases, the ones
    /// ticked for backup and where the backup goes.
    /// </summary>
    public class ExchangeServerBackupViewModel : ServerBackupDestinationViewModel
    {
        public const string EXCHSYSTEMPATHINI = "ExchSystemPathRestore.ini";
        private ObservableCollection<ExchangeBrickLevelModel> databases = new ObservableCollection<ExchangeBrickLevelModel>();
        private string errorMessage = string.Empty;

        public ExchangeServerBackupViewModel()
        {
            ExchangeBackupNowCommand = new RelayCommand(o => BackupNow(), o => Databases.Count > 0);
        }

        public RelayCommand ExchangeBackupNowCommand { get; set; }

        /// <summary>The storage groups, each with its databases below it.</summary>
        public ObservableCollection<ExchangeBrickLevelModel> Databases
        {
            get { return databases; }
            set { databases = value; RaisePropertyChanged(nameof(Databases)); }
        }

        /// <summary>Why nothing is listed (no Exchange server to reach); empty otherwise.</summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; RaisePropertyChanged(nameof(ErrorMessage)); }
        }

        /// <summary>
        /// Lists the storage groups and databases that MSExchangeServer.GetExchangeStatusinfo wrote
        /// to ExchSystemPathRestore.ini (EXCHDETAILS NOSG/SGn; per group NODB/DBn). When the server
        /// could not be read (serverRead false) the tab shows that Exchange is not there.
        /// </summary>
        public void LoadDatabases(bool serverRead, string iniFolder)
        {
            ObservableCollection<ExchangeBrickLevelModel> groups = new ObservableCollection<ExchangeBrickLevelModel>();
            ErrorMessage = serverRead ? string.Empty : LocalizationUtility.GetLocalizedMessage("EXCH_SRV_NOT_INSTALLED");
            if (serverRead)
            {
                ExchangeBrickLevelModel server = new ExchangeBrickLevelModel(Environment.MachineName, null);
                for (int nSG = 1; nSG <= ReadCount(iniFolder, "EXCHDETAILS", "NOSG"); nSG++)
                {
                    string sGroup = ReadValue(iniFolder, "EXCHDETAILS", "SG" + nSG);
                    ExchangeBrickLevelModel group = new ExchangeBrickLevelModel(sGroup, server);
                    for (int nDB = 1; nDB <= ReadCount(iniFolder, sGroup, "NODB"); nDB++)
                        group.Children.Add(new ExchangeBrickLevelModel(ReadValue(iniFolder, sGroup, "DB" + nDB), group));
                    groups.Add(group);
                }
            }
            Databases = groups;
        }

        private string ReadValue(string iniFolder, string section, string key)
        {
            string value = string.Empty;
            ObjUtil.ReadUserProfile(iniFolder, EXCHSYSTEMPATHINI, section, key, ref value);
            return value ?? string.Empty;
        }

        private int ReadCount(string iniFolder, string section, string key)
        {
            int count;
            return int.TryParse(ReadValue(iniFolder, section, key), out count) ? count : 0;
        }

        /// <summary>
        /// Asks the service to back up the ticked databases ("storage group\database"). Nothing
        /// ticked, or a local or express backup without a drive, is refused.
        /// </summary>
        public bool BackupNow()
        {
            List<string> items = Databases.SelectMany(g => g.CheckedLeaves()).Select(d => d.FullPath).ToList();
            if (items.Count == 0 || !HasDestination())
            {
                ObjUtil.Write_UITrace("ExchangeServerBackupViewModel.BackupNow: no database or no destination drive chosen");
                return false;
            }
            string setName = Constants.EXCH_BKPSET + BackupSetSuffix;
            IsProgressTabVisible = StartBackup(setName, BackupSetType.Exchange, items);
            return IsProgressTabVisible;
        }
    }
}
