/*
 * Shows progress for a sync folder move, bound to a CloudDriveViewModel whose background worker
 * the constructor starts.
 */
using BriveDor.ViewModels.Cloud_Drive;
using System.ComponentModel;
using System.Windows;

namespace BriveDor.Views.Windows
{
    /// <summary>
    /// Interaction logic for SyncMoveProgressBarWindow.xaml
    /// </summary>
    public partial class SyncMoveProgressBarWindow
    {
        public SyncMoveProgressBarWindow()
        {
            InitializeComponent();
        }
        public SyncMoveProgressBarWindow(CloudDriveViewModel CloudViewModel)
        {
            InitializeComponent();
            DataContext = CloudViewModel;
            if (CloudViewModel.CloseAction == null)
            {
                // An existing CloseAction is kept; only a missing one is set to close this window.
                CloudViewModel.CloseAction = new System.Action(() => { Close(); });
            }
            // Started after InitializeComponent and DataContext, so bindings exist before the
            // worker reports.
            CloudViewModel.bgMoveSyncFolderWorkerCopy.RunWorkerAsync(CloudViewModel.newLocation);
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Owner.IsEnabled = true;
        }
    }
}
