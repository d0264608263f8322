using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// The SQL Server backup tab: the databases of the signed-in server, the ones ticked for
    /// backup (from the saved backup set) and where the backup goes.
    /// </summary>
    public class SqlBackupViewModel : ServerBackupDestinationViewModel
    {
        private static SqlBackupViewModel instance;
        private List<DatabaseDetail> databases = new List<DatabaseDetail>();
        private bool isAllChecked;

        public static SqlBackupViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SqlBackupViewModel();
                }
                return instance;
            }
        }

        /// <summary>Names of the databases ticked for backup.</summary>
        public ObservableCollection<string> _CheckedSqlDatabases = new ObservableCollection<string>();

        public bool LocalBackupOnly => IsLocalBackupOnly;

        public bool BrivedorExpressBackupOnly => IsBrivedorExpressCloudBackup;

        public List<string> SimpleDbList { get; set; }

        public RelayCommand SqlBackupNowCommand { get; set; }

        private SqlBackupViewModel()
        {
            SqlBackupNowCommand = new RelayCommand(o => BackupNow(), o => _CheckedSqlDatabases.Count > 0);
        }

        public List<DatabaseDetail> Databases
        {
            get { return databases; }
            set { databases = value ?? new List<DatabaseDetail>(); RaisePropertyChanged("Databases"); }
        }

        public bool IsAllChecked
        {
            get { return isAllChecked; }
            set { isAllChecked = value; RaisePropertyChanged("IsAllChecked"); }
        }

        /// <summary>The view's selection, kept on its first event (the login names the server on it).</summary>
        protected override OnlineLocalCloudDriveSelectionViewModel SelectionOf(object sender) => OnlineLocalCloudDriveSelectionVM = sender as OnlineLocalCloudDriveSelectionViewModel;

        public void ConfigureOnlineCloudBackupControls(object sender, EventArgs e) => ConfigureOnlineBackupControls(sender, e);

        public void ConfigureBrivedorExpressCloudBackupControls(object sender, EventArgs e) => ConfigureBrivedorExpressBackupControls(sender, e);

        /// <summary>
        /// Asks the service to back up the ticked databases of the signed-in server, in the set
        /// named after the server as the saved set is looked up. A local or express backup
        /// without a drive is refused.
        /// </summary>
        public bool BackupNow()
        {
            if (!HasDestination())
                return false;
            string host = SqlServerControlViewModel.Instance.SqlServerHostAddress ?? string.Empty;
            string setName = String.Format("{0}({1})", Constants.SQL_BKPSET, host.Replace(@"\", "##"))
                + BackupSetSuffix;
            // the set as the service's SQL job reads it: the signed-in server, the destination as its
            // local path and an incremental backup (the tab offers no other type)
            SqlServerControlViewModel login = SqlServerControlViewModel.Instance;
            if (!ObjUtil.WriteSQLBackupsetContent(SignedInUserName, setName, host, login.UserName, login.Password,
                BackupDestination, "inc", IsAllChecked, _CheckedSqlDatabases.ToList()))
                return false;
            IsProgressTabVisible = StartBackup(setName, BackupSetType.SQL, _CheckedSqlDatabases.ToList());
            return IsProgressTabVisible;
        }

        /// <summary>All is ticked when every listed database is in the ticked list.</summary>
        public void CheckIfAllChecked()
        {
            IsAllChecked = Databases.Count > 0 && Databases.All(d => _CheckedSqlDatabases.Contains(d.Name));
        }

        /// <summary>
        /// Ticks the databases that the saved backup set names and that the server still lists.
        /// </summary>
        public void LoadSQLBkpSetContent(string setName)
        {
            try
            {
                Hashtable content = ObjUtil.GetSQLBackupsetContent(SignedInUserName, setName);
                _CheckedSqlDatabases.Clear();
                List<string> saved = content["Databases"] as List<string> ?? new List<string>();
                foreach (DatabaseDetail database in Databases.Where(d => saved.Contains(d.Name)))
                {
                    _CheckedSqlDatabases.Add(database.Name);
                }
                CheckIfAllChecked();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in SqlBackupViewModel.LoadSQLBkpSetContent " + ex.Message);
            }
        }
    }
}
