/*
 * Shows the Cursor backup view, backed by its own AElmeRaBaseViewModel created with "Cursor". Each
 * time the control becomes visible, the view model reloads its CDP and schedule status, so the
 * view shows current values.
 */
using BriveDor.ViewModels.AElmeRas;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.CursorBackup
{
    public partial class CursorBackupControl : UserControl
    {
        public CursorBackupControl()
        {
            InitializeComponent();
            this.DataContext = new AElmeRaBaseViewModel("Cursor");
            this.IsVisibleChanged += CursorBackupControl_IsVisibleChanged;
        }

        private void CursorBackupControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The load only runs when the control's own Visibility setting is Visible, and it runs
            // again on each later show.
            if (this.Visibility == Visibility.Visible)
            {
                var vm = this.DataContext as AElmeRaBaseViewModel;
                vm?.LoadCDPAndScheduleStatus();
            }
        }
    }
}
