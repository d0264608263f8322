/*
 * Builds the SharePoint control's XAML content, then keeps the view model from
 * MSSharePointControlViewModel.GetInstance in a public field and makes it the data context for
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using BriveDorUtility.Utility;

namespace BriveDor.Views.UserControls.Tab_Popup.MS_SharePoint
{
    /// <summary>
    /// Interaction logic for MsSharePointCtrl.xaml
    /// </summary>
    public partial class MsSharePointCtrl : UserControl
    {
        /// <summary>
        /// Holds the same reference that the constructor assigns as DataContext.
        /// </summary>
        public MSSharePointControlViewModel msSharePointControlViewModel;
        public MsSharePointCtrl()
        {
            InitializeComponent();
            this.msSharePointControlViewModel = MSSharePointControlViewModel.GetInstance;
            this.DataContext = this.msSharePointControlViewModel;
        }
    }
}
