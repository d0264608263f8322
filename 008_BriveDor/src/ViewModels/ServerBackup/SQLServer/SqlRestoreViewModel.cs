using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// The SQL Server restore tab: the dump files picked for restore and the database and file
    /// names to restore them to.
    /// </summary>
    public class SqlRestoreViewModel : BaseViewModels.BaseViewModel
    {
        private static SqlRestoreViewModel instance;
        private ObservableCollection<DmpFileDetails> dmpFiles = new ObservableCollection<DmpFileDetails>();
        private bool isSQLErrorLogButtonVisible;
        private bool isRestoreButtonEnabled;

        public static SqlRestoreViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SqlRestoreViewModel();
                }
                return instance;
            }
        }

        /// <summary>Asks the view to let the user pick the folder that holds the SQL backups.</summary>
        public event Action SqlSerVerBackupFolder;

        public string ServerNameRestore { get; set; }
        public string SQLTempPath { get; set; }
        public string SQLBackupFileName { get; set; }
        public string SQLBackupDataFileName { get; set; }
        public string SQLBackupLogFileName { get; set; }
        public string SQLRestoreDatabaseName { get; set; }
        public string SQLRestoreDataFileName { get; set; }
        public string SQLRestoreLogFileName { get; set; }

        /// <summary>The dumps' details as the service parsed them, in the same order as <see cref="DMPFiles"/>.</summary>
        public List<DMPDetails> dmpDetailsList = new List<DMPDetails>();

        public ObservableCollection<DmpFileDetails> DMPFiles
        {
            get { return dmpFiles; }
            set { dmpFiles = value; RefreshSQLServerRestoreView(); }
        }

        public bool IsSQLErrorLogButtonVisible
        {
            get { return isSQLErrorLogButtonVisible; }
            set { isSQLErrorLogButtonVisible = value; RaisePropertyChanged("IsSQLErrorLogButtonVisible"); }
        }

        public bool IsRestoreButtonEnabled
        {
            get { return isRestoreButtonEnabled; }
            set { isRestoreButtonEnabled = value; RaisePropertyChanged("IsRestoreButtonEnabled"); }
        }

        public void RaiseSqlSerVerBackupFolderevent()
        {
            SqlSerVerBackupFolder?.Invoke();
        }

        /// <summary>Shows the current dump list; restore is possible while it holds a dump.</summary>
        public void RefreshSQLServerRestoreView()
        {
            RaisePropertyChanged("DMPFiles");
            IsRestoreButtonEnabled = DMPFiles != null && DMPFiles.Count > 0;
        }
    }
}
