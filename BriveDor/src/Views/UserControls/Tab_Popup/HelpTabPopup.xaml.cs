using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup
{
    /// <summary>
    /// Interaction logic for HelpTabPopup.xaml
    /// </summary>
    public partial class HelpTabPopup : UserControl
    {
        /// <summary>
        /// Sets no DataContext in code, so bindings use whatever XAML or the parent supplies.
        /// </summary>
        public HelpTabPopup()
        {
            InitializeComponent();
        }
    }
}
