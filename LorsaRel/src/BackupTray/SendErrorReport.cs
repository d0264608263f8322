using System;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.Utility;
using UserControls.Utility;

namespace BackupTray
{
    /// <summary>
    /// Error report: the user's description and the product's trace files, gathered into one report
    /// file in the product's app-data folder for support. Opened from the tray menu, or by the main
    /// application through the "senderr" start option ("FromMain": the form comes up on top).
    /// </summary>
    public class SendErrorReport : Form
    {
        private readonly Label lblDescription = new Label { Name = "lblDescription", Text = "Describe the problem:", AutoSize = true, Location = new Point(10, 10) };
        private readonly TextBox txtDescription = new TextBox { Name = "txtDescription", Multiline = true, Location = new Point(10, 30), Size = new Size(400, 150) };
        private readonly Button btnSend = new Button { Name = "btnSend", Text = "Send", Location = new Point(250, 190) };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(335, 190) };

        public SendErrorReport(string strFrom)
        {
            Name = "SendErrorReport";
            Text = "SendErrorReport";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 225);
            TopMost = strFrom == "FromMain";
            btnSend.Click += (s, e) => Send();
            btnCancel.Click += (s, e) => Hide();
            Controls.AddRange(new Control[] { lblDescription, txtDescription, btnSend, btnCancel });
        }

        /// <summary>Path of the last report written.</summary>
        public string ReportFile { get; private set; }

        public void RerenderWindow()
        {
            LocalizationUtility.RenderControls(this);
        }

        private void Send()
        {
            try
            {
                ReportFile = Util.WriteErrorReport(txtDescription.Text);
                MessageBox.Show(this, "The report was saved to " + ReportFile, Util.ProductName);
                txtDescription.Clear();
                Hide();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Util.ProductName);
            }
        }
    }
}
