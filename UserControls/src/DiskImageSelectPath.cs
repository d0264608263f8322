using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// Picks the destination of an image-style backup (disk image, SQL Server dumps): a local or
    /// network folder on the local tab; the online tab stands for the account.
    /// </summary>
    public class DiskImageSelectPath : Form
    {
        /// <summary>
        /// One destination tab: the folder chosen and how the tab is used.
        /// </summary>
        public class SelectPathPanel : UserControl
        {
            private readonly TextBox txtLocation = new TextBox { Name = "txtLocation", Location = new Point(10, 10), Width = 300 };

            public SelectPathPanel(bool canBrowse)
            {
                Controls.Add(txtLocation);
                if (canBrowse)
                {
                    var btnBrowse = new Button { Name = "btnBrowse", Text = "Browse", Location = new Point(320, 8) };
                    btnBrowse.Click += (s, e) =>
                    {
                        using (var dialog = new LocalFolderBrowseDialog { IncludeNetworkDrive = true })
                            if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                                CurrentLocation = dialog.SelectedFolder;
                    };
                    Controls.Add(btnBrowse);
                }
            }

            /// <summary>
            /// True to look for existing backup sets in the folder picked.
            /// </summary>
            public bool ScanForBackupSet { get; set; }

            /// <summary>
            /// True when the destination is picked for a backup (false: only a location).
            /// </summary>
            public bool ToBackup { get; set; }

            public string CurrentLocation
            {
                get { return txtLocation.Text.Trim(); }
                set { txtLocation.Text = value; }
            }
        }

        public string m_BkpSetSizeValue;
        public SelectPathPanel localDiskImageSelectPath;
        public SelectPathPanel onlineDiskImageSelectPath;
        private readonly string backupKind;
        private readonly Label lblError = new Label { Name = "lblError", Dock = DockStyle.Bottom, Height = 20, ForeColor = Color.Red };

        public DiskImageSelectPath(string serverName, object drives, object selectedItems, string backupKind, string exePath)
        {
            this.backupKind = backupKind;
            Text = backupKind + " " + serverName;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(420, 170);
            localDiskImageSelectPath = new SelectPathPanel(true) { Name = "localDiskImageSelectPath", Dock = DockStyle.Fill };
            onlineDiskImageSelectPath = new SelectPathPanel(false) { Name = "onlineDiskImageSelectPath", Visible = false };
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = "OK" };
            btnOk.Click += (s, e) => Accept();
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(localDiskImageSelectPath);
            Controls.Add(onlineDiskImageSelectPath);
            Controls.Add(lblError);
            Controls.Add(pnlButtons);
            CancelButton = btnCancel;
        }

        private void Accept()
        {
            string location = localDiskImageSelectPath.CurrentLocation;
            if (location.Length == 0 || !Directory.Exists(IDComponent.Utility.Util.FixPath(location)))
            {
                lblError.Text = "Select an existing folder for the " + backupKind + " backup.";
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
