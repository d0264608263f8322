/*
 * Code-behind for the server backup progress bar control, whose constructor only loads its XAML
 * and adds no logic.
 */
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for ServerBackupProgresssBarControl.xaml
    /// </summary>
    public partial class ServerBackupProgresssBarControl : UserControl
    {
        public ServerBackupProgresssBarControl()
        {
            InitializeComponent();
        }
    }
}
