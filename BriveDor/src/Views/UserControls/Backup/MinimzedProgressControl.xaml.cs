/*
 * Loads the control's XAML layout, then points its data bindings at the object returned by the
 * static ProgressViewModel.Instance property.
 */
using BriveDor.ViewModels.Backup;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Backup
{
    /// <summary>
    /// Interaction logic for MinimzedProgressControl.xaml
    /// </summary>
    public partial class MinimzedProgressControl : UserControl
    {
        public MinimzedProgressControl()
        {
            InitializeComponent();
            // Assigning DataContext here replaces any data context the control would otherwise
            // inherit from its parent element.
            this.DataContext = ProgressViewModel.Instance;
        }
    }
}
