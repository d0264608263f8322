/*
 * Hosts the brick-level Exchange tabs and, once its XAML is loaded, checks the backup tab so that
 * tab is shown first.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.ExchangeBrickLevel
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExchangeBrickControl.xaml
    /// </summary>
    public partial class ExchangeBrickControl : UserControl
    {
        public ExchangeBrickControl()
        {
            InitializeComponent();
            BackupTab.IsChecked = true;
        }
    }
}
