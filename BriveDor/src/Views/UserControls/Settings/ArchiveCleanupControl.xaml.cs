/*
 * Code-behind for a settings user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for ArchiveCleanupControl.xaml
    /// </summary>
    public partial class ArchiveCleanupControl : UserControl
    {
        public ArchiveCleanupControl()
        {
            InitializeComponent();
        }
    }
}
