/*
 * Shows a Windows Forms dialog that asks for a network share's user name and password. The view
 * model does the connecting. The Connect button copies the typed text into the model and calls
 * Connect. On success the dialog closes; on failure it shows the model's ErrorMessage and stays
 * open for another try. After the dialog has closed, the method returns the model's Result,
 * whether the user connected, cancelled or closed the window.
 */
using System.Windows.Forms;
using IDUserControlLib.ViewModels.Folder_Selection;

namespace IDUserControlLib.ViewModels.Window_Services
{
    /// <summary>
    /// Windows that programs without WPF (the console tools) show; built on Windows Forms.
    /// </summary>
    public static class WindowService
    {
        /// <summary>Who asks for the window.</summary>
        public enum WindowType
        {
            Default,
            MAPPEDDRIVECONTEXTMENU
        }

        /// <summary>
        /// Asks for the credentials of a network share and connects to it; true when connected
        /// (the credentials are then saved as the drive's map details).
        /// </summary>
        public static bool ShowMapDriveAuthenticationWindow(string driveLetter, string uncPath, WindowType windowType)
        {
            // The third constructor argument is false only when the caller is the
            // MAPPEDDRIVECONTEXTMENU path.
            var viewModel = new MapDriveAuthWindowViewModel(driveLetter, uncPath, windowType != WindowType.MAPPEDDRIVECONTEXTMENU);
            using (var form = new Form())
            {
                // The caption shows the share path, since the dialog has no other text naming it.
                form.Text = uncPath;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                // Column 0 holds the labels and Connect, and column 1 holds the inputs, the error
                // text and Cancel. The rows are set explicitly so the error label sits just above
                // the buttons.
                var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
                var user = new TextBox { Width = 220 };
                var password = new TextBox { Width = 220, UseSystemPasswordChar = true };
                var error = new Label { AutoSize = true, ForeColor = System.Drawing.Color.Firebrick };
                var connect = new Button { Text = "Connect", AutoSize = true };
                // With this DialogResult and with CancelButton set, both a click and Escape close
                // the dialog without calling Connect.
                var cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
                layout.Controls.Add(new Label { Text = "Username", AutoSize = true }, 0, 0);
                layout.Controls.Add(user, 1, 0);
                layout.Controls.Add(new Label { Text = "Password", AutoSize = true }, 0, 1);
                layout.Controls.Add(password, 1, 1);
                layout.Controls.Add(error, 1, 2);
                layout.Controls.Add(connect, 0, 3);
                layout.Controls.Add(cancel, 1, 3);
                form.Controls.Add(layout);
                form.AcceptButton = connect;
                form.CancelButton = cancel;

                // A failed connect leaves the dialog open and shows the reason, so the user can
                // retry without reopening it.
                connect.Click += (s, e) =>
                {
                    viewModel.Username = user.Text;
                    viewModel.Password = password.Text;
                    if (viewModel.Connect())
                        form.Close();
                    else
                        error.Text = viewModel.ErrorMessage;
                };
                // ShowDialog returns after a successful connect, Cancel, Escape or a title-bar
                // close.
                form.ShowDialog();
            }
            // The view model outlives the disposed form, so its Result can still be read here.
            return viewModel.Result;
        }
    }
}
