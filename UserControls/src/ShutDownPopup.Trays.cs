using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// Small always-on-top notice for the computer shutting down while a job still runs.
    /// </summary>
    public class ShutDownPopup : Form
    {
        private readonly Label lblMessage = new Label { Name = "lblMessage", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = Utility.LocalizationUtility.GetLocalizedMessage("MSG_SHUTDOWN_JOB_RUNNING") };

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
    }
}
