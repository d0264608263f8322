using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.SQLServer;

namespace BriveDor.Views.UserControls.Tab_Popup.Sql_Server
{
    /// <summary>
    /// Interaction logic for SqlServerRestore.xaml
    /// </summary>
    public partial class SqlServerRestore : UserControl
    {
        #region Init

        private SqlRestoreViewModel SSBViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SqlServerRestore()
        {
            InitializeComponent();
            SSBViewModel = SqlRestoreViewModel.Instance;
            this.DataContext = SSBViewModel;
            // the login asks for the folder of the SQL backups; only the shown copy of this view answers
            SSBViewModel.SqlSerVerBackupFolder += () => { if (IsLoaded) SSBViewModel.BrowseSQLBackupFolder(this); };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes the selected DMP item from restore list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DMPFiles and dmpDetailsList are removed at the same index, so both lists must
                // stay in the same order. With no selection the index is -1, RemoveAt throws and
                // the empty catch leaves the list untouched.
                var dmpFileIndex = this.lvDatabases.SelectedIndex;
                this.SSBViewModel.DMPFiles.RemoveAt(dmpFileIndex);
                this.SSBViewModel.dmpDetailsList.RemoveAt(dmpFileIndex);
                SSBViewModel.RefreshSQLServerRestoreView();
            }
            catch { }
        }
        #endregion
    }
}
