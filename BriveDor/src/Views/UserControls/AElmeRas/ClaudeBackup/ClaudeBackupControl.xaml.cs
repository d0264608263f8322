/*
 * Binds the Claude backup view to an AElmeRaBaseViewModel and reloads its status each time the
 * control is shown.
 */
using BriveDor.ViewModels.AElmeRas;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.ClaudeBackup
{
    /// <summary>
    /// Interaction logic for ClaudeBackupControl.xaml
    /// </summary>
    public partial class ClaudeBackupControl : UserControl
    {
        public ClaudeBackupControl()
        {
            InitializeComponent();
            
            this.DataContext = new AElmeRaBaseViewModel("Claude");
            this.IsVisibleChanged += ClaudeBackupControl_IsVisibleChanged;
        }

        /// <summary>
        /// The event fires on both showing and hiding and the handler stays subscribed. The
        /// Visibility check limits reloading to times when this control's own Visibility is
        /// Visible.
        /// </summary>
        private void ClaudeBackupControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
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
