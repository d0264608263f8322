/*
 * Loads the XAML of a progress bar control. The code-behind only calls InitializeComponent.
 */
using System.Windows;

namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for IndefiniteProgressBar.xaml
    /// </summary>
    public partial class IndefiniteProgressBar : System.Windows.Controls.UserControl
    {
        public IndefiniteProgressBar()
        {
            InitializeComponent();
        }
    }
}
