/*
 * Hosts the VMware tab bound to the shared server backup view model; on unload it clears the
 * VMware login flag unless the backup progress tab is visible, which keeps the login state while a
 * backup is shown.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    using BriveDor.ViewModels.ServerBackup;
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for VMWareControl.xaml
    /// </summary>
    public partial class VMWareControl : UserControl
    {
        private ServerBackupViewModel SSBViewModel;

        public VMWareControl()
        {
            this.InitializeComponent();
            this.SSBViewModel = ServerBackupViewModel.Instance;
            this.DataContext = this.SSBViewModel;
        }

        private void VmwareControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!VMWareViewModel.Instance.VMwareBackupVM.IsProgressTabVisible)
            {
                ServerBackupViewModel.Instance.IsVMwareLoginSuccess = false;
            }
        }
    }
}
