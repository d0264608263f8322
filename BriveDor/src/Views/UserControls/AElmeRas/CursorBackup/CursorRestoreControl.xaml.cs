/*
 * Shows the Cursor restore screen, backed by a new AIRestoreBaseViewModel created with "Cursor".
 * The view model's ActivateScreen runs exactly once: right away if the control is already visible
 * when it is built, otherwise on the first time it becomes visible. Opening the device combo's
 * drop-down is passed to the shared ComboBoxSearchHelper.
 */
using BriveDor.ViewModels.AElmeRas.Claude;
using BriveDor.ViewModels.Utility;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BriveDor.Views.UserControls.AElmeRas.CursorBackup
{
    public partial class CursorRestoreControl : UserControl
    {
        private DispatcherTimer _searchTimer;
        private TextBox _currentSearchBox;

        public CursorRestoreControl()
        {
            InitializeComponent();
            this.DataContext = new AIRestoreBaseViewModel("Cursor");
            // A control that is already visible never raises a later change to visible, so it has
            // to be activated here.
            if (this.IsVisible)
                ActivateViewModel();
            else
                this.IsVisibleChanged += CursorRestoreControl_IsVisibleChanged;
        }

        private void CursorRestoreControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible) return;
            // Unsubscribing before activating means that hiding and showing the control again does
            // not call ActivateScreen a second time.
            this.IsVisibleChanged -= CursorRestoreControl_IsVisibleChanged;
            ActivateViewModel();
        }

        private void ActivateViewModel()
        {
            (this.DataContext as AIRestoreBaseViewModel)?.ActivateScreen();
        }

        private void DeviceCombo_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                ComboBoxSearchHelper.Combo_DropDownOpened(sender as ComboBox);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
