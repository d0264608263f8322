/*
 * Shows the SharePoint tab bound to MSSharePointControlViewModel.GetInstance, the object the
 * backup and restore views take their view models from.
 */
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.MS_SharePoint
{
    /// <summary>
    /// Interaction logic for MsSharePointCtrl.xaml
    /// </summary>
    public partial class MsSharePointCtrl : UserControl
    {
        /// <summary>
        /// A public field holding the DataContext object, so other code holding the control can
        /// reach the view model.
        /// </summary>
        public MSSharePointControlViewModel msSharePointControlViewModel;

        public MsSharePointCtrl()
        {
            InitializeComponent();
            msSharePointControlViewModel = MSSharePointControlViewModel.GetInstance;
            this.DataContext = msSharePointControlViewModel;
        }
    }
}
