/*
 * Code-behind for a WPF user control that builds its XAML content and starts with BackupTab
 * checked.
 */
using BriveDor.ViewModels.ServerBackup.ExchangeBrickLevel;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeBrickLevel
{
    /// <summary>
    /// Interaction logic for ExchangeBrickControl.xaml
    /// </summary>
    public partial class ExchangeBrickControl : UserControl
    {
        public ExchangeBrickControl()
        {
            InitializeComponent();
            // Needs InitializeComponent to run first, because that call creates BackupTab.
            this.BackupTab.IsChecked = true;

        }
    }
}
