/*
 * Hosts the AElmeRa popup view and gives each new instance its own newly created
 * AElmeRaPopupViewModel as data context.
 */
using System.Windows.Controls;
using BriveDor.ViewModels.AElmeRas;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for AelmeRaPopup.xaml
    /// </summary>
    public partial class AelmeRaPopup : UserControl
    {
        public AelmeRaPopup()
        {
            InitializeComponent();
            this.DataContext = new AElmeRaPopupViewModel();
        }
    }
}
