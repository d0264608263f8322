/*
 * Loads the disk clone XAML and binds it to the CCBackupViewModel singleton that CCBackupControl
 * also uses, so both views share one state.
 */
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using System.Windows.Controls;
using System.Windows;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for DiskCloneControl.xaml
    /// </summary>
    public partial class DiskCloneControl : UserControl
    {
        public DiskCloneControl()
        {
            InitializeComponent();

            this.DataContext = CCBackupViewModel.Instance;
        }
    }
}
