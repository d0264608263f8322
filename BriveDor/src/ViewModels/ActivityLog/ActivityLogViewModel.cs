using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.BaseViewModels;
using IxteZo.ActivityLog;

namespace BriveDor.ViewModels.ActivityLog
{
    /// <summary>
    /// The activity log tab: one row per operation log that WriteLog.OperationWriteLog wrote when a
    /// job ended (its summary IBCOMMON\&lt;user&gt;\Session\&lt;session&gt;.xml with the set name as details, its lines
    /// IBCOMMON\&lt;profile&gt;\Session\&lt;folder&gt;\&lt;session&gt;), newest first.
    /// </summary>
    public class ActivityLogViewModel : BaseViewModel
    {
        private ActivityLogWindowDetails selectedLog;
        private string logText = string.Empty;

        public ObservableCollection<ActivityLogWindowDetails> Logs { get; } = new ObservableCollection<ActivityLogWindowDetails>();

        /// <summary>The log shown below the list; choosing one reads its lines.</summary>
        public ActivityLogWindowDetails SelectedLog
        {
            get { return selectedLog; }
            set
            {
                selectedLog = value;
                RaisePropertyChanged("SelectedLog");
                LogText = value != null && File.Exists(value.FilePath) ? File.ReadAllText(value.FilePath) : string.Empty;
            }
        }

        public string LogText
        {
            get { return logText; }
            set { SetProperty(ref logText, value); }
        }

        /// <summary>Reads the signed-in user's operation logs again.</summary>
        public void Reload()
        {
            try
            {
                Logs.Clear();
                string common = Util.FixPath(ObjUtil.APPDATA_PATH + ObjUtil.IBCOMMON + "\\");
                string summaries = Path.Combine(common, CurrentUserData.Username ?? string.Empty, "Session");
                string lines = Path.Combine(common, Util.CurrentUser(ObjUtil.APPDATA_PATH), "Session");
                if (string.IsNullOrEmpty(CurrentUserData.Username) || !Directory.Exists(summaries))
                    return;
                // Started for one set (App.OnStartup: activitylog<set>): only that set's rows, in the log
                // that start opened; later reloads list every set's.
                string setName = ViewModelService.Instance.ActivityLogsSelectedBackupsetName;
                ViewModelService.Instance.ActivityLogsSelectedBackupsetName = null;
                var rows = Directory.GetFiles(summaries, "*.xml").Select(f => Row(f, lines)).Where(r => r != null && (string.IsNullOrEmpty(setName) || string.Equals(r.BackupSetName, setName, StringComparison.OrdinalIgnoreCase))).OrderByDescending(r => r.DateTime);
                foreach (ActivityLogWindowDetails row in rows)
                    Logs.Add(row);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ActivityLogViewModel.Reload: " + ex.Message);
            }
        }

        /// <summary>Shows the newest log.</summary>
        public void OpenLast()
        {
            SelectedLog = Logs.FirstOrDefault();
        }

        /// <summary>
        /// A row of a session summary; its file count is the number of distinct item lines in its log
        /// (header lines are bracketed; WriteLog repeats the last item for a record without a name).
        /// </summary>
        private static ActivityLogWindowDetails Row(string summaryFile, string linesFolder)
        {
            XElement session;
            try { session = XElement.Parse(File.ReadAllText(summaryFile)); }
            catch (Exception) { return null; }
            string name = Path.GetFileNameWithoutExtension(summaryFile);
            string log = Directory.Exists(linesFolder) ? Directory.GetFiles(linesFolder, name, SearchOption.AllDirectories).FirstOrDefault() : null;
            DateTime start = DateTime.ParseExact((string)session.Attribute("start"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact((string)session.Attribute("end"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            string status = (string)session.Attribute("status");
            return new ActivityLogWindowDetails
            {
                Operation = (string)session.Attribute("operation"),
                BackupSetName = (string)session.Attribute("details"),
                DateTime = start,
                Duration = (end - start).ToString(@"hh\:mm\:ss"),
                Status = status == "0" ? "Success" : status == "3" ? "Cancelled" : "Failure",
                Files = log == null ? 0 : File.ReadAllLines(log).Where(l => l.Trim().Length > 0 && !l.StartsWith("[")).Distinct().Count(),
                FilePath = log
            };
        }
    }
}
