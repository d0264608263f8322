/*
 * Code-behind for an indeterminate progress bar control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.CommonControls
{
    /// <summary>
    /// Interaction logic for IndefiniteProgressBar.xaml
    /// </summary>
    public partial class IndefiniteProgressBar : UserControl
    {
        public IndefiniteProgressBar()
        {
            InitializeComponent();
        }
    }
}
