/*
 * Code-behind for a Hyper-V user control that builds its XAML content and then binds it to the
 * view model returned by HyperVControlViewModel.Instance.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.Hyperv;
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;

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
