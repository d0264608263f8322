/*
 * Hosts the Claude main view, with no logic beyond loading its markup.
 */
using System.Windows.Controls;
namespace BriveDor.Views.UserControls.AElmeRas.ClaudeBackup
{
    public partial class ClaudeMainControl : UserControl
    {
        public ClaudeMainControl()
        {
            InitializeComponent();
        }
    }
}
