/*
 * Code-behind for the Cursor main view that only loads its XAML.
 */
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.AElmeRas.CursorBackup
{
    public partial class CursorMainControl : UserControl
    {
        public CursorMainControl()
        {
            InitializeComponent();
        }
    }
}
