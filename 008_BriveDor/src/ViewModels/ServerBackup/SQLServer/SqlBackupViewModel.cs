using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// The SQL Server backup tab: the databases of the signed-in server, the ones ticked for
    /// backup (from the saved backup set) and where the backup goes.
    /// </summary>
    public class SqlBackupViewModel : BaseViewModels.BaseViewModel
    {
        private static SqlBackupViewModel instance;
        private List<DatabaseDetail> databases = new List<DatabaseDetail>();
        private bool isAllChecked;
        private bool isProgressTabVisible;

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

        public OnlineLocalCloudDriveSelectionViewModel OnlineLocalCloudDriveSelectionVM { get; set; }

        public bool LocalBackupOnly { get; set; }

        public bool BrivedorExpressBackupOnly { get; set; }

        public List<string> SimpleDbList { get; set; }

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

        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            set { isProgressTabVisible = value; RaisePropertyChanged("IsProgressTabVisible"); }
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
                string user = string.Empty;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON), ObjUtil.IBWINIDRIVEINI, ObjUtil.ELMERAIDRIVE, "UserName", ref user);
                Hashtable content = ObjUtil.GetSQLBackupsetContent(user, setName);
                _CheckedSqlDatabases.Clear();
                foreach (DatabaseDetail database in Databases.Where(d => content.ContainsKey(d.Name)))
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
