/*
 * Code-behind whose only work is loading this control's XAML layout in the constructor; it adds no
 * handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Restore
{
    /// <summary>
    /// Interaction logic for RestoreDedupTrashControl.xaml
    /// </summary>
    public partial class RestoreDedupTrashControl : UserControl
    {
        public RestoreDedupTrashControl()
        {
            InitializeComponent();
        }
    }
}
