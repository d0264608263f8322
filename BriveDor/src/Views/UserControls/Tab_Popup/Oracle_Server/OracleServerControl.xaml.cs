using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerControl.xaml
    /// </summary>
    public partial class OracleServerControl : UserControl
    {
        public OracleServerControl()
        {
            // DataContext is set before InitializeComponent, so bindings resolve against the
            // shared singleton as they are created.
            DataContext = OracleServerControlViewModel.GetInstance;
            InitializeComponent();
            // Each opening of the Oracle screen checks the Oracle install and starts at the login.
            OracleServerControlViewModel.GetInstance.LoadLoginWindow();
        }
        
    }
}
