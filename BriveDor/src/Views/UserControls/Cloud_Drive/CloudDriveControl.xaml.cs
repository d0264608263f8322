/*
 * Hosts the cloud drive panel. The constructor builds a view model that is handed this control,
 * makes it the data context, and listens for its sync-folder-move event. When that event fires, a
 * progress window is opened as a modal dialog centred on the containing window. A dependency
 * property controls whether the full-screen expand element is shown, and clicks on the two grid
 * areas move keyboard focus to a named element.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.Cloud_Drive;
using BriveDor.Views.Windows;
using System.Windows;
using Client.Utility;
namespace BriveDor.Views.UserControls.Cloud_Drive
{
    /// <summary>
    /// Interaction logic for ClouddriveControl.xaml
    /// </summary>
    public partial class CloudDriveControl : UserControl
    {
        private CloudDriveViewModel cloudDriveVM;

        public CloudDriveControl()
        {
            InitializeComponent();
            cloudDriveVM = new CloudDriveViewModel(this);
            this.DataContext = cloudDriveVM;
            cloudDriveVM.StartSyncFolderMoveEvent += InvokeMoveSyncFolder;

        }
        private void InvokeMoveSyncFolder()
        {
            SyncMoveProgressBarWindow win = new SyncMoveProgressBarWindow(cloudDriveVM);
            win.Owner = Window.GetWindow(this);
            // The owning window is disabled before the dialog opens, and nothing in this method
            // enables it again.
            win.Owner.IsEnabled = false;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the progress window closes, so this handler returns only
            // after the move window is gone.
            win.ShowDialog();
        }

        #region Dependency Properties
        /// <summary>
        /// When nothing sets this property it stays Visible, so the expand element shows by
        /// default.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty
            = DependencyProperty.Register("FullScreenExpandVisibility", typeof(Visibility), typeof(CloudDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)GetValue(FullScreenExpandVisibilityProperty); }
            set
            {
                SetValue(FullScreenExpandVisibilityProperty, value);
            }
        }
        #endregion
        private void LeftGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SyncLocation.Focus();
        }

        private void RightGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoToMyCloudDriveFolder.Focus();
        }
    }
}
