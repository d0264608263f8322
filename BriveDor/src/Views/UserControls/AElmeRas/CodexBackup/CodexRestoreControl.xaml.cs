/*
 * Binds the Codex restore view to an AIRestoreBaseViewModel and activates it exactly once.
 * Activation happens right away if the control is visible at construction. Otherwise it waits for
 * the first IsVisibleChanged that reports visible, and that handler then detaches itself.
 */
using BriveDor.ViewModels.AElmeRas.Claude;
using BriveDor.ViewModels.Utility;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.CodexBackup
{
    public partial class CodexRestoreControl : UserControl
    {
        private System.Windows.Threading.DispatcherTimer _searchTimer = null;
        private TextBox _currentSearchBox = null;
        public CodexRestoreControl()
        {
            InitializeComponent();
            this.DataContext = new AIRestoreBaseViewModel("Codex");
            if (IsVisible)
            {
                ActivateViewModel();
            }
            else
            {
                IsVisibleChanged += CodexRestoreControl_IsVisibleChanged;
            }
        }

        private void CodexRestoreControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }
            // Detaching before the call stops any later show from running ActivateScreen again.
            IsVisibleChanged -= CodexRestoreControl_IsVisibleChanged;
            ActivateViewModel();
        }

        /// <summary>
        /// Does nothing if DataContext is not an AIRestoreBaseViewModel, because of the as-cast and
        /// ?. operator.
        /// </summary>
        private void ActivateViewModel()
        {
            (DataContext as AIRestoreBaseViewModel)?.ActivateScreen();
        }

        /// <summary>
        /// Passes the opening combo box to the shared search helper and discards any exception it
        /// raises.
        /// </summary>
        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                ComboBoxSearchHelper.Combo_DropDownOpened(sender as ComboBox);
            }
            catch (Exception)
            {
            }
        }
    }
}
