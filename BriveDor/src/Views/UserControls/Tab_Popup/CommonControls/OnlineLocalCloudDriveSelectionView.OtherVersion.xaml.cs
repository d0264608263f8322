/*
 * Hosts a drive selection view that creates its own OnlineLocalCloudDriveSelectionViewModel,
 * passes it a reference back to the view, and sets it as the DataContext. The ServerBackupType
 * dependency property lets XAML set or bind a backup type. That value is copied to the view model
 * only when the control loads, and then PopulateBackupInfo fills in the backup details, so the
 * value must be in place before Loaded fires.
 */
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.BrickExchange;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.Locations;
using BriveDor.Views.Windows;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for OnlineLocalCloudDriveSelectionView.xaml
    /// </summary>
    public partial class OnlineLocalCloudDriveSelectionView : UserControl
    {
        public OnlineLocalCloudDriveSelectionViewModel OnlineLocalCloudDriveSelectionVM;
        /// <summary>
        /// The Loaded handler reads this property. It has no change callback, so a value set after
        /// loading never reaches the view model.
        /// </summary>
        public int ServerBackupType
        {
            get { return (int)GetValue(ServerBackupTypeProperty); }
            set { SetValue(ServerBackupTypeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ServerBackupType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ServerBackupTypeProperty =
            DependencyProperty.Register("ServerBackupType", typeof(int), typeof(OnlineLocalCloudDriveSelectionView), new FrameworkPropertyMetadata(0));

        public OnlineLocalCloudDriveSelectionView()
        {
            this.InitializeComponent();
            this.OnlineLocalCloudDriveSelectionVM = new OnlineLocalCloudDriveSelectionViewModel(this);
            // The flag is set before the DataContext is assigned, so the first binding pass
            // already sees it as true.
            this.OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            this.DataContext = this.OnlineLocalCloudDriveSelectionVM;
            this.Loaded+=OnlineLocalCloudDriveSelectionView_Loaded;
        }

        private void OnlineLocalCloudDriveSelectionView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The copy happens here rather than in the constructor because values set as XAML
                // attributes are applied after the constructor runs. The default is 0.
                this.OnlineLocalCloudDriveSelectionVM.ServerBackup = this.ServerBackupType;
                // Any exception from setting the type or from populating is caught and dropped, so
                // loading the control does not fail.
                this.OnlineLocalCloudDriveSelectionVM.PopulateBackupInfo();

            }
            catch { }
        }
    }
}
