/*
 * Binds the Cline backup view to an AElmeRaBaseViewModel and reloads its status each time the
 * control is shown.
 */
using BriveDor.ViewModels.AElmeRas;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.ClineBackup
{
    /// <summary>
    /// Interaction logic for ClineBackupControl.xaml
    /// </summary>
    public partial class ClineBackupControl : UserControl
    {
        public ClineBackupControl()
        {
            InitializeComponent();

            this.DataContext = new AElmeRaBaseViewModel("Cline");
            this.IsVisibleChanged += CursorBackupControl_IsVisibleChanged;
        }

        /// <summary>
        /// Runs on every visibility change in either direction and stays subscribed. It reloads
        /// only when this control's Visibility property is Visible.
        /// </summary>
        private void CursorBackupControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (this.DataContext is AElmeRaBaseViewModel viewModel)
                {
                    viewModel.LoadCDPAndScheduleStatus();
                }
            }
        }
    }
}
