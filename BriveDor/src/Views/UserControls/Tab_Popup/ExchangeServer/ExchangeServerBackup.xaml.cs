/*
 * Connects the Exchange Server backup view to
 * ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM, which becomes its DataContext.
 * Drive-kind checks and backup location changes from the embedded selection view model go to the
 * backup view model's Configure methods. In return, the backup view model's ChangeLeftGridSize
 * event resizes columns of exchangeServerBackupGrid. The selection view model is also stored on
 * the backup view model so it can be used directly.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeServer
{
    using System;
    using System.Windows.Controls;
    using BriveDor.ViewModels.ServerBackup.ExchangeServer;

    /// <summary>
    /// Interaction logic for ExchangeServerBackup.xaml
    /// </summary>
    public partial class ExchangeServerBackup : UserControl
    {
        public ExchangeServerBackup()
        {
            // This runs before the subscriptions because the named child view and grid exist only
            // after it.
            this.InitializeComponent();
            this.DataContext = ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM;

            // These four subscriptions target methods of the shared backup view model instead of
            // this control, so this control only forwards events and keeps no state of its own.
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.ConfigureOnlineBackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.ConfigureExpressCloudDriveControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.ConfigureLocalCloudDriveControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.ConfigureBackupLocation;
            // The backup view model holds this handler, so it can resize this control's grid
            // whenever it raises the event.
            ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.ChangeLeftGridSize += ExchangeServerViewModel_ChangeLeftGridSize;
            ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM.OnlineLocalCloudDriveSelectionVM = this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM;
        }

        private void ExchangeServerViewModel_ChangeLeftGridSize(bool obj)
        {
            // Failures are logged to the UI trace through the backup view model's ObjUtil and are
            // not rethrown.
            try
            {
                // A true argument hides columns 1 and 2 by setting their widths to zero. A false
                // argument restores them to 243 and 20 pixels.
                if (obj)
                {
                    this.exchangeServerBackupGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                    this.exchangeServerBackupGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(0);
                }
                else
                {
                    this.exchangeServerBackupGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(243);
                    this.exchangeServerBackupGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(20);
                }
            }
            catch (Exception ex)
            {
                ((IDUserControlLib.ViewModels.BaseViewModels.CommonProperties)ExchangeServerControlViewModel.Instance.ExchangeServerBackupVM).ObjUtil.Write_UITrace("Exception inside ExchangeServerBackup.ExchangeServerViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }
    }
}
