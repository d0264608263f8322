using System.Drawing;
using System.Windows.Forms;

namespace BriveDor.IBwin.CommonCode
{
    /// <summary>
    /// Asks for the credentials of a network server and connects it; the connected path and the
    /// credentials are left in the static fields.
    /// </summary>
    public class CredentialsForNetworkPath : NetworkCredentialsForm
    {
        public static string strNewUNC = string.Empty;
        public static string strUsername = string.Empty;
        public static string strPassword = string.Empty;

        private readonly string serverName;

        public CredentialsForNetworkPath(string serverName)
            : base("Connect to " + serverName, "OK", 100, 220, new Label { Text = "Credentials for " + serverName, Location = new Point(10, 15), AutoSize = true })
        {
            this.serverName = serverName;
        }

        protected override void Connect()
        {
            if (!TryConnect(serverName, out string newPath))
                return;
            strNewUNC = newPath;
            strUsername = txtUser.Text.Trim();
            strPassword = txtPassword.Text;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
