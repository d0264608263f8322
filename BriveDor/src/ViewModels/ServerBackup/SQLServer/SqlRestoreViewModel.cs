using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using AdvanceBackup.SQLServer;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    /// <summary>
    /// The SQL Server restore tab: the dump files picked for restore and the database and file
    /// names to restore them to.
    /// </summary>
    public partial class SqlRestoreViewModel : BaseViewModels.BaseViewModel
    {
        private static SqlRestoreViewModel instance;
        private ObservableCollection<DmpFileDetails> dmpFiles = new ObservableCollection<DmpFileDetails>();
        private bool isSQLErrorLogButtonVisible;
        private bool isRestoreButtonEnabled;
        private SynchronizationContext uiContext;

        public static SqlRestoreViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SqlRestoreViewModel();
                }
                return instance;
            }
        }

        private SqlRestoreViewModel()
        {
            SqlRestoreNowCommand = new RelayCommand(o => RestoreNow());
            TCPClientWrapper.Instance.MessageReceived += OnMessageReceived;
        }

        /// <summary>Asks the view to let the user pick the folder that holds the SQL backups.</summary>
        public event Action SqlSerVerBackupFolder;

        public RelayCommand SqlRestoreNowCommand { get; set; }

        public string ServerNameRestore { get; set; }
        public string SQLTempPath { get; set; }
        public string SQLBackupFileName { get; set; }
        public string SQLBackupDataFileName { get; set; }
        public string SQLBackupLogFileName { get; set; }
        public string SQLRestoreDatabaseName { get; set; }
        public string SQLRestoreDataFileName { get; set; }
        public string SQLRestoreLogFileName { get; set; }

        /// <summary>The dump row selected in the view; the restore names and folders above are for it.</summary>
        public int SelectedDMPIndex { get; set; } = -1;

        /// <summary>The dumps' details as the service parsed them, in the same order as <see cref="DMPFiles"/>.</summary>
        public List<DMPDetails> dmpDetailsList = new List<DMPDetails>();

        public ObservableCollection<DmpFileDetails> DMPFiles
        {
            get { return dmpFiles; }
            set { dmpFiles = value; RefreshSQLServerRestoreView(); }
        }

        public bool IsSQLErrorLogButtonVisible
        {
            get { return isSQLErrorLogButtonVisible; }
            set { isSQLErrorLogButtonVisible = value; RaisePropertyChanged("IsSQLErrorLogButtonVisible"); }
        }

        public bool IsRestoreButtonEnabled
        {
            get { return isRestoreButtonEnabled; }
            set { isRestoreButtonEnabled = value; RaisePropertyChanged("IsRestoreButtonEnabled"); }
        }

        public void RaiseSqlSerVerBackupFolderevent()
        {
            SqlSerVerBackupFolder?.Invoke();
        }

        /// <summary>Shows the current dump list; restore is possible while it holds a dump.</summary>
        public void RefreshSQLServerRestoreView()
        {
            RaisePropertyChanged("DMPFiles");
            IsRestoreButtonEnabled = DMPFiles != null && DMPFiles.Count > 0;
        }

        /// <summary>
        /// Lists the dumps of the chosen folder (the backup names them [database].dmp, in a folder per
        /// instance and database): each goes to the service, read on the signed-in server with its
        /// credentials, and its answer adds the row.
        /// </summary>
        public void LoadDMPFolder(string folder, string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(folder))
                return;
            uiContext = SynchronizationContext.Current;
            dmpDetailsList.Clear();
            DMPFiles = new ObservableCollection<DmpFileDetails>();
            foreach (string dump in Directory.GetFiles(Util.FixPath(folder), "*.dmp", SearchOption.AllDirectories).Where(f => f.EndsWith("].dmp")))
                TCPClientWrapper.Instance.SendMessage(new SQLParseDMP(userName, password, ServerNameRestore, dump, string.Empty));
        }

        /// <summary>
        /// Asks the service to restore the listed dumps, the selected one under the database name and
        /// into the data and log folders given: the list goes to IBCOMMON\dmpDetailsList.bin, named by
        /// the SQL_RESTORE command. Restore stays locked until the service's end answer.
        /// </summary>
        public void RestoreNow()
        {
            if (SelectedDMPIndex >= 0 && SelectedDMPIndex < dmpDetailsList.Count)
            {
                DMPDetails dmp = dmpDetailsList[SelectedDMPIndex];
                if (!string.IsNullOrWhiteSpace(SQLRestoreDatabaseName))
                    dmp.sRstDataBaseName = SQLRestoreDatabaseName.Trim();
                if (!string.IsNullOrWhiteSpace(SQLRestoreDataFileName))
                    dmp.sRstDataPath = SQLRestoreDataFileName.Trim() + "\\";
                if (!string.IsNullOrWhiteSpace(SQLRestoreLogFileName))
                    dmp.sRstLogPath = SQLRestoreLogFileName.Trim() + "\\";
                dmpDetailsList[SelectedDMPIndex] = dmp;
            }
            string listFile = Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON + "\\dmpDetailsList.bin");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(listFile));
                using (Stream stream = File.Create(listFile))
                    new BinaryFormatter().Serialize(stream, dmpDetailsList);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Exception in SqlRestoreViewModel.RestoreNow " + ex.Message);
                return;
            }
            uiContext = SynchronizationContext.Current;
            IsRestoreButtonEnabled = false;
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.ExecCommand, "SQL_RESTORE::" + SignedInUserName + "::" + listFile));
        }

        /// <summary>
        /// The service's answers: a read dump (GetDMPDetails) adds its row, a restore progress
        /// (PrecopySQL::mDmpName=..|sStatus=..) shows in the dump's row, the end of the restore
        /// (ProductKeyValidation) unlocks restore.
        /// </summary>
        private void OnMessageReceived(object sender, TCPMessage message)
        {
            AdvanceBackupResponse response = message as AdvanceBackupResponse;
            ProgressResponse progress = message as ProgressResponse;
            Action update = null;
            if (response != null && response.CommandType == AdvanceCommands.GetDMPDetails && response.Response is DMPDetails)
                update = () => AddDMPFile((DMPDetails)response.Response);
            else if (response != null && response.CommandType == AdvanceCommands.ProductKeyValidation)
                update = RefreshSQLServerRestoreView;
            else if (progress != null && progress.OpType == OpType.RestoreBrivedor && (progress.Contents ?? string.Empty).StartsWith(ProgressType.PrecopySQL + "::"))
                update = () => UpdateDMPStatus(progress.Contents.Substring(progress.Contents.IndexOf("::") + 2));
            if (update == null)
                return;
            if (uiContext != null)
                uiContext.Post(_ => update(), null);
            else
                update();
        }

        private void AddDMPFile(DMPDetails dump)
        {
            string file = Util.FixPath(dump.sDMPName);
            bool exists = File.Exists(file);
            dmpDetailsList.Add(dump);
            DMPFiles.Add(new DmpFileDetails { FileName = dump.sDMPName, Size = exists ? Util.FormatSize(new FileInfo(file).Length) : string.Empty, LastModified = exists ? File.GetLastWriteTime(file).ToString() : string.Empty, Status = string.Empty });
            RefreshSQLServerRestoreView();
        }

        /// <summary>Shows a restore progress (mDmpName=..|sStatus=..) in its dump's row.</summary>
        private void UpdateDMPStatus(string pairs)
        {
            SQLParserResponseRestore restore = new SQLParserResponseRestore();
            foreach (string pair in pairs.Split('|'))
            {
                if (pair.StartsWith("mDmpName="))
                    restore.mDmpName = pair.Substring("mDmpName=".Length);
                else if (pair.StartsWith("sStatus="))
                    restore.sStatus = pair.Substring("sStatus=".Length);
            }
            int index = DMPFiles.ToList().FindIndex(f => f.FileName == restore.mDmpName);
            if (index < 0 || string.IsNullOrEmpty(restore.sStatus))
                return;
            DmpFileDetails row = DMPFiles[index];
            // a new row object, so that the list shows the changed status
            DMPFiles[index] = new DmpFileDetails { FileName = row.FileName, Size = row.Size, LastModified = row.LastModified, Status = restore.sStatus };
        }
    }
}
