/*
 * Binds the VMware control to the shared ServerBackupViewModel instance. When the control unloads
 * while the VMware backup progress tab is hidden, it clears the VMware login success flag.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    using IDComponent;
    using BriveDor.ViewModels.ServerBackup;
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for VMwareControl.xaml.
    /// </summary>
    public partial class VMWareControl: UserControl
    {
        private ServerBackupViewModel SSBViewModel;

        public VMWareControl()
        {
            this.InitializeComponent();
            this.SSBViewModel = ServerBackupViewModel.Instance;
            this.DataContext = this.SSBViewModel;
        }

        private void VmwareControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A visible progress tab leaves the login flag as it was.
            if (!VMWareViewModel.Instance.VMwareBackupVM.IsProgressTabVisible)
            {
                BriveDor.ViewModels.ServerBackup.ServerBackupViewModel.Instance.IsVMwareLoginSuccess = false;
            }
        }
    }
}
