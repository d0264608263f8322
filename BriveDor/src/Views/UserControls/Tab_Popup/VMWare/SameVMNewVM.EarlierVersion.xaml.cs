/*
 * Presents a confirm or cancel choice bound to a VMwareRestoreViewModel that becomes the
 * DataContext. Each button records the choice in IsConfirmed and then raises OkClicked or
 * CancelClicked, so the host can read the result from the sender when the event arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.VMWare;
using IDComponent.Utility;
using IDComponent.Utility.GenaralUtilities;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.Localization;
using System.Windows.Threading;
using Newtonsoft.Json;
using BriveDor.Views.UserControls.Tab_Popup.ServerBackup;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    /// <summary>
    /// Interaction logic for SameVMNewVM.xaml
    /// </summary>
    public partial class SameVMNewVM : UserControl
    {
        #region Events

        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;

        #endregion

        #region Properties

        /// <summary>
        /// False until OK is pressed; only the two click handlers below can change it.
        /// </summary>
        public bool IsConfirmed { get; private set; }

        #endregion

        #region Constructor

        public SameVMNewVM(VMwareRestoreViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        #endregion

        #region Events

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before the event is raised so handlers already see the final value.
            this.IsConfirmed = true;
            this.OkClicked?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsConfirmed = false;
            this.CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
