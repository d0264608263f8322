/*
 * Restores an Oracle database from a local backup-set folder. The browse command opens a folder
 * picker that repeats until the user picks a local, non-empty folder with the expected backup
 * folder name. It then reads that set's database details through OracleLib into
 * OracleRestoreDatabases, and that list controls whether Restore Now can run. Restore Now asks for
 * confirmation, captures the UI SynchronizationContext, resets the run state that both threads
 * share (log list, failure flag, error text) and starts a BackgroundWorker. DoWork runs the
 * recovery, copies its log into session files and advances the shared progress view model;
 * RunWorkerCompleted writes history logs, shows the result and re-enables the controls.
 */
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using IDUserControlLib.ViewModels.MessageBoxServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using IDUserControlLib;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using OracleLib;
using OracleLib.Models;
using IDComponent.TCP;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.ServerBackup.Oracle_Server
{
    public class OracleServerRestoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Set when Restore Now starts and again when DoWork begins; the completion handler uses it
        /// as the start time of the history XML record.
        /// </summary>
        DateTime OracleRestoreStartTime;
        /// <summary>
        /// Reset in Restore Now and set true in DoWork when an error text was recorded or an
        /// exception was caught; the completion handler reads it to choose the status code and the
        /// message.
        /// </summary>
        bool OracleRestoreFailed;
        /// <summary>
        /// Captured on the UI thread in Restore Now; DoWork and the completion handler use it to
        /// show message boxes on that thread, so it must be set before the worker starts.
        /// </summary>
        SynchronizationContext uiContext;
        /// <summary>
        /// Created once in the constructor and reused for every run; CanRestoreNow returns false
        /// while the progress flag is set, so a second start is not offered during a run.
        /// </summary>
        BackgroundWorker bgOracleRestore;

        /// <summary>
        /// Used as the task folder name under IBCOMMON, where Restore Now creates the IBOracle and
        /// LOGS folders.
        /// </summary>
        public const string IBORACLE = "IBOracle";
        public const string ORACLERESTORELOG = "restore_log.txt";
        private bool isProgressTabVisible;
        /// <summary>
        /// property to set the progress tab visibility
        /// </summary>
        public bool IsProgressTabVisible
        {
            get { return isProgressTabVisible; }
            set { isProgressTabVisible = value; RaisePropertyChanged("IsProgressTabVisible"); }
        }

        /// <summary>
        /// Instance of ServerBackupProgressViewModel for sharing with Control.
        /// </summary>
        public ServerBackupProgressViewModel OracleRestoreProgressControlInstance { get; set; }

        private bool _isOracleServerRestoreVisible;
        public bool IsOracleServerRestoreVisible
        {
            get { return _isOracleServerRestoreVisible; }
            set
            {
                _isOracleServerRestoreVisible = value;
                RaisePropertyChanged("IsOracleServerRestoreVisible");
            }
        }
        public RelayCommand OracleServerRestoreNowCommand { get; set; }
        public RelayCommand OracleServerRestoreFileBrowseCommand { get; set; }
        public RelayCommand OnHelpOracleRestoreCommand { get; set; }
        public OracleServerViewModel OracleServerVM { get; set; }
        public OracleServerLoginWindowViewModel OracleServerLoginWindowViewModel { get; set; }

        private string _oracleServerBackupSetFolder;
        public string OracleServerBackupSetFolder
        {
            get { return _oracleServerBackupSetFolder; }
            set { if (_oracleServerBackupSetFolder != value) { _oracleServerBackupSetFolder = value; RaisePropertyChanged("OracleServerBackupSetFolder"); } }
        }

        /// <summary>
        /// Inserted into the message shown when the chosen folder does not have the expected backup
        /// folder name.
        /// </summary>
        public static string IBIDORACLEBACKUP = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBIDORACLEBACKUP");

        public static OracleServerRestoreViewModel _oracleServerRestoreViewModel;

        /// <summary>
        /// Handles the ServerStopped event of the Instance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Instance_ServerStopped(object sender, EventArgs e)
        {
            // When the server connection stops, the progress panel is hidden and Restore Now is
            // re-enabled, so CanRestoreNow can pass again if a backup set is still loaded.
            IsOracleServerRestoreProgressVisible = false;
            IsRestoreNowButtonEnabled = true;
        }

        /// <summary>
        /// Starts with the panel hidden and Restore Now disabled; the button becomes enabled only
        /// after a browse loads at least one database. The worker handlers are attached here once.
        /// </summary>
        public OracleServerRestoreViewModel()
        {
            IsOracleServerRestoreVisible = false;
            IsRestoreNowButtonEnabled = false;
            IsOracleServerRestoreProgressVisible = false;
            OracleServerVM = new OracleServerViewModel();
            OracleRestoreProgressControlInstance = new ServerBackupProgressViewModel();
            // The can-execute predicate stays false until a folder and a non-empty database list
            // exist and neither this restore nor the server's progress tab is active.
            OracleServerRestoreNowCommand = new RelayCommand((o) => { OracleServerRestoreNowCommandExecute(o); }, (o) => CanRestoreNow());
            OracleServerRestoreFileBrowseCommand = new RelayCommand((o) => { OracleServerBackupFileBrowseCommandExecute(o); }, (o) => true);
            OnHelpOracleRestoreCommand = new RelayCommand((o) => { OnHelpOracleRestoreCommandExecute(o); });
            // Subscribes the Event which will be triggered when the server stops.
            TCPClientWrapper.Instance.ServerStopped += Instance_ServerStopped;

            bgOracleRestore = new BackgroundWorker();
            bgOracleRestore.DoWork += new DoWorkEventHandler(bgOracleRestore_DoWork);
            bgOracleRestore.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgOracleRestore_RunWorkerCompleted);
        }
        public void OnHelpOracleRestoreCommandExecute(object o)
        {
            try
            {
                //Open the Help In a web Browser
                if (!string.IsNullOrEmpty(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpOraRst")) && !String.IsNullOrEmpty(Util.HelpURL))
                {
                    Util.OpenHelpUrl(Util.HelpURL + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("AdvHelpOraRst"));
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Example: after a browse loads one database into a selected folder, with no progress
        /// shown, this returns true; once Restore Now sets IsOracleServerRestoreProgressVisible it
        /// returns false until the run ends.
        /// </summary>
        private bool CanRestoreNow()
        {
            return !IsOracleServerRestoreProgressVisible
                && IsRestoreNowButtonEnabled
                && !string.IsNullOrWhiteSpace(OracleServerBackupSetFolder)
                && OracleRestoreDatabases != null
                && !OracleServerVM.IsProgressTabVisible
                && OracleRestoreDatabases.Count > 0;
        }

        /// <summary>
        /// Holds readable lines for the current run: Restore Now replaces it with a new list,
        /// DoWork appends to it, and on completion its lines are joined with newlines into the
        /// session log and the append log.
        /// </summary>
        List<string> OracleRestoreLogList = new List<string>();
        /// <summary>
        /// Runs after DoWork ends, on the thread that started the worker. It refreshes the progress
        /// summary, writes logs only when DoWork returned a session id, then clears the progress
        /// state and re-enables Restore Now; the catch path resets the same flags so the controls
        /// are usable again.
        /// </summary>
        private void bgOracleRestore_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                #region update progress ui, add completion messages
                try
                {
                    Stopwatch timer = new Stopwatch();
                    timer.Reset(); //Reset the Time life
                    timer.Start(); //Start the timer        

                    // The panel reports one completed item and none remaining, because a run
                    // restores only the first database in the list.
                    int qualifiedFilesCount = 1;
                    int skippedFilesCount = 0;

                    var ts = timer.Elapsed;
                    string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);

                    OracleRestoreProgressControlInstance.HeaderText = LocalizationUtility.GetLocalizationString("ORACLE_RESTORE_INPROGRESS");
                    OracleRestoreProgressControlInstance.ElapsedTime = elapsedTime;
                    OracleRestoreProgressControlInstance.CompletedFiles = qualifiedFilesCount.ToString();
                    OracleRestoreProgressControlInstance.RemainingFiles = skippedFilesCount.ToString();
                }
                catch
                {
                }
                #endregion
                #region update log file

                // DoWork sets e.Result only at the end of its try block, so a run that threw
                // leaves it null and the log block below is skipped.
                string session_id = e.Result as string;

                if (!string.IsNullOrEmpty(session_id) && OracleRestoreLogList.Count > 0)
                {
                    // After a browse this is 1, since the view update builds a list with a single
                    // entry.
                    int items = (OracleRestoreDatabases != null) ? OracleRestoreDatabases.Count : 0;

                    string uname = string.Empty;

                    // Fills uname from the user profile settings for the history record below.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref uname);
                    ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", session_id), string.Join("\n", OracleRestoreLogList), 0);
                    // The status argument is 1 for success and 0 when OracleRestoreFailed was set.
                    ObjUtil.WriteToXMLFile(OracleRestoreStartTime, DateTime.Now.ToLocalTime(), uname, session_id, OracleRestoreFailed ? 0 : 1, items, 0, 0, 0, "Oracle restore");
                    ObjUtil.WriteFile_Append(Util.GetAppDataPath() + "\\IBCOMMON\\", "oracleRestoreLog.txt", string.Join("\n", OracleRestoreLogList), Encoding.Unicode, false);
                }
                #endregion

                // The bar ends at 99% before the panel is hidden below.
                OracleRestoreProgressControlInstance.ProgressBarValue = 99;
                OracleRestoreProgressControlInstance.ProgressPercent = "99%";
                // Removes the marker file that DoWork writes at the start of the run.
                Util.DeleteFileEx(AppPath + IBCOMMON + "\\oracle_restore.txt");
                // The completion message is shown only when no Oracle error text was recorded and
                // the run did not fail; the buttons and progress flags are reset either way.
                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
                IsProgressTabVisible = false;
                if (string.IsNullOrEmpty(sOracleError) && !OracleRestoreFailed)
                    uiContext.Send(x => BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_ORC_RESTORECOMPLETED"), Util.ProductName)), null);
                else
                    uiContext.Send(x => BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_RESTOREFAILED")), null);
                IsOracleServerRestoreProgressVisible = false;
                IsRestoreNowButtonEnabled = true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.bgOracleRestore_RunWorkerCompleted() : " + ex.Message.ToString());
                IsOracleServerRestoreProgressVisible = false;
                IsRestoreNowButtonEnabled = true;
                IsProgressTabVisible = false;
                ViewModelService.Instance.ServerRestoreStartStopStatus(false, "");
            }
        }

        /// <summary>
        /// A blank result clears the folder, the temp path and the database list and disables
        /// Restore Now. Cancelling the dialog returns the previously accepted folder, so the same
        /// set is loaded again and the earlier state stays.
        /// </summary>
        private void OracleServerBackupFileBrowseCommandExecute(object o)
        {
            selectedFolder = BrowseIBORACLEBackup(o);
            if (string.IsNullOrWhiteSpace(selectedFolder))
            {
                OracleServerRestoreTempPath = string.Empty;
                OracleServerBackupSetFolder = string.Empty;
                OracleRestoreDatabases = new ObservableCollection<OracleRestoreDatabaseDetail>();
                IsRestoreNowButtonEnabled = false;
            }
            else
            {
                // Both path properties get the same folder; the view update then replaces
                // OracleRestoreDatabases.
                OracleServerRestoreTempPath = OracleServerBackupSetFolder = selectedFolder;

                UpdateOracleServerRestoreView(OracleServerBackupSetFolder);

          
                // Enabled only when the view update produced an entry; a failed validation leaves
                // an empty collection, which keeps the button disabled.
                IsRestoreNowButtonEnabled = OracleRestoreDatabases != null && OracleRestoreDatabases.Count > 0;
            }
        }
        /// <summary>
        /// Returns true for paths that start with two backslashes and for paths whose root drive
        /// reports DriveType.Network, such as a mapped Z:\ share; blank paths, local drives and any
        /// exception from DriveInfo give false.
        /// </summary>
        private bool IsNetworkOrUNCPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path)) return false;

                // UNC path
                if (path.StartsWith(@"\\")) return true;

                // Mapped network drive detection
                string pathRoot = Path.GetPathRoot(path);
                if (!string.IsNullOrWhiteSpace(pathRoot))
                {
                    DriveInfo drive = new DriveInfo(pathRoot);
                    if (drive.DriveType == DriveType.Network)
                        return true;
                }
            }
            catch
            {
            
            }

            return false;
        }

        /// <summary>
        /// The last folder that passed the checks; BrowseIBORACLEBackup returns it when the dialog
        /// is cancelled.
        /// </summary>
        string selectedFolder = string.Empty;
        /// <summary>
        /// Opens the folder dialog repeatedly until the choice is local, non-empty and has the
        /// backup folder name, then returns that full path. Exceptions are traced and give an empty
        /// string.
        /// </summary>
        private string BrowseIBORACLEBackup(object obj)
        {
            string Backdir = "";
            string Backdir2 = "";

            try
            {
                // Each pass opens a new dialog. A network path, a folder with another name or an
                // empty folder shows a message and clears Backdir2, so the loop condition fails
                // and the dialog opens again.
                do
                {
                    TreeViewWindow wnd = new TreeViewWindow
                        (

                            LocalizationUtility.GetLocalizationString("LBLBACKUPDIR"),
                            "",
                            false,
                            false,
                            false,
                            null,
                            IDUserControlLib.ViewModels.FolderSelection.FolderSelectionType.CustomSelect,
                            true,
                            null,
                            IDUserControlLib.ViewModels.FolderSelection.FileSelectionType.Folders,
                            true
                        );

                    UserControl d = obj as UserControl;
                    wnd.Owner = Window.GetWindow(d);
                    wnd.Owner.IsEnabled = false;

                    if (!wnd.ShowDialog().GetValueOrDefault())
                    {
                        // On cancel the current value of selectedFolder is returned. This is the
                        // folder accepted by an earlier browse, if any.
                        return selectedFolder;
                    }
                    // The chosen folder is returned only after the network, name and empty checks pass.
                    Backdir = (wnd.CustomTree.treeView.SelectedItem as IDUserControlLib.ViewModels.FolderSelection.DirectoryNodeViewModel)?.FullPath;

                    // A confirmed dialog with no selected node returns this blank path, and the
                    // caller then clears the selection.
                    if (string.IsNullOrWhiteSpace(Backdir))
                        return Backdir;

                    // check UNC/network path and block if network
                    if (IsNetworkOrUNCPath(Backdir))
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_UNC"));
                        Backdir2 = "";
                        continue;
                    }

                    // Trailing backslashes are trimmed first so that DirectoryInfo.Name yields the
                    // last folder: for D:\Data\Set\ the name compared is Set.
                    Backdir2 = new DirectoryInfo(Backdir.TrimEnd(new[] { '\\' })).Name;

                    // True when the folder has no files or subfolders. This runs before the name
                    // check, so a folder that cannot be listed throws, and the catch returns an
                    // empty string.
                    bool bTempDirectory = !(Directory.EnumerateFileSystemEntries(Backdir).Any());

                    if (!Backdir2.Equals(Constants.ORACLE_BACKUP_FOLDER, StringComparison.OrdinalIgnoreCase))
                    {
                        BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("MSG_ORC_SELECTBKPFOLDER"), IBIDORACLEBACKUP));
                        Backdir2 = "";
                    }
                    else if (bTempDirectory)
                    {
                        BriveDorMessageBoxForm.Show("The selected backup folder is empty.");
                        Backdir2 = "";
                    }

                } while (Backdir2 != Constants.ORACLE_BACKUP_FOLDER);

                return Backdir;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in BrowseIBORACLEBackup(): " + ex?.ToString());
                return "";
            }
        }

        /// <summary>
        /// Repeats the data checks from CanRestoreNow and asks for overwrite confirmation. It then
        /// sets up the run state and starts the worker; a refusal at either step returns before any
        /// state changes.
        /// </summary>
        private void OracleServerRestoreNowCommandExecute(object o)
        {
            try
            {        
                if (OracleRestoreDatabases == null || OracleRestoreDatabases.Count == 0 || string.IsNullOrWhiteSpace(OracleServerBackupSetFolder))
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_RESTOREVALID"));
                    return;
                }

                if (!BriveDorMessageBoxForm.ShowYesNoDialog(LocalizationUtility.GetLocalizedMessage("MSG_ORC_RESTORE_OVRWRITE")))
                {
                    return;
                }

                // Must be read here on the UI thread; the worker thread has no such context of its
                // own.
                uiContext = System.Threading.SynchronizationContext.Current;
                IsRestoreNowButtonEnabled = false;
                IsOracleServerRestoreProgressVisible = true;

                string strTaskName = IBORACLE;

                #region Create required Folders

                // Creates IBCOMMON\IBOracle and its LOGS folder under the local path; DoWork later
                // reads the recovery log from LOGS.
                if (!System.IO.Directory.Exists(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + strTaskName + "\\"))
                {
                    System.IO.Directory.CreateDirectory(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + strTaskName + "\\");
                }

                if (!System.IO.Directory.Exists(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + strTaskName + "\\" + "LOGS"))
                {
                    System.IO.Directory.CreateDirectory(Util.GetLocalPath() + "\\" + IBCOMMON + "\\" + strTaskName + "\\" + "LOGS");
                }
                #endregion
                IsProgressTabVisible = true;
                // Reset just before the worker starts, because DoWork appends to the list and sets
                // the error text and failure flag that the completion handler reads.
                OracleRestoreLogList = new List<string>();
                OracleRestoreStartTime = DateTime.Now.ToLocalTime();
                OracleRestoreFailed = false;
                sOracleError = string.Empty;
                // The argument true selects complete recovery in DoWork; false would select the
                // branch that recovers to the loaded backup date and time.
                bgOracleRestore.RunWorkerAsync(true);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.OracleServerRestoreNowCommandExecute() : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Filled by the recovery calls through ref. A non-empty value makes DoWork mark the run as
        /// failed and makes the completion handler show the failure message.
        /// </summary>
        public string sOracleError = string.Empty;
        /// <summary>
        /// Runs on the worker thread. It sets up the session and marker file, calls complete or
        /// date-based recovery, copies the recovery log, and records success or failure in the
        /// shared log list and flags.
        /// </summary>
        void bgOracleRestore_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isComplete = true;
            string sResult = string.Empty;

            // Only the first entry is restored; Restore Now refuses to start with an empty list,
            // so index 0 exists.
            string Name = OracleRestoreDatabases[0].Name;
            string backupDate = OracleRestoreDatabases[0].Backup_Date;
            string backupTime = OracleRestoreDatabases[0].Backup_Time;
            string type = "Session";
            string filename = "IBOracleRestore.txt";
            string session_id = string.Empty;

            try
            {
                try
                {
                    this.OracleRestoreProgressControlInstance.IsPauseVisible = false;
                    this.OracleRestoreProgressControlInstance.IsBackupProgress = false;
                    this.OracleRestoreProgressControlInstance.ProgressBarValue = 0;
                    this.OracleRestoreProgressControlInstance.ProgressPercent = "0%";
                    this.OracleRestoreProgressControlInstance.EstimatedTimeLeft = "Calculating...";
                    this.OracleRestoreProgressControlInstance.HeaderText = LocalizationUtility.GetLocalizationString("ORACLE_RESTORE_INPROGRESS");
                    this.OracleRestoreProgressControlInstance.ElapsedTime = "00:00:00";
                    this.OracleRestoreProgressControlInstance.CompletedFiles = "0";
                    this.OracleRestoreProgressControlInstance.RemainingFiles = "1";
                }
                catch
                {
                }

                string currentPath = Util.GetLocalPath();
                OracleRestoreLogList.Add($"Oracle restore started for database: {Name}");
                OracleRestoreStartTime = DateTime.Now.ToLocalTime();
                // The session id comes back through ref. It names the session log path, the copied
                // log file below and the value returned in e.Result.
                Util.CreateTimeStampFile(ref session_id);
                ObjUtil.Write_Log(string.Format(@"\{0}\{1}\{2}\{3}", Util.CurrentUser(Util.GetAppDataPath()), "Session", "Restore", session_id), "[HEADER:]", 0);
                try
                {
                    // The marker file holds four lines: ticks, session id, database name and list
                    // count. Write failures are ignored, and the completion handler deletes the
                    // file.
                    SecureFile.WriteAllText(currentPath + IBCOMMON + "\\oracle_restore.txt", DateTime.Now.Ticks + "\n" + session_id + "\n" + Name + "\n" + OracleRestoreDatabases.Count.ToString(), Encoding.Unicode);
                }
                catch
                {
                }

                // Progress moves 0 → 20 → 60 → 85 with two-second pauses between steps; the
                // completion handler then sets 99.
                Thread.Sleep(2000);
                OracleRestoreProgressControlInstance.ProgressBarValue = 20;
                OracleRestoreProgressControlInstance.ProgressPercent = "20%";

                // A missing argument keeps the default of true, which means complete recovery.
                if (e.Argument != null)
                {
                    isComplete = (bool)e.Argument;
                }

                // Reports that a restore has started; the completion handler reports the stop with
                // false.
                ViewModelService.Instance.ServerRestoreStartStopStatus(true, string.Format(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_TAB_RESTORE_PROGRESS"), "Oracle Server")));

                if (isComplete)///Complete
                {
                   
                    // Both recovery calls get the local path and the backup folder, each with a
                    // trailing backslash; the date-based call also passes the loaded backup date
                    // and time and a final flag of false.
                    OracleServerLoginWindowViewModel.OracleInstance.Database_Complete_Recovery(currentPath + @"\", OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword, Name, OracleServerBackupSetFolder+@"\", ref sOracleError);
                }
                else//Incomplete
                {
             
                    OracleServerLoginWindowViewModel.OracleInstance.Database_InComplete_Recovery(currentPath + @"\", OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword, Name, OracleServerBackupSetFolder + @"\", backupDate, backupTime, false, ref sOracleError);
                }

                // Reads the log that the recovery call leaves in IBCOMMON\IBOracle\LOGS. When the
                // file is absent, sResult stays empty and no copies are written.
                if (File.Exists(currentPath + @"\" + IBCOMMON + @"\IBOracle\LOGS\restore_log.txt"))
                {
                    System.IO.StreamReader file = new System.IO.StreamReader(currentPath + @"\" + IBCOMMON + @"\IBOracle\LOGS\restore_log.txt");
                    if (file != null)
                    {
                        sResult = file.ReadToEnd();
                        file.Close();
                    }

                }

                Thread.Sleep(2000);
                OracleRestoreProgressControlInstance.ProgressBarValue = 60;
                OracleRestoreProgressControlInstance.ProgressPercent = "60%";
                // Makes sure the per-user Session\Restore folder under the app-data IBCOMMON
                // folder exists.
                string userNameFolder = Util.GetAppDataPath() + "\\IBCOMMON\\" + Util.CurrentUser(Util.GetAppDataPath()) + "\\" + type + "\\" + "Restore";

                System.IO.Directory.CreateDirectory(userNameFolder);

                // A non-empty log is copied twice: to IBCOMMON\Session\<session_id>, after any
                // existing file of that name is deleted, and to
                // IBCOMMON\IBOracle\LOGS\IBOracleRestore.txt.
                if (sResult != "")
                {
                    System.IO.Directory.CreateDirectory(currentPath + @"\" + IBCOMMON + @"\" + type + "\\");

                    Util.Delete(false, currentPath + @"\" + IBCOMMON + "\\" + type + "\\" + session_id);

                    System.IO.StreamWriter file = new System.IO.StreamWriter(currentPath + @"\" + IBCOMMON + "\\" + type + "\\" + session_id);

                    if (file != null)
                    {
                        file.Write(sResult);
                        file.Close();
                    }

                    System.IO.Directory.CreateDirectory(currentPath + @"\" + IBCOMMON + @"\IBOracle\");
                    System.IO.Directory.CreateDirectory(currentPath + @"\" + IBCOMMON + @"\IBOracle\" + "LOGS");

                    System.IO.StreamWriter file1 = new System.IO.StreamWriter(currentPath + @"\" + IBCOMMON + @"\IBOracle\" + "LOGS" + "\\" + filename);

                    if (file1 != null)
                    {
                        file1.Write(sResult);
                        file1.Close();
                    }

                }

                // Applies only to date-based recovery. When the log holds the RMAN-00569 marker
                // and also the UNTIL TIME marker, recovery runs again with the final flag true; if
                // that call records no error text, sOracleError becomes "Error", so the run still
                // counts as failed. The failure message appears whenever the first marker is
                // found.
                if ((isComplete == false) && (sResult.Contains("RMAN-00569: ")))
                {
                    if (sResult.Contains("RMAN-20207: UNTIL TIME"))
                    {
                        OracleServerLoginWindowViewModel.OracleInstance.Database_InComplete_Recovery(currentPath + @"\", OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword, Name, OracleServerBackupSetFolder + @"\", backupDate, backupTime, true, ref sOracleError);
                        if (string.IsNullOrEmpty(sOracleError))
                        {
                            sOracleError = "Error";

                        }
                    }
                    uiContext.Send(x => BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_RESTOREFAILED")), null);

                }

                Thread.Sleep(2000);
                OracleRestoreProgressControlInstance.ProgressBarValue = 85;
                OracleRestoreProgressControlInstance.ProgressPercent = "85%";
                // With no error text, a success line is logged; otherwise a failure line and the
                // reason are logged and the failure flag is set.
                if (string.IsNullOrEmpty(sOracleError))
                {
                    OracleRestoreLogList.Add($"Oracle restore completed successfully for database: {Name}");
                }
                else
                {
                    OracleRestoreLogList.Add($"Oracle restore failed for database: {Name}");
                    OracleRestoreLogList.Add("Reason: " + sOracleError);
                    OracleRestoreFailed = true;
                }
                // Set only when the try block finishes normally; the completion handler writes
                // logs only when this is present.
                e.Result = session_id;
            }
            catch (Exception ex)
            {
                // An exception marks the run as failed and leaves e.Result null, so the completion
                // handler shows the failure message and writes no session logs.
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.bgOracleRestore_DoWork() : " + ex.Message.ToString());
                OracleRestoreFailed = true;
            }
        }

        /// <summary>
        /// Rebuilds OracleRestoreDatabases from the chosen backup set, using the credentials and
        /// host from the login view model, which must be assigned first. An empty path returns and
        /// leaves the list unchanged. A failed ValidateDBName empties the list, disables Restore
        /// Now and shows the returned message; otherwise OracleRestoreDetails fills the ref values
        /// into a list with one entry.
        /// </summary>
        private void UpdateOracleServerRestoreView(string oracleServerBackupSetFolder)
        {
            try
            {
                string dbName = string.Empty;
                string lastBackupdate = string.Empty;
                string lastBackuptime = string.Empty;
               
                string dbSize = string.Empty;

                string sErrMsg = string.Empty;
                string dbID = string.Empty;
                string logMode = string.Empty;
                string backupsetfilepath = string.Empty;
                OracleLib.oraclass objOracle = new OracleLib.oraclass();
                backupsetfilepath = oracleServerBackupSetFolder;

                if (backupsetfilepath == string.Empty)
                    return;

                if (!objOracle.ValidateDBName(OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword, OracleServerLoginWindowViewModel.OracleServerLoginHostAddress, backupsetfilepath, ref sErrMsg))
                {
                    OracleRestoreDatabases = new ObservableCollection<OracleRestoreDatabaseDetail>();
                    IsRestoreNowButtonEnabled = false;
                    BriveDorMessageBoxForm.Show(sErrMsg);
                    return;
                }

                objOracle.OracleRestoreDetails(OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword, OracleServerLoginWindowViewModel.OracleServerLoginHostAddress, backupsetfilepath, ref dbName, ref dbID, ref logMode, ref lastBackupdate, ref lastBackuptime, ref dbSize, ref sErrMsg);

                string databaseName = string.Empty;
                // An empty dbName leaves the entry's Name empty.
                if (dbName != string.Empty)
                {
                    databaseName = dbName;
                }

                OracleRestoreDatabaseDetail objDatabase = new OracleRestoreDatabaseDetail()
                {
                    Name = databaseName,
                    LogMode = logMode,
                    DBID = dbID,
                    Backup_Date = lastBackupdate,
                    Backup_Time = lastBackuptime
                };
                OracleRestoreDatabases = new ObservableCollection<OracleRestoreDatabaseDetail>() { objDatabase };

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.UpdateOracleServerRestoreView() : " + ex.Message.ToString());
            }

        }

        bool isOracleServerRestoreProgressVisible;

        /// <summary>
        /// True while a restore runs. Restore Now sets it, and the completion handler and the
        /// server-stopped handler clear it; CanRestoreNow refuses while it is true.
        /// </summary>
        public bool IsOracleServerRestoreProgressVisible
        {
            get { return isOracleServerRestoreProgressVisible; }
            set { SetProperty(ref isOracleServerRestoreProgressVisible, value); }
        }

        bool isRestoreNowButtonEnabled;

        /// <summary>
        /// Enabled after a browse that loads databases and after each run ends; CanRestoreNow also
        /// requires it to be true.
        /// </summary>
        public bool IsRestoreNowButtonEnabled
        {
            get { return isRestoreNowButtonEnabled; }
            set { SetProperty(ref isRestoreNowButtonEnabled, value); }
        }
        /// <summary>
        /// Replaced as a whole rather than changed in place; the setter raises a change notice only
        /// when a different collection is assigned.
        /// </summary>
        private ObservableCollection<OracleRestoreDatabaseDetail> _oracleRestoreDatabases;
        public ObservableCollection<OracleRestoreDatabaseDetail> OracleRestoreDatabases
        {
            get { return _oracleRestoreDatabases; }
            set
            {
                if (_oracleRestoreDatabases != value)
                {
                    _oracleRestoreDatabases = value;
                    RaisePropertyChanged(nameof(OracleRestoreDatabases));
                }
            }
        }
        /// <summary>
        /// Set to the same folder as OracleServerBackupSetFolder and cleared together with it when
        /// a browse returns blank.
        /// </summary>
        private string _oracleServerRestoreTempPath;

        public string OracleServerRestoreTempPath
        {
            get { return _oracleServerRestoreTempPath; }
            set
            {
                if (_oracleServerRestoreTempPath != value)
                {
                    _oracleServerRestoreTempPath = value;
                    RaisePropertyChanged(nameof(OracleServerRestoreTempPath));
                }
            }
        }
    }
}
