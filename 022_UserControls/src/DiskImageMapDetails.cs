using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.Utility;

namespace UserControls
{
    /// <summary>
    /// Asks for the credentials of a mapped network drive and connects its share, so the
    /// service can reach files on it by UNC path.
    /// </summary>
    public class DiskImageMapDetails : Form
    {
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;

        private readonly string uncPath;
        private readonly TextBox txtUser = new TextBox { Name = "txtUser", Location = new Point(100, 45), Width = 220 };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", Location = new Point(100, 75), Width = 220, UseSystemPasswordChar = true };
        private readonly Label lblError = new Label { Name = "lblError", Location = new Point(10, 105), Size = new Size(310, 20), ForeColor = Color.Red };

        public DiskImageMapDetails(string driveLetter, string uncPath)
        {
            this.uncPath = uncPath;
            Text = "Mapped drive " + driveLetter;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(335, 165);
            var btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(160, 130) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(245, 130), DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) => Connect();
            Controls.AddRange(new Control[] {
                new Label { Text = driveLetter + ": is " + uncPath, Location = new Point(10, 15), AutoSize = true },
                new Label { Text = "User name", Location = new Point(10, 48), AutoSize = true }, txtUser,
                new Label { Text = "Password", Location = new Point(10, 78), AutoSize = true }, txtPassword,
                lblError, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void Connect()
        {
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("1"));
            var errors = new List<string>();
            string newPath = string.Empty;
            bool connected = new Util(Util.GetLocalPath(), Application.StartupPath).CheckNetUseCommand(uncPath, txtUser.Text.Trim(), txtPassword.Text, ref errors, ref newPath, string.Empty);
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("0"));
            if (!connected)
            {
                lblError.Text = errors.Count > 0 ? errors[0] : "Could not connect to " + uncPath;
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
