using System;
using System.Collections;
using System.Threading.Tasks;
using IDComponent.Utility;

namespace BriveDor.ViewModels.ServerBackup.ExchangeServer
{
    /// <summary>
    /// The Exchange Server tab: holds the server access and the backup and restore tabs' view
    /// models; checking the backup tab lists the server's storage groups and databases.
    /// </summary>
    public class ExchangeServerControlViewModel : BaseViewModels.BaseViewModel
    {
        private static ExchangeServerControlViewModel _instance;
        private bool isBackupTabChecked;

        public MSExchangeServer exchangeServer;

        public static ExchangeServerControlViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExchangeServerControlViewModel();
                }
                return _instance;
            }
        }

        private ExchangeServerControlViewModel()
        {
            ExchangeServerBackupVM = new ExchangeServerBackupViewModel();
            ExchangeServerRestoreVM = new ExchangeServerRestoreViewModel();
        }

        public ExchangeServerBackupViewModel ExchangeServerBackupVM { get; set; }
        public ExchangeServerRestoreViewModel ExchangeServerRestoreVM { get; set; }

        public bool IsBackupTabChecked
        {
            get { return isBackupTabChecked; }
            set
            {
                if (value && !isBackupTabChecked)
                {
                    LoadBackupTab();
                }
                isBackupTabChecked = value;
                RaisePropertyChanged(nameof(IsBackupTabChecked));
            }
        }

        /// <summary>Finds the installed version, then reads the server's storage groups and databases for the backup tab.</summary>
        public async void LoadBackupTab()
        {
            try
            {
                await Task.Run(() =>
                {
                    ExchangeServerUtil.GetExchangeVersionInfo();
                    exchangeServer = new MSExchangeServer(ExchangeServerUtil.sExchangeVersion);
                    // 2010/2013: the helper program first tells whether Exchange is there at all.
                    string sServer = string.Empty, sError = string.Empty;
                    Hashtable databases = new Hashtable();
                    if (ExchangeServerUtil.sExchangeVersion == 2010 || ExchangeServerUtil.sExchangeVersion == 2013)
                        exchangeServer.Fillexchangeview2010(ref sServer, ref databases, ref sError);
                    bool serverRead = string.IsNullOrEmpty(sError) && exchangeServer.GetExchangeStatusinfo();
                    ExchangeServerBackupVM.LoadDatabases(serverRead, Util.GetLocalPath() + "\\" + IBCOMMON);
                });
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ExchangeServerControlViewModel.LoadBackupTab: " + ex.Message);
            }
        }
    }
}
