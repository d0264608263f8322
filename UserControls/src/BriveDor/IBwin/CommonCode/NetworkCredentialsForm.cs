using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.Utility;

namespace BriveDor.IBwin.CommonCode
{
    /// <summary>
    /// Base of the dialogs that connect a network path with a user name and password: the two
    /// boxes below the dialog's own first row, the error line, OK/Cancel, and the connection.
    /// </summary>
    public abstract class NetworkCredentialsForm : Form
    {
        protected readonly TextBox txtUser = new TextBox { Name = "txtUser" };
        protected readonly TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
        protected readonly Label lblError = new Label { Name = "lblError", ForeColor = Color.Red };

        /// <summary>firstRow holds the controls of the top row; the boxes stand at fieldX, fieldWidth wide.</summary>
        protected NetworkCredentialsForm(string title, string okText, int fieldX, int fieldWidth, params Control[] firstRow)
        {
            int width = fieldX + fieldWidth + 15;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(width, 165);
            txtUser.Location = new Point(fieldX, 45);
            txtPassword.Location = new Point(fieldX, 75);
            txtUser.Width = txtPassword.Width = fieldWidth;
            lblError.Location = new Point(10, 105);
            lblError.Size = new Size(width - 25, 20);
            var btnOk = new Button { Name = "btnOk", Text = okText, Location = new Point(width - 175, 130) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(width - 90, 130), DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) => Connect();
            Controls.AddRange(firstRow);
            Controls.AddRange(new Control[] {
                new Label { Text = "User name", Location = new Point(10, 48), AutoSize = true }, txtUser,
                new Label { Text = "Password", Location = new Point(10, 78), AutoSize = true }, txtPassword,
                lblError, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>OK: connects and, when that works, closes the dialog.</summary>
        protected abstract void Connect();

        /// <summary>Connects path with the entered credentials; a failure is shown in the error line.</summary>
        protected bool TryConnect(string path, out string newPath)
        {
            var errors = new List<string>();
            newPath = string.Empty;
            if (new Util(Util.GetLocalPath(), Application.StartupPath).CheckNetUseCommand(path, txtUser.Text.Trim(), txtPassword.Text, ref errors, ref newPath, string.Empty))
                return true;
            lblError.Text = errors.Count > 0 ? errors[0] : "Could not connect to " + path;
            return false;
        }
    }
}
