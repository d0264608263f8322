/*
 * Loads this control's XAML and binds it to the shared CCBackupViewModel.Instance instead of
 * creating its own view model.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;

namespace BriveDor.Views.UserControls.Tab_Popup.Clone_Computer_Backup
{
    /// <summary>
    /// Interaction logic for CCBackupControl.xaml
    /// </summary>
    public partial class CCBackupControl : UserControl
    {
        public CCBackupControl()
        {
            InitializeComponent();
            // DiskCloneControl binds to this same instance, so a change made in either view shows
            // in the other.
            this.DataContext = CCBackupViewModel.Instance;
        }

    }
}
