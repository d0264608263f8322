using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>The restore tab's folder picker (WPF), apart from the list and restore logic.</summary>
    public partial class SqlRestoreViewModel
    {
        /// <summary>
        /// Answers <see cref="SqlSerVerBackupFolder"/> (raised once signed in with restore chosen): the
        /// restore tab takes the place of the login page or backup tab, and the folder picked over it has its dumps
        /// listed, read with the signed-in server's credentials. A cancelled pick keeps the list.
        /// </summary>
        public void BrowseSQLBackupFolder(UserControl view)
        {
            SqlServerControlViewModel.Instance.IsSqlLoginPageVisible = SqlServerControlViewModel.Instance.IsSqlBackupTabVisible = false;
            SqlServerControlViewModel.Instance.IsSqlRestoreTabVisible = true;
            string folder = ExchangeServerUtil.GetSelectedPath(string.Format(LocalizationUtility.GetLocalizationString("MSG_SQL_SEL_BKP_DIR"), Constants.SQL_BKP_FOLDER), view);
            LoadDMPFolder(folder, SqlServerControlViewModel.Instance.UserName, SqlServerControlViewModel.Instance.Password);
        }
    }
}
