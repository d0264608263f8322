/*
 * Builds the control from its XAML markup, then points its bindings at the object returned by
 * CCBackupViewModel.Instance.
 */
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
            // DiskCloneControl reads this same static member for its own bindings.
            DataContext = CCBackupViewModel.Instance;
        }
    }
}
