using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.Utility;

namespace BriveDor.IBwin.CommonCode
{
    /// <summary>
    /// Asks for the credentials of a network server and connects it; the connected path and the
    /// credentials are left in the static fields.
    /// </summary>
    public class CredentialsForNetworkPath : Form
    {
        public static string strNewUNC = string.Empty;
        public static string strUsername = string.Empty;
        public static string strPassword = string.Empty;

        private readonly string serverName;
        private readonly TextBox txtUser = new TextBox { Name = "txtUser", Location = new Point(100, 40), Width = 220 };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", Location = new Point(100, 70), Width = 220, UseSystemPasswordChar = true };
        private readonly Label lblError = new Label { Name = "lblError", Location = new Point(10, 100), Size = new Size(310, 20), ForeColor = Color.Red };

        public CredentialsForNetworkPath(string serverName)
        {
            this.serverName = serverName;
            Text = "Connect to " + serverName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(335, 160);
            var btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(160, 125) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(245, 125), DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) => Connect();
            Controls.AddRange(new Control[] {
                new Label { Text = "Credentials for " + serverName, Location = new Point(10, 12), AutoSize = true },
                new Label { Text = "User name", Location = new Point(10, 43), AutoSize = true }, txtUser,
                new Label { Text = "Password", Location = new Point(10, 73), AutoSize = true }, txtPassword,
                lblError, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void Connect()
        {
            var errors = new List<string>();
            string newPath = string.Empty;
            if (!new Util(Util.GetLocalPath(), Application.StartupPath).CheckNetUseCommand(serverName, txtUser.Text.Trim(), txtPassword.Text, ref errors, ref newPath, string.Empty))
            {
                lblError.Text = errors.Count > 0 ? errors[0] : "Could not connect to " + serverName;
                return;
            }
            strNewUNC = newPath;
            strUsername = txtUser.Text.Trim();
            strPassword = txtPassword.Text;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
