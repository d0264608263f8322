/*
 * Code-behind for the system state restore view, bound to SystemStateViewModel.Instance. The
 * restore button opens RestoreSystemStateWindow as a modal dialog centered over the window that
 * hosts this control, and help hyperlinks are opened through Util.OpenHelpUrl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using IDComponent.Utility;
using BriveDor.ViewModels.ServerBackup.System_State;
using BriveDor.Views.Windows.Server_Backup.System_State;

namespace BriveDor.Views.UserControls.Tab_Popup.System_State
{
    /// <summary>
    /// Interaction logic for SystemStateRestoreControl.xaml
    /// </summary>
    public partial class SystemStateRestoreControl : UserControl
    {
        #region Init

        private SystemStateViewModel SSViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SystemStateRestoreControl()
        {
            InitializeComponent();
            SSViewModel = SystemStateViewModel.Instance;
            this.DataContext = SSViewModel;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes restore system state popup window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreButtonClick(object sender, RoutedEventArgs e)
        {
            new RestoreSystemStateWindow()
            {
                // Window.GetWindow finds the window hosting this control, so the dialog is owned
                // by that window and centered on it. ShowDialog blocks until the dialog closes.
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Util.OpenHelpUrl(e.Uri.AbsoluteUri);
            // Marks the navigation request as handled after OpenHelpUrl has been called with the
            // link's absolute address.
            e.Handled = true;
        }

        #endregion
    }
}
