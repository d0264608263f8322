/*
 * Loads the DiskCloneControl XAML layout and binds it to CCBackupViewModel.Instance, the same
 * member CCBackupControl reads.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;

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
            // Child elements inherit this DataContext, so bindings declared in the XAML resolve
            // against this view model.
            DataContext = CCBackupViewModel.Instance;
        }
    }
}
