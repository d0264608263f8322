/*
 * Modal dialog that sends the entered server, user and password as a SQLLoginCommand over the
 * shared TCPClientWrapper connection, then waits for the service's database-list reply. Login
 * subscribes to MessageReceived and raises StopServicePolling before sending. The handler moves
 * itself onto the UI thread and raises the event again. It then either shows an error or stores
 * the databases and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using IDComponent.Utility;

namespace AdvanceBackup.SQLServer
{
    /// <summary>
    /// Signs in to a SQL Server instance through the service: sends the credentials over TCP
    /// and closes with OK once the service answers with the instance's databases.
    /// </summary>
    public class SQLLogin : Form
    {
        /// <summary>
        /// Matches the MessageReceived handler signature, so the handler can queue itself onto the
        /// UI thread with BeginInvoke.
        /// </summary>
        public delegate void ParameterizedMethodInvoker(object sender, TCPMessage message);

        /// <summary>
        /// Raised with "1" just before the login command is sent, and with "0" once a database-list
        /// response arrives.
        /// </summary>
        public event EventHandler<Util.StatusEventArgs> StopServicePolling;

        private readonly TextBox txtServer = new TextBox { Name = "txtServer", Location = new Point(110, 15), Width = 240 };
        private readonly TextBox txtUser = new TextBox { Name = "txtUser", Location = new Point(110, 45), Width = 240 };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", Location = new Point(110, 75), Width = 240, UseSystemPasswordChar = true };
        private readonly Label lblError = new Label { Name = "lblError", Location = new Point(10, 105), Size = new Size(340, 20), ForeColor = Color.Red };
        private readonly Button btnLogin = new Button { Name = "btnLogin", Text = "Login", Location = new Point(195, 130) };

        public AppDetails ApplicationDetails { get; set; }
        public List<DatabaseDetail> Databases { get; private set; } = new List<DatabaseDetail>();
        public List<string> SimpleDbList { get; private set; } = new List<string>();

        public string ServerName
        {
            // Trimmed, so a server name of only spaces counts as empty in Login.
            get { return txtServer.Text.Trim(); }
        }

        public string UserName
        {
            get { return txtUser.Text.Trim(); }
        }

        public string Password
        {
            // Not trimmed, so any spaces in the password are kept.
            get { return txtPassword.Text; }
        }

        public SQLLogin()
        {
            Text = "SQL Server login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(365, 165);
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(280, 130), DialogResult = DialogResult.Cancel };
            btnLogin.Click += (s, e) => Login();
            Controls.AddRange(new Control[] {
                new Label { Text = "Server", Location = new Point(10, 18), AutoSize = true }, txtServer,
                new Label { Text = "User name", Location = new Point(10, 48), AutoSize = true }, txtUser,
                new Label { Text = "Password", Location = new Point(10, 78), AutoSize = true }, txtPassword,
                lblError, btnLogin, btnCancel });
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
            // TCPClientWrapper.Instance outlives the form; unsubscribing here stops a late
            // response from reaching a closed form.
            FormClosed += (s, e) => TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
        }

        private void Login()
        {
            // Nothing is sent without a server name; user name and password may be empty.
            if (ServerName.Length == 0)
            {
                lblError.Text = "Enter the SQL Server instance.";
                return;
            }
            lblError.Text = string.Empty;
            // The button stays disabled, with the wait cursor, until a database-list response
            // arrives; no timeout is applied here.
            btnLogin.Enabled = false;
            Cursor = Cursors.WaitCursor;
            // Removing the handler first keeps a single subscription when Login runs again after a
            // failed attempt.
            TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
            TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("1"));
            TCPClientWrapper.Instance.SendMessage(new SQLLoginCommand(UserName, Password, ServerName));
        }

        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            // Other traffic on the shared connection is ignored, as are responses to other
            // commands.
            if (!(message is AdvanceBackupResponse response) || response.CommandType != AdvanceCommands.GetDatabaseList)
                return;
            // The event may fire on a non-UI thread; the re-queued call repeats the type check on
            // the UI thread before touching any controls.
            if (InvokeRequired)
            {
                BeginInvoke(new ParameterizedMethodInvoker(Instance_MessageReceived), sender, message);
                return;
            }
            StopServicePolling?.Invoke(this, new Util.StatusEventArgs("0"));
            Cursor = Cursors.Default;
            btnLogin.Enabled = true;
            var databases = response.Response as List<DatabaseDetail>;
            // Failure covers both an unsuccessful response and a Response that isn't a
            // List<DatabaseDetail>; the form stays open for another try.
            if (!response.IsSuccess || databases == null)
            {
                lblError.Text = "Could not sign in to " + ServerName + ".";
                return;
            }
            Databases = databases;
            // A missing simple list becomes an empty one, so callers need not check for null.
            SimpleDbList = response.SimpleDBList ?? new List<string>();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
