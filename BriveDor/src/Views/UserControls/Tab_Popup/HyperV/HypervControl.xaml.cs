/*
 * Shows the Hyper-V tab with HyperVControlViewModel.Instance as its DataContext, the same object
 * HypervBackup reads its view model from.
 */
using BriveDor.ViewModels.ServerBackup.Hyperv;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for HypervControl.xaml
    /// </summary>
    public partial class HypervControl : UserControl
    {
        public HypervControl()
        {
            InitializeComponent();
            this.DataContext = HyperVControlViewModel.Instance;
        }

    }
}
