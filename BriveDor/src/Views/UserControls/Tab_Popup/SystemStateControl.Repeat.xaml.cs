/*
 * Selects the backup tab when the system state control is built.
 */
namespace BriveDor.Views.UserControls.Tab_Popup
{
    using IDComponent;
    using IDComponent.Utility;
    using BriveDor.ViewModels.ServerBackup;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SystemStateControl.xaml.
    /// </summary>
    public partial class SystemStateControl: UserControl
    {
        public SystemStateControl()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates BackupTab.
            this.BackupTab.IsChecked = true;
        }
    }
}
