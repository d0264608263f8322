/*
 * A dialog that lists the stored versions of one local file and restores a picked version over it.
 * When the form loads, it runs the engine with a version-info command for the file's account path,
 * and ParseVersions turns the engine's item tags into version, size and date rows. The button
 * calls MakeCurrent, which downloads the selected version into a fresh temp folder through
 * FormProgressforVersion, copies it over the local file, records MakeCurrentStatus and closes the
 * form. Every engine command is built from values re-read from the config file at configPath on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Sync.Classes;

namespace Sync
{
    /// <summary>
    /// Lists the versions that the account holds of one synced file and makes a picked version
    /// the current local file.
    /// </summary>
    internal class FormFileVersionList : Form
    {
        private readonly string userName;
        private readonly string filePath;
        private readonly string configPath;
        private readonly ListView listVersions;
        private readonly Button btnMakeCurrent;

        /// <summary>
        /// True when the local file does not exist, so no versions are listed.
        /// </summary>
        internal bool CheckPathNotFound { get; private set; }

        /// <summary>
        /// Set when a version was made current: the file path and the version.
        /// </summary>
        internal string MakeCurrentStatus { get; private set; }

        internal FormFileVersionList(string BriveDorUserName, string SelectedFilePath, string SyncConfigFullFilePath)
        {
            userName = BriveDorUserName;
            filePath = SelectedFilePath;
            configPath = SyncConfigFullFilePath;
            // Checked once, at construction; the form is still built and still queries the engine
            // when the file is missing.
            CheckPathNotFound = !File.Exists(filePath);
            if (CheckPathNotFound)
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "FormFileVersionList: path not found " + filePath);

            var loc = LocalizationResourceManager.Instance;
            Text = loc.GetLocalizedString("LBLVERSIONLISTHEADER");
            ClientSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterScreen;
            var lblDesc = new Label { Dock = DockStyle.Top, Height = 40, Text = loc.GetLocalizedString("LBLVERSIONDESC") };
            // Single selection lets MakeCurrent take SelectedItems[0] as the one chosen version.
            listVersions = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
            // Column order matches the row arrays from ParseVersions: version, size, date.
            listVersions.Columns.Add(loc.GetLocalizedString("COL_VERSION"), 80);
            listVersions.Columns.Add(loc.GetLocalizedString("COL_SIZE"), 120);
            listVersions.Columns.Add(loc.GetLocalizedString("COL_DATE_MOD"), 200);
            btnMakeCurrent = new Button { Dock = DockStyle.Bottom, Height = 30, Text = loc.GetLocalizedString("MAKECURRENT") };
            btnMakeCurrent.Click += (s, e) => MakeCurrent();
            // The Fill list is added first, so docking lays it out last and it takes the space
            // left between the top label and the bottom button.
            Controls.Add(listVersions);
            Controls.Add(lblDesc);
            Controls.Add(btnMakeCurrent);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no target, the command ends at the quoted remote path; this runs on the UI
            // thread before the form is shown.
            var versions = ParseVersions(EVSAPI.ExecuteEvsExe(BuildCommand("--version-info", RemotePath(), null)));
            foreach (var v in versions)
                listVersions.Items.Add(new ListViewItem(v));
            // An empty list only shows a message; the form stays open with no rows.
            if (versions.Count == 0)
                MessageBox.Show(LocalizationResourceManager.Instance.GetLocalizedString("NOVERSIONSAVAILABLE"), Text);
        }

        /// <summary>
        /// Rows (version, size, date) from the engine's item lines.
        /// </summary>
        internal static List<string[]> ParseVersions(string evsOutput)
        {
            var rows = new List<string[]>();
            // Each self-closing item tag is parsed on its own, so one malformed tag is skipped
            // without losing the rest; null output gives no rows.
            foreach (Match m in Regex.Matches(evsOutput ?? "", @"<item[^>]+/>"))
            {
                var doc = new XmlDocument();
                try { doc.LoadXml(m.Value); }
                catch (XmlException) { continue; }
                var a = doc.DocumentElement.Attributes;
                // "ver" wins over "version" and "mod_time" over "lmd"; for example <item
                // version="2" size="10"/> yields {"2", "10", ""}, and a tag with neither version
                // attribute is dropped.
                string ver = (a["ver"] ?? a["version"])?.Value;
                if (string.IsNullOrEmpty(ver))
                    continue;
                rows.Add(new[] { ver, a["size"]?.Value ?? "", (a["mod_time"] ?? a["lmd"])?.Value ?? "" });
            }
            return rows;
        }

        /// <summary>
        /// Account path of the local file: its path below the sync root, under the account's
        /// sync container.
        /// </summary>
        private string RemotePath()
        {
            // Example: root "C:\Sync\" trims to "C:\Sync", so "C:\Sync\a\b.txt" gives "\a\b.txt",
            // then "a/b.txt" after the prefix is added; a file outside the root keeps only its
            // file name.
            string root = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SYNCROOT).TrimEnd('\\', '/');
            string relative = filePath.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? filePath.Substring(root.Length) : Path.GetFileName(filePath);
            return "elmera/" + relative.Replace('\\', '/').TrimStart('/');
        }

        private string BuildCommand(string operation, string remotePath, string target)
        {
            string exe = PathEngine.GetApplicationPath() + "\\" + Sync.Properties.Resources.UtilexeName;
            string user = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SUserId);
            string pwd = FolderListExplorer.GetEncodedString(configPath, UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SPassword), exe);
            string key = FolderListExplorer.GetEncodedString(configPath, UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.EncryptionKey), exe);
            string server = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SyncServerDNS);
            string port = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.EVSPort);
            // When the stored port equals the NoFileorKey name, port 443 is used.
            if (port == ConfigurationKey.NoFileorKey.ToString())
                port = "443";
            // The operation comes first, then the options, then user@server::"remotePath";
            // MakeCurrent passes version options as the operation and adds the temp folder as a
            // quoted target.
            string command = string.Format("--xml-output --encode {0} --proxy={1} --port={2} --pvt-key=\"{3}\" --password-file=\"{4}\" \"{5}\"@{6}::\"{7}\"",
                operation, EVSAPI.MakeProxyString(configPath), port, key, pwd, user, server, remotePath);
            return target == null ? command : command + " \"" + target + "\"";
        }

        private void MakeCurrent()
        {
            if (listVersions.SelectedItems.Count == 0)
                return;
            string version = listVersions.SelectedItems[0].Text;
            // A GUID-named folder keeps each restore apart from earlier ones and from other files
            // of the same name; the finally block removes it.
            string tempFolder = Path.Combine(Path.GetTempPath(), "SyncVersion_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempFolder);
            try
            {
                string user = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SUserId);
                string password = UserSettingsReaderWriter.GetConfigurationValue(configPath, ConfigurationKey.SPassword);
                // the engine restores the listed item of the file's account folder into the target
                string listFile = Path.Combine(tempFolder, "files_from.txt");
                // The list file names only the file, and the remote folder is the parent of the
                // account path, so "elmera/a/b.txt" restores "b.txt" from "elmera/a" into the temp
                // folder.
                File.WriteAllText(listFile, Path.GetFileName(filePath));
                string remoteFolder = RemotePath().Substring(0, RemotePath().LastIndexOf('/'));
                using (var progress = new FormProgressforVersion(user, password, BuildCommand("--version=" + version + " --files-from=\"" + listFile + "\"", remoteFolder, tempFolder)))
                {
                    // The progress dialog runs the download when it is shown and closes itself, so
                    // ShowDialog returns after the engine has finished.
                    progress.ShowDialog(this);
                    string downloaded = Path.Combine(tempFolder, Path.GetFileName(filePath));
                    // Any error output or a missing downloaded file counts as failure, and the
                    // local file is left untouched.
                    if (!string.IsNullOrEmpty(progress.ErrorOutput) || !File.Exists(downloaded))
                    {
                        MessageBox.Show(LocalizationResourceManager.Instance.GetLocalizedString("FILEVERSIONDOWNLOADERROR"), Text);
                        return;
                    }
                    File.Copy(downloaded, filePath, true);
                }
                // Set only after the copy succeeded, for example "C:\Sync\a\b.txt|3".
                MakeCurrentStatus = filePath + "|" + version;
                Close();
            }
            catch (UnauthorizedAccessException)
            {
                // Covers a denied write of the list file or of the copy over the local file; other
                // exceptions are not caught here.
                MessageBox.Show(LocalizationResourceManager.Instance.GetLocalizedString("WRITEPERMDENIED"), Text);
            }
            finally
            {
                // Runs on success, failure and the early return; an IOException while deleting is
                // ignored, leaving the temp folder behind.
                try { Directory.Delete(tempFolder, true); } catch (IOException) { }
            }
        }
    }
}
