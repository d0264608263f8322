/*
 * Code-behind for a WPF user control that uses ExchangeServerControlViewModel.Instance as its
 * DataContext and starts with BackupTab checked.
 */
using BriveDor.ViewModels.ServerBackup.ExchangeServer;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeServer
{
    /// <summary>
    /// Interaction logic for ExchangeServerControl.xaml
    /// </summary>
    public partial class ExchangeServerControl : UserControl
    {
        public ExchangeServerControl()
        {
            InitializeComponent();

            // Setting it explicitly overrides any DataContext this control would inherit from its
            // parent.
            this.DataContext = BriveDor.ViewModels.ServerBackup.ExchangeServer.ExchangeServerControlViewModel.Instance;
            this.BackupTab.IsChecked = true;

        }
    }

    
}
