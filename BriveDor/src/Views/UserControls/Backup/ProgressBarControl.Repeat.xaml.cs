/*
 * Initializes the XAML-defined control and sets its DataContext to the object from
 * ProgressViewModel.Instance, so its bindings resolve against that view model.
 */
using BriveDor.ViewModels.Backup;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Backup
{
    /// <summary>
    /// Interaction logic for ProgressBarControl.xaml
    /// </summary>
    public partial class ProgressBarControl : UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
            DataContext = ProgressViewModel.Instance;
        }
    }
}
