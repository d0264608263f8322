using System.Windows;
using BriveDor.ViewModels.ServerBackup.System_State;

namespace BriveDor.Views.Windows.Server_Backup.System_State
{
    /// <summary>
    /// Restore popup of the system state screen, opened modally from SystemStateRestoreControl;
    /// it shows the shared system state view model.
    /// </summary>
    public partial class RestoreSystemStateWindow : Window
    {
        public RestoreSystemStateWindow()
        {
            InitializeComponent();
            DataContext = SystemStateViewModel.Instance;
        }
    }
}
