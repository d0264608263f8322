/*
 * Loads the XAML of a server backup progress bar control. It sets no DataContext, so its bindings
 * use the one inherited from its parent.
 */
using System.Windows;

namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for ServerBackupProgresssBarControl.xaml
    /// </summary>
    public partial class ServerBackupProgresssBarControl : System.Windows.Controls.UserControl
    {
        public ServerBackupProgresssBarControl()
        {
            InitializeComponent();
        }
    }
}
