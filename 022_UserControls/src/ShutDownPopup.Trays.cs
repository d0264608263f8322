using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// Small always-on-top notice shown while the computer shuts down with a job still running;
    /// the owner sets the text with ShowMessage and hides it again.
    /// </summary>
    public class ShutDownPopup : Form
    {
        private readonly Label lblMessage = new Label { Name = "lblMessage", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public ShutDownPopup()
        {
            Name = "ShutDownPopup";
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90);
            Controls.Add(lblMessage);
        }

        public void ShowMessage(string message)
        {
            lblMessage.Text = message;
            Show();
        }
    }
}
