/*
 * Shows the system state view and checks the BackupTab toggle during construction, so that tab
 * starts selected.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.System_State;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for SystemStateControl.xaml
    /// </summary>
    public partial class SystemStateControl : UserControl
    {
        public SystemStateControl()
        {
            InitializeComponent();
            BackupTab.IsChecked = true;
        }
    }
}
