using System.Drawing;
using System.Windows.Forms;
using IDComponent.AppResource;
using IDComponent.Utility;
using UserControls;
using UserControls.Utility;

namespace BackupTray
{
    /// <summary>
    /// "Manage all scheduled jobs" window of the tray: the schedule panel with the list of every
    /// scheduled set of the user logged into the app.
    /// </summary>
    public class ManageScheduler : Form
    {
        public SchControl ManageSch;

        public ManageScheduler()
        {
            string localPath = string.Empty, exePath = string.Empty, userName = string.Empty;
            new FileReadWrite().GetLocalandAppDataPath(ref localPath, ref exePath);
            new Util(localPath, exePath).ReadUserProfile(localPath + ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\",
                ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI"), ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "UserName", ref userName);
            ManageSch = new SchControl(new SchGlobalOperation(localPath.TrimEnd('\\'), exePath, userName.Trim()), ResourceDictionary.Resources.GetResource("Id"), string.Empty, true);
            Name = "ManageScheduler";
            Text = Util.ProductName;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(Screen.PrimaryScreen.WorkingArea.Width < ManageSch.Width ? Screen.PrimaryScreen.WorkingArea.Width : ManageSch.Width, ManageSch.Height);
            Controls.Add(ManageSch);
            // the panel sets its own height (SchPanelResize): the window fits it rather than docking it
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); } };
        }

        /// <summary>Selects the first scheduled set of the list, so its schedule shows.</summary>
        public void IntializeSelectedRecord()
        {
            if (ManageSch.Sch_list_lv.Items.Count > 0)
            {
                ManageSch.Sch_list_lv.Items[0].Selected = true;
                ManageSch.Sch_list_lv.Focus();
            }
        }

        public void RerenderWindow()
        {
            LocalizationUtility.RenderControls(this);
        }
    }
}
