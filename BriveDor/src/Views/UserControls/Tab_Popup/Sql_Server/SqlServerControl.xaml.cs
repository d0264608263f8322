/*
 * Code-behind for the SQL Server container control. Its only logic runs on unload and resets flags
 * on the shared SqlServerControlViewModel instance.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.SQLServer;

namespace BriveDor.Views.UserControls.Tab_Popup.Sql_Server
{
    /// <summary>
    /// Interaction logic for SqlServerControl.xaml
    /// </summary>
    public partial class SqlServerControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SqlServerControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void SqlControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Unless a backup's progress tab is showing, unloading clears the login so the login
            // page appears next time. The backup and restore tabs are hidden and SqlServerBackup
            // is set true in every case.
            if (!SqlBackupViewModel.Instance.IsProgressTabVisible)
            {
                SqlServerControlViewModel.Instance.LoginSuccess = false;
                SqlServerControlViewModel.Instance.IsSqlLoginPageVisible = true;
            }
            SqlServerControlViewModel.Instance.IsSqlBackupTabVisible = false;
            SqlServerControlViewModel.Instance.IsSqlRestoreTabVisible = false;
            SqlServerControlViewModel.Instance.SqlServerBackup = true;
        }

        #endregion
    }
}
