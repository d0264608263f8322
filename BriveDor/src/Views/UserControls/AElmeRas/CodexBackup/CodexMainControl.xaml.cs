/*
 * Hosts the Codex main view, with no logic beyond loading its markup.
 */
using System.Windows.Controls;
namespace BriveDor.Views.UserControls.AElmeRas.CodexBackup
{
    public partial class CodexMainControl : UserControl
    {
        public CodexMainControl()
        {
            InitializeComponent();
        }
    }
}
