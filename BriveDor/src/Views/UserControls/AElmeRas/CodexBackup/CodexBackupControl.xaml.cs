/*
 * Shows the Codex backup view, backed by its own AElmeRaBaseViewModel created with "Codex". It
 * asks that view model to load its CDP and schedule status each time the control becomes visible.
 */
using BriveDor.ViewModels.AElmeRas;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.CodexBackup
{
    public partial class CodexBackupControl : UserControl
    {
        public CodexBackupControl()
        {
            InitializeComponent();
            this.DataContext = new AElmeRaBaseViewModel("Codex");
            this.IsVisibleChanged += CodexBackupControl_IsVisibleChanged;
        }

        private void CodexBackupControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler runs on every IsVisible change, but the load only happens when the
            // control's own Visibility is Visible, so the status is read again each time the view
            // reappears.
            if (this.Visibility == Visibility.Visible)
            {
                var vm = this.DataContext as AElmeRaBaseViewModel;
                vm?.LoadCDPAndScheduleStatus();
            }
        }
    }
}
