/*
 * Code-behind for a settings user control whose constructor only loads the XAML-defined content,
 * with no further logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.Helpers;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.Settings;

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
