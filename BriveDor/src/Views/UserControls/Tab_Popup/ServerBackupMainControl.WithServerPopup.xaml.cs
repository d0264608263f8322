/*
 * Both controls take ServerBackupViewModel.Instance as their data context in the constructor, so
 * the bindings in their XAML read from the object that property returns.
 */
namespace BriveDor.Views.UserControls.Tab_Popup
{
    using System.Windows;
    using System.Windows.Controls;
    using BriveDor.ViewModels.ServerBackup;

    public partial class ServerBackupMainControl : UserControl
    {
        private ServerBackupViewModel SBViewModel;

        public ServerBackupMainControl()
        {
            this.InitializeComponent();
            this.SBViewModel = ServerBackupViewModel.Instance;
            // Assigned after InitializeComponent, so the XAML-built elements already exist and
            // take this data context.
            this.DataContext = this.SBViewModel;
        }
    }

    public partial class ServerPopup : UserControl
    {
        private ServerBackupViewModel SBViewModel;

        public ServerPopup()
        {
            this.InitializeComponent();
            this.SBViewModel = ServerBackupViewModel.Instance;
            this.DataContext = this.SBViewModel;
        }
    }
}
