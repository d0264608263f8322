/*
 * Code-behind that only loads the XAML layout of the local restore options control and adds no
 * logic.
 */
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Restore
{
    /// <summary>
    /// Interaction logic for LocalRestoreOptions.xaml
    /// </summary>
    public partial class LocalRestoreOptions : UserControl
    {
        public LocalRestoreOptions()
        {
            InitializeComponent();
        }
    }
}
