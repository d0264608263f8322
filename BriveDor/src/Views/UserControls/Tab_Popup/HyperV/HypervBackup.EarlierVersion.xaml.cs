/*
 * Holds two code-behind classes that both read their view models from the
 * HyperVControlViewModel.Instance singleton. The backup control sets the backup view model as its
 * DataContext. It routes the embedded drive-selection view model's checked and location events to
 * that view model's Configure methods. It also reacts to two view-model events: one collapses the
 * left grid columns, the other hands the tree its model. The restore control mirrors the restore
 * view model's IsRestoreProgressTabVisible into a dependency property of its own.
 */
using BriveDor.ViewModels.ServerBackup.Hyperv;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for HypervBackup.xaml
    /// </summary>
    public partial class HypervBackup : UserControl
    {
        /// <summary>
        /// The singleton's backup view model is cached here so that the handlers and Unloaded use
        /// the same instance, and the delegates removed with -= match the ones added.
        /// </summary>
        private HyperVBackupViewModel viewModel;
        public HypervBackup()
        {
            InitializeComponent();
            viewModel = HyperVControlViewModel.Instance.HyperVBackupVM;
            this.DataContext = viewModel;
            
            // The tree gets its model only when the view model raises AddChildrenToTreeView, not
            // during construction.
            viewModel.AddChildrenToTreeView += SubscribeTreeEvent;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked += viewModel.ConfigureOnlineCloudDriveBackupControls;
            // This marks online as the selection after the online handler is attached but before
            // the Express and Local handlers are; the block below can still change it.
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked += viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked += viewModel.ConfigureLocalCloudDriveControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.BackupLocationChanged += viewModel.ConfigureBackupLocation;

            viewModel.ChangeLeftGridSize += SSViewModel_ChangeLeftGridSize;

            // When the progress tab is showing, this restores the earlier choice from
            // CurrentOnlineLocalCloudDriveSelection: "Express" sets the express flag, "Local" sets
            // the local flag, and any other value falls back to online. These flags go through
            // HyperVBackupVM.OnlineLocalCloudDriveSelectionVM, not through the embedded view's own
            // view model.
            if (HyperVControlViewModel.Instance.HyperVBackupVM.IsProgressTabVisible && HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM != null)
            {
                if(HyperVControlViewModel.Instance.HyperVBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Express"))
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsBrivedorExpressCloudBackup = true;
                else if (HyperVControlViewModel.Instance.HyperVBackupVM.CurrentOnlineLocalCloudDriveSelection.Equals("Local"))
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsLocalCloudBackup = true;
                else 
                    HyperVControlViewModel.Instance.HyperVBackupVM.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            }
        }

        /// <summary>
        /// When obj is true, columns 1 and 2 of BackupGrid collapse to zero width; when false, they
        /// return to 243 and 20 pixels. The grid needs at least three columns, or the indexer
        /// throws and the error is traced.
        /// </summary>
        private void SSViewModel_ChangeLeftGridSize(bool obj)
        {
            try
            {
                if (obj)
                {
                    BackupGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    BackupGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                else
                {
                    BackupGrid.ColumnDefinitions[1].Width = new GridLength(243);
                    BackupGrid.ColumnDefinitions[2].Width = new GridLength(20);
                }
            }
            catch (Exception e)
            {
                // The exception is written to the UI trace and not rethrown, so a layout failure
                // does not escape the event raised by the view model.
                viewModel.ObjUtil.Write_UITrace("Exception inside SSViewModel_ChangeLeftGridSize" + e.ToString());
            }
        }

        /// <summary>
        /// Removes the three drive-checked subscriptions made in the constructor, using the same
        /// cached viewModel so each -= finds its matching delegate.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.OnlineCloudDriveChecked -= viewModel.ConfigureOnlineCloudDriveBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.ExpressCloudDriveChecked -= viewModel.ConfigureBrivedorExpressBackupControls;
            onlineLocalCloudDriveSelectionView.OnlineLocalCloudDriveSelectionVM.LocalCloudDriveChecked -= viewModel.ConfigureLocalCloudDriveControls;
        }

        private void SubscribeTreeEvent()
        {
            // The whole backup view model becomes the tree's Model, so the tree reads its children
            // from it.
            _tree1.Model = viewModel;
        }
    }

    /// <summary>
    /// Interaction logic for HypervRestore.xaml
    /// </summary>
    public partial class HypervRestore : UserControl
    {
        /// <summary>
        /// CLR wrapper over the dependency property; its value normally comes from the one-way
        /// binding set up in the constructor.
        /// </summary>
        public bool IsRestoreProgressTabVisible
        {
            get { return (bool)GetValue(IsRestoreProgressTabVisibleProperty); }
            set { SetValue(IsRestoreProgressTabVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsRestoreProgressTabVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsRestoreProgressTabVisibleProperty =
            DependencyProperty.Register("IsRestoreProgressTabVisible", typeof(bool), typeof(HypervRestore), new PropertyMetadata(false));
        public HypervRestore()
        {
            InitializeComponent();
            this.DataContext = HyperVControlViewModel.Instance.HyperVRestoreVM;
            // The binding is OneWay from the restore view model into this control. Setting the
            // property locally on the control would replace the binding, not write back to the
            // view model.
            var bindingProgress = new Binding("IsRestoreProgressTabVisible")
            {
                Source = HyperVControlViewModel.Instance.HyperVRestoreVM,
                Mode = BindingMode.OneWay,
            };
            SetBinding(IsRestoreProgressTabVisibleProperty, bindingProgress);
        }
    }
}
