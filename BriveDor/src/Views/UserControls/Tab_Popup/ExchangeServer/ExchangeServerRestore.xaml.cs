/*
 * Restore view for Exchange Server. After loading its XAML it only sets its DataContext to the
 * restore view model of the shared ExchangeServerControlViewModel instance.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeServer
{
    using BriveDor.ViewModels.ServerBackup.ExchangeServer;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExchangeServerRestore.xaml
    /// </summary>
    public partial class ExchangeServerRestore : UserControl
    {
        public ExchangeServerRestore()
        {
            this.InitializeComponent();
            this.DataContext = ExchangeServerControlViewModel.Instance.ExchangeServerRestoreVM;
        }
    }
}
