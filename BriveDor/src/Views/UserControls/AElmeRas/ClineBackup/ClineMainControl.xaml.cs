/*
 * Hosts the Cline main view, with no logic beyond loading its markup.
 */
using System.Windows.Controls;
namespace BriveDor.Views.UserControls.AElmeRas.ClineBackup
{
    public partial class ClineMainControl : UserControl
    {
        public ClineMainControl()
        {
            InitializeComponent();
        }
    }
}
