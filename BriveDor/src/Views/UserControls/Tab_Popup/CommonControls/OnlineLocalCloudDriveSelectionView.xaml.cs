/*
 * Code-behind for a control that offers online, express or local cloud drive destinations. Its
 * constructor creates the view model and makes it the control's data context, so parent controls
 * can read it right after their own InitializeComponent. The ServerBackupType property is passed
 * to the view model only at Loaded, and the backup info is populated then.
 */
using BriveDor.ViewModels.ServerBackup.CommonControls;
using System;
using System.Windows;
using System.Windows.Controls;


namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for OnlineLocalCloudDriveSelectionView.xaml
    /// </summary>
    public partial class OnlineLocalCloudDriveSelectionView : UserControl
    {
        /// <summary>
        /// A public field that parent controls use to attach handlers to the selection events.
        /// </summary>
        public OnlineLocalCloudDriveSelectionViewModel OnlineLocalCloudDriveSelectionVM;
        /// <summary>
        /// Defaults to 0 when the parent sets no value.
        /// </summary>
        public static readonly DependencyProperty ServerBackupTypeProperty = DependencyProperty.Register("ServerBackupType", typeof(int), typeof(OnlineLocalCloudDriveSelectionView), new FrameworkPropertyMetadata(0));

        public OnlineLocalCloudDriveSelectionView()
        {
            InitializeComponent();
            OnlineLocalCloudDriveSelectionVM = new OnlineLocalCloudDriveSelectionViewModel(this);
            OnlineLocalCloudDriveSelectionVM.IsOnlineCloudBackup = true;
            this.DataContext = OnlineLocalCloudDriveSelectionVM;
            this.Loaded += OnlineLocalCloudDriveSelectionView_Loaded;
        }

        /// <summary>
        /// Values set on this control in the parent's XAML are applied after the constructor runs,
        /// so ServerBackupType is read here and not in the constructor. It is copied before
        /// PopulateBackupInfo runs, and any exception is swallowed.
        /// </summary>
        private void OnlineLocalCloudDriveSelectionView_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                OnlineLocalCloudDriveSelectionVM.ServerBackup = this.ServerBackupType;
                OnlineLocalCloudDriveSelectionVM.PopulateBackupInfo();

            }
            catch (Exception ex) { }

        }

        #region Properties
        public int ServerBackupType
        {
            get { return (int)GetValue(ServerBackupTypeProperty); }
            set { SetValue(ServerBackupTypeProperty, value); }
        }
        #endregion

    }
}
