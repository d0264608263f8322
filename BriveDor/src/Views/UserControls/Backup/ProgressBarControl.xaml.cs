/*
 * Shows backup progress by binding its XAML to the view model returned by
 * ProgressViewModel.Instance, not to one of its own.
 */
using BriveDor.ViewModels.Backup;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Backup
{
    /// <summary>
    /// Interaction logic for ProgressBarControl.xaml
    /// </summary>
    public partial class ProgressBarControl : System.Windows.Controls.UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
            this.DataContext = ProgressViewModel.Instance;
        }
    }
}
