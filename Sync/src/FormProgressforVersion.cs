using System;
using System.Drawing;
using System.Windows.Forms;
using Sync.Classes;

namespace Sync
{
    /// <summary>
    /// Shows the download progress of one file version while the engine restores it.
    /// EVSAPI.ExecuteEvsExeForVersion keeps the engine's process id in Tag and moves the bar.
    /// </summary>
    internal class FormProgressforVersion : Form
    {
        internal Label LabelConnecting;
        internal ProgressBar ProgressBarVersion;
        private readonly string userId;
        private readonly string password;
        private readonly string arguments;

        /// <summary>
        /// Engine error output of the finished download; empty when it succeeded.
        /// </summary>
        internal string ErrorOutput { get; private set; }

        internal FormProgressforVersion(string userId, string password, string arguments)
        {
            this.userId = userId;
            this.password = password;
            this.arguments = arguments;
            Text = LocalizationResourceManager.Instance.GetLocalizedString("LBLVERSIONRESTOREPROGHEADER");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 90);
            MaximizeBox = MinimizeBox = false;
            LabelConnecting = new Label { Location = new Point(12, 12), AutoSize = true, Text = LocalizationResourceManager.Instance.GetLocalizedString("LABELCONNECTING") };
            ProgressBarVersion = new ProgressBar { Location = new Point(12, 45), Size = new Size(336, 22) };
            Controls.Add(LabelConnecting);
            Controls.Add(ProgressBarVersion);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ErrorOutput = new EVSAPI(this).ExecuteEvsExeForVersion(userId, password, arguments);
            Close();
        }
    }
}
