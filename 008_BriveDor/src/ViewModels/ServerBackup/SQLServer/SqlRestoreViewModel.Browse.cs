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
        /// Answers <see cref="SqlSerVerBackupFolder"/>: the folder picked over the view has its dumps
        /// listed, read with the signed-in server's credentials. A cancelled pick keeps the list.
        /// </summary>
        public void BrowseSQLBackupFolder(UserControl view)
        {
            string folder = ExchangeServerUtil.GetSelectedPath(string.Format(LocalizationUtility.GetLocalizationString("MSG_SQL_SEL_BKP_DIR"), Constants.SQL_BKP_FOLDER), view);
            LoadDMPFolder(folder, SqlServerControlViewModel.Instance.UserName, SqlServerControlViewModel.Instance.Password);
        }
    }
}
