using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackupTray
{
    /// <summary>
    /// The tray's pop-up above the notification area: the status panel ("status": current activity),
    /// the summary after a scheduled run ("desktopnotification": counts and next run) and the error
    /// panel ("errornotification": the text set by SetErrorMessage).
    /// </summary>
    public class DesktopNotify : Form
    {
        private readonly Label lblUserName = new Label { Name = "lblUserName", AutoSize = true, Location = new Point(10, 10) };
        private readonly Label lblMessage = new Label { Name = "lblMessage", Location = new Point(10, 35), Size = new Size(330, 110) };
        private readonly LinkLabel lnkUpgrade = new LinkLabel { Name = "lnkUpgrade", AutoSize = true, Location = new Point(10, 150), Text = "Upgrade" };
        private readonly Button btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(265, 145) };
        private string m_ErrorMessage = string.Empty;
        private string m_SyncProgress = string.Empty;

        public DesktopNotify()
        {
            Name = "DesktopNotify";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(350, 180);
            btnClose.Click += (s, e) => Hide();
            lnkUpgrade.LinkClicked += (s, e) => Util_OpenUpgrade();
            Controls.AddRange(new Control[] { lblUserName, lblMessage, lnkUpgrade, btnClose });
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
        }

        public ProgressType ProgressType { get; set; } = ProgressType.Backup;

        /// <summary>The panel the last InitialPanelSettings call chose.</summary>
        private string PanelName = string.Empty;

        public void SetUserName(string strUserName)
        {
            lblUserName.Text = strUserName;
        }

        public void SetErrorMessage(string strMessage)
        {
            m_ErrorMessage = strMessage ?? string.Empty;
        }

        /// <summary>Sync mode shows the latest sync tooltip under the status text.</summary>
        public void UpdateSyncProgress(string strMessage)
        {
            m_SyncProgress = strMessage ?? string.Empty;
            if (ProgressType == ProgressType.Sync && PanelName == "status")
            {
                lblMessage.Text = lblMessage.Text.Split('\n')[0] + "\n" + m_SyncProgress;
            }
        }

        /// <summary>
        /// Fills the panel: "status" shows strNextTransferTime as the current activity,
        /// "errornotification" the error text, "desktopnotification" the run's counts and the next run.
        /// The upgrade link shows when bShowUpgrade; bQuotaExceeded marks the text as an alert.
        /// </summary>
        public void InitialPanelSettings(string strPanel, long nTotCnt, long nTotSyncCnt, long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, bool bShowUpgrade, bool bQuotaExceeded, bool bSyncOnly)
        {
            PanelName = strPanel;
            lnkUpgrade.Visible = bShowUpgrade;
            lblMessage.ForeColor = bQuotaExceeded || strPanel == "errornotification" ? Color.Firebrick : SystemColors.ControlText;
            switch (strPanel)
            {
                case "errornotification":
                    lblMessage.Text = m_ErrorMessage;
                    break;
                case "status":
                    lblMessage.Text = strNextTransferTime + (ProgressType == ProgressType.Sync && m_SyncProgress.Length > 0 ? "\n" + m_SyncProgress : string.Empty);
                    break;
                default:
                    lblMessage.Text = (bSyncOnly ? "" : "Files considered: " + nTotCnt + "\n")
                        + "Files in sync: " + nTotSyncCnt + "\n"
                        + "Files backed up: " + nTotBkdCnt + "\n"
                        + "Files failed: " + nTotErrCnt
                        + (string.IsNullOrEmpty(strNextTransferTime) ? "" : "\nNext run: " + strNextTransferTime);
                    break;
            }
        }

        private void Util_OpenUpgrade()
        {
            string link = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("UpgradeLink");
            if (link.Length > 0)
            {
                System.Diagnostics.Process.Start(link);
            }
        }
    }
}
