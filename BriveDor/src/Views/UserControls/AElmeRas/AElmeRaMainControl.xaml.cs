/*
 * Hosts the AElmeRas main view and binds its XAML to the view model returned by
 * AElmeRaMainControlViewModel.Instance.
 */
using BriveDor.ViewModels.AElmeRas;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas
{
    public partial class AElmeRaMainControl : UserControl
    {
        public AElmeRaMainControl()
        {
            InitializeComponent();
            this.DataContext = AElmeRaMainControlViewModel.Instance;
        }
    }
}
