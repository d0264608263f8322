using System.Windows;
using System.Windows.Input;
using BriveDor.ViewModels.ServerBackup.Hyperv;

namespace BriveDor.Views.Windows.Server_Backup.HyperV
{
    /// <summary>
    /// The Hyper-V restore steps as a dialog over the main window: the VMs chosen, then each
    /// restored over itself or under a new name, and Restore runs it.
    /// </summary>
    public partial class HyperVRestoreWindow : Window
    {
        public HyperVRestoreWindow()
        {
            InitializeComponent();
            // The restore view model comes from the shared Hyper-V screen, so the steps keep the
            // choices made on the restore tab.
            DataContext = HyperVControlViewModel.Instance.HyperVRestoreVM;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>The owner was disabled while this dialog was open.</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner != null)
                Owner.IsEnabled = true;
        }
    }
}
