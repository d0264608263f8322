/*
 * Binds the brick-level Exchange backup view to the backup view model held by the shared
 * BrickExchangeControlViewModel.Instance and links the two in both directions. The embedded cloud
 * drive selection view model raises events when a drive kind is checked or the backup location
 * changes, and each event is routed to the matching Configure method on the backup view model. The
 * backup view model's ChangeLeftGridSize event collapses or restores two columns of this control's
 * grid. The constructor also gives the backup view model a reference to the embedded selection
 * view model.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeBrickLevel
{
    using BriveDor.ViewModels.ServerBackup.BrickExchange;
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExchangeBrickBackup.xaml
    /// </summary>
    public partial class ExchangeBrickBackup : UserControl
    {
        /// <summary>
        /// Constructor called
        /// </summary>
        public ExchangeBrickBackup()
        {
            // InitializeComponent must run first: it creates onlineLocalCloudDriveSelectionView
            // and the grid, and the subscriptions below dereference them.
            this.InitializeComponent();
            this.DataContext = BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM;

            // The handlers are added to view models reached through the shared Instance, so each
            // constructed control adds its own set, including one more ChangeLeftGridSize handler
            // that points back at that control.
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.ConfigureOnlineBackupControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.ConfigureExpressCloudDriveControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.ConfigureLocalCloudDriveControls;
            this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.ConfigureBackupLocation;
            BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.ChangeLeftGridSize += ExchangeBrickServerViewModel_ChangeLeftGridSize;
            // This replaces whatever selection view model the backup view model held before with
            // the one embedded in this control.
            BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM.OnlineLocalCloudDriveSelectionVM = this.onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM;
        }

        /// <summary>
        /// Invoked when the left grid size changes
        /// </summary>
        /// <param name="obj"></param>
        private void ExchangeBrickServerViewModel_ChangeLeftGridSize(bool obj)
        {
            // Any exception here is written to the UI trace through the backup view model's
            // ObjUtil instead of reaching whoever raised ChangeLeftGridSize. An example is a
            // column index that the grid lacks.
            try
            {
                // True collapses columns 1 and 2 to zero width. False gives them fixed widths of
                // 243 and 20 device-independent pixels. Column 0 is never touched.
                if (obj)
                {
                    this.brickExcahngeGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                    this.brickExcahngeGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(0);
                }
                else
                {
                    this.brickExcahngeGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(243);
                    this.brickExcahngeGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(20);
                }
            }
            catch (Exception ex)
            {
                ((IDUserControlLib.ViewModels.BaseViewModels.CommonProperties)BrickExchangeControlViewModel.Instance.BrickExchangeBackupVM).ObjUtil.Write_UITrace("Exception inside ExchangeBrickBackup.ExchangeBrickServerViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }
    }
}
