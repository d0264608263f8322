using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using IDComponent.Utility;
using UserControls;
using UserControls.Utility;

namespace AdvanceBackup.SQLServer
{
    /// <summary>
    /// Restore start and progress, the progress message parsing and the saved backup set of
    /// the SQL Server screen.
    /// </summary>
    public partial class SQLServerControl : UserControl
    {
        private bool isindexchanged;

        /// <summary>
        /// Locks (false) or unlocks the selection controls while a backup or restore runs.
        /// </summary>
        private void EnableDisableCtrl(bool enable)
        {
            foreach (Control control in new Control[] { lvwBkpDatabases, pnlBackupOptions, pnlBackupType, btnBrowsePath, btnSqlBkpSchNow, lvwRstDatabases, btnBrowseDMP, tableLayoutPanel1, btnRestore })
                control.Enabled = enable;
        }

        private void MapDriveDetails_StopServicePolling(object sender, Util.StatusEventArgs e)
        {
            StopServicePolling?.Invoke(this, e);
        }

        private void SaveDetailsInServerConfigFile()
        {
            SaveServerDetails();
        }

        private string RestoreListFile
        {
            get { return ApplicationDetails.AppDataPath + "\\IBCOMMON\\dmpDetailsList.bin"; }
        }

        /// <summary>
        /// Starts the restore of the checked dumps: their details are kept for a later launch
        /// (dmpDetailsList.bin and the sqlrst.txt marker) and the service is asked to restore
        /// them. False when no dump is checked or one has no database name.
        /// </summary>
        private bool RestoreFromDMPFile()
        {
            if (lvwRstDatabases.m_ListViewControl.SelectedItems.Count > 0)
                Savedatabasedetails(ref dmpDetailsList, lvwRstDatabases.m_ListViewControl.SelectedItems[0].Text, txtDatabaseName.Text, txtRstDataFileName.Text + "\\", txtRstLogFileName.Text + "\\");
            var checkedDumps = new List<DMPDetails>();
            foreach (ListViewItem item in lvwRstDatabases.m_ListViewControl.CheckedItems)
            {
                if (item.Index >= dmpDetailsList.Count)
                    continue;
                DMPDetails dmp = dmpDetailsList[item.Index];
                if (string.IsNullOrEmpty(dmp.sRstDataBaseName) || dmp.sRstDataBaseName.Trim('[', ']').Length == 0)
                {
                    MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_INVALID_FL"));
                    return false;
                }
                checkedDumps.Add(dmp);
            }
            if (checkedDumps.Count == 0)
            {
                MessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SEL_ONE_FL"));
                return false;
            }
            try
            {
                Directory.CreateDirectory(Util.FixPath(ApplicationDetails.AppDataPath + "\\IBCOMMON"));
                using (Stream stream = File.Create(Util.FixPath(RestoreListFile)))
                    new BinaryFormatter().Serialize(stream, checkedDumps);
                File.WriteAllText(Util.FixPath(ApplicationDetails.AppDataPath + IBCOMMON + "\\sqlrst.txt"), m_strServerName);
            }
            catch (IOException ex)
            {
                new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).Write_Trace("RestoreFromDMPFile. Reason : " + ex.Message);
                return false;
            }
            IsRestoreInProgress = true;
            EnableDisableCtrl(false);
            lblRestoreProgress.Text = LocalizationUtility.GetLocalizedMessage("RESTORE_IN_PROGRESS");
            lblRestoreProgress.Visible = true;
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.ExecCommand, "SQL_RESTORE::" + ApplicationDetails.UserName + "::" + RestoreListFile));
            return true;
        }

        /// <summary>
        /// The service finished the restore: the screen is unlocked, the panel's status, dump list
        /// and Restore button are shown again, the top message hidden and the button relabelled
        /// "Restore" as when the screen opens (so its next click opens a new edit session), and
        /// the resume marker dropped.
        /// </summary>
        private void bgWorkerRestore_RunWorkerCompleted()
        {
            IsRestoreInProgress = false;
            EnableDisableCtrl(true);
            pnlProgressRestore.Visible = false;
            lblRestoreProgress.Visible = lvwRstDatabases.Visible = btnRestore.Visible = true;
            lblTopMessage.Visible = false;
            btnRestore.Text = "Restore";
            lblRestoreProgress.Text = LocalizationUtility.GetLocalizedMessage("RESTORE_SUCCESS");
            Util.DeleteFileEx(ApplicationDetails.AppDataPath + IBCOMMON + "\\sqlrst.txt");
        }

        /// <summary>
        /// Shows a restore progress message (see ParseRestore); sStatus is a percentage.
        /// </summary>
        private void UpdateSQLRestoreProgress(string progress, string completedFiles)
        {
            SQLParserResponseRestore restore = ParseRestore(progress);
            if (!pnlProgressRestore.Visible)
                pnlProgressRestore.Visible = true;
            if (int.TryParse((restore.sStatus ?? string.Empty).TrimEnd('%'), out int percent) && percent >= 0 && percent <= 100)
            {
                progressBarRestore.Value = percent;
                lblResProgressPerc_BkpCtrl.Text = percent + "%";
            }
            lblDiskImgFilePath_Restore.Text = restore.mDmpName ?? string.Empty;
            lblCompletedFiles_Val_Restore.Text = completedFiles;
        }

        /// <summary>
        /// A progress message: "Name=Value" pairs split by '|', named as the properties of
        /// SQLParserResponse (ProgressPercentage=40|TotElapsedTime=00:01:10|...).
        /// </summary>
        private SQLParserResponse Parse(string progress)
        {
            return ParsePairs<SQLParserResponse>(progress);
        }

        private SQLParserResponseRestore ParseRestore(string progress)
        {
            return ParsePairs<SQLParserResponseRestore>(progress);
        }

        private static T ParsePairs<T>(string progress) where T : new()
        {
            T result = new T();
            foreach (string pair in (progress ?? string.Empty).Split('|'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    continue;
                PropertyInfo property = typeof(T).GetProperty(pair.Substring(0, eq).Trim());
                if (property == null)
                    continue;
                string value = pair.Substring(eq + 1);
                property.SetValue(result, property.PropertyType == typeof(bool) ? (object)(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)) : value);
            }
            return result;
        }

        /// <summary>
        /// Shows a saved SQL Server backup set: its databases are checked, its local path and
        /// backup type selected.
        /// </summary>
        private void LoadSQLBkpSetContent(string backupSetName)
        {
            Hashtable content = new Util(ApplicationDetails.AppDataPath, ApplicationDetails.ExePath).GetSQLBackupsetContent(ApplicationDetails.UserName, backupSetName);
            if (content == null || content.Count == 0)
                return;
            var databases = content["Databases"] as List<string> ?? new List<string>();
            foreach (ListViewItem item in lvwBkpDatabases.m_ListViewControl.Items)
                item.Checked = databases.Contains(item.Text);
            txtBackupDest.Text = content["LocalPath"] as string ?? string.Empty;
            switch (content["BackupType"] as string)
            {
                case "LocalBackup":
                    rbLocalBkp.Checked = true;
                    break;
                case "Both":
                    rbBothBackup.Checked = true;
                    break;
                default:
                    rbOnlineBkp.Checked = true;
                    break;
            }
        }
    }
}
