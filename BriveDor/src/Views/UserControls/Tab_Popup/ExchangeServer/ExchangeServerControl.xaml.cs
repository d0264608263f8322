/*
 * Exchange Server tab host bound to the shared ExchangeServerControlViewModel instance. After the
 * DataContext is set, it checks the backup tab so that tab opens first.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeServer
{
    using BriveDor.ViewModels.ServerBackup.ExchangeServer;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExchangeServerControl.xaml
    /// </summary>
    public partial class ExchangeServerControl : UserControl
    {
        public ExchangeServerControl()
        {
            InitializeComponent();
            this.DataContext = ExchangeServerControlViewModel.Instance;
            BackupTab.IsChecked = true;
        }
    }
}
