/*
 * Code-behind that loads the search header's XAML layout through InitializeComponent and defines
 * no handlers, fields or properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Restore
{
    /// <summary>
    /// Interaction logic for RestoreSearchHeaderControl.xaml
    /// </summary>
    public partial class RestoreSearchHeaderControl : UserControl
    {
        public RestoreSearchHeaderControl()
        {
            InitializeComponent();
        }


    }
}
