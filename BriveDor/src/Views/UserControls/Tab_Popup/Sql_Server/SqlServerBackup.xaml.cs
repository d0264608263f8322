/*
 * Code-behind for the SQL Server backup view, bound to the shared SqlBackupViewModel instance. The
 * constructor connects the embedded drive-selection view's online, local, express and
 * location-changed events to the view model's configure methods. It also connects the view model's
 * ChangeLeftGridSize event to a handler that collapses or restores two grid columns. While a
 * backup's progress tab is visible, the constructor re-selects the drive option stored in
 * CurrentOnlineLocalCloudDriveSelection. The unload handler detaches the three checked handlers
 * and the load handler attaches them again. BackupLocationChanged and ChangeLeftGridSize are
 * attached only in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.SQLServer;

namespace BriveDor.Views.UserControls.Tab_Popup.Sql_Server
{
    /// <summary>
    /// Interaction logic for SqlServerBackup.xaml
    /// </summary>
    public partial class SqlServerBackup : UserControl
    {
        #region Init

        /// <summary>
        /// Singleton instance, so every copy of this view reads and changes the same backup state.
        /// </summary>
        private SqlBackupViewModel viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SqlServerBackup()
        {
            InitializeComponent();
            viewModel = SqlBackupViewModel.Instance;

            //DataContext
            this.DataContext = viewModel;

            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += viewModel.ConfigureOnlineCloudBackupControls;
            // Online is the default option. The progress-tab branch below can replace it.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += viewModel.ConfigureBrivedorExpressCloudBackupControls;

            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += viewModel.ConfigureBackupLocation;
            viewModel.ChangeLeftGridSize += SSViewModel_ChangeLeftGridSize;

            // Uses the option stored on the view model only while a progress tab is shown.
            // "Express" and "Local" choose those options, and any other value chooses online.
            if (viewModel.IsProgressTabVisible && viewModel.OnlineLocalCloudDriveSelectionVM != null)
            {
                if (viewModel.CurrentOnlineLocalCloudDriveSelection.Equals("Express"))
                {
                    viewModel.OnlineLocalCloudDriveSelectionVM.IsBrivedorExpressCloudBackup = true;
                }
                else if (viewModel.CurrentOnlineLocalCloudDriveSelection.Equals("Local"))
                {
                    viewModel.OnlineLocalCloudDriveSelectionVM.IsLocalCloudBackup = true;
                }
                else
                {
                    viewModel.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
                }
            }
            // Loaded can fire again each time the control re-enters the visual tree, so
            // UserControl_Loaded has to avoid adding the handlers twice.
            this.Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// true sets columns 1 and 2 to zero width. false gives them back fixed widths of 243 and
        /// 20.
        /// </summary>
        private void SSViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    this.BackupGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    this.BackupGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    this.BackupGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    this.BackupGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception ex)
            {
                // Errors, such as the grid having fewer than three columns, are written to the UI
                // trace instead of being thrown.
                this.viewModel.ObjUtil.Write_UITrace("Exception inside SSViewModel_ChangeLeftGridSize" + ex.ToString());
            }
        }

        /// <summary>
        /// Removes only the three checked handlers. UserControl_Loaded also calls it, and removing
        /// a handler that is not attached does nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= viewModel.ConfigureOnlineCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= viewModel.ConfigureBrivedorExpressCloudBackupControls;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaches again the handlers that an unload detached; removing them first keeps each
            // attached once.
            UserControl_Unloaded(sender, e);
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += viewModel.ConfigureOnlineCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += viewModel.ConfigureLocalCloudBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += viewModel.ConfigureBrivedorExpressCloudBackupControls;
        }
        #endregion
    }
}
