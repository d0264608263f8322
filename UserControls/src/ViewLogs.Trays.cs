/*
 * Lists the file names in the user's LOGS folder and reloads them each time the form is shown. A
 * double click opens a file through the shell. Delete removes every selected file, reloads the
 * list, then raises LogItemDeleted once.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using UserControls.Utility;

namespace UserControls
{
    /// <summary>
    /// Lists the operation logs of a user (IBCOMMON\&lt;user&gt;\LOGS under the local path): open one
    /// with a double click, delete the selected ones (LogItemDeleted tells the owner).
    /// </summary>
    public class ViewLogs : Form
    {
        private readonly string m_LocalPath;
        private readonly ListBox lstLogs = new ListBox { Name = "lstLogs", SelectionMode = SelectionMode.MultiExtended, Location = new Point(10, 10), Size = new Size(380, 220) };
        private readonly Button btnDelete = new Button { Name = "btnDelete", Text = "Delete", Location = new Point(315, 240) };

        public event EventHandler LogItemDeleted;

        public ViewLogs(string strLocalPath, string strExePath)
        {
            m_LocalPath = strLocalPath ?? string.Empty;
            Name = "ViewLogs";
            Text = "Logs";
            ClientSize = new Size(400, 275);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { lstLogs, btnDelete });
            // When several names are selected, SelectedItem is the first one, so only that file
            // opens.
            lstLogs.DoubleClick += (s, e) => { if (lstLogs.SelectedItem != null) Process.Start(Path.Combine(LogFolder, (string)lstLogs.SelectedItem)); };
            btnDelete.Click += (s, e) => DeleteSelected();
            VisibleChanged += (s, e) => { if (Visible) LoadLogs(); };
        }

        public string UserName { get; set; } = string.Empty;

        public string LogFolder => Path.Combine(Path.Combine(Path.Combine(m_LocalPath.Replace('\\', Path.DirectorySeparatorChar), "IBCOMMON"), UserName.Trim()), "LOGS");

        public void RerenderWindow()
        {
            LocalizationUtility.RenderControls(this);
        }

        private void LoadLogs()
        {
            lstLogs.Items.Clear();
            // A missing folder leaves the list empty instead of throwing. Only files directly
            // inside the folder are listed.
            if (Directory.Exists(LogFolder))
                foreach (string file in Directory.GetFiles(LogFolder))
                    lstLogs.Items.Add(Path.GetFileName(file));
        }

        private void DeleteSelected()
        {
            if (lstLogs.SelectedItems.Count == 0)
                return;
            // A failing delete stops the loop and skips the reload and the event. A file already
            // gone from an existing folder does not throw.
            foreach (string name in lstLogs.SelectedItems)
                File.Delete(Path.Combine(LogFolder, name));
            // Reloading only after the loop keeps SelectedItems unchanged while it is being
            // enumerated.
            LoadLogs();
            LogItemDeleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
