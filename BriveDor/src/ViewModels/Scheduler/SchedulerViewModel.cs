using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BriveDor.ViewModels.Utility;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.Scheduler
{
    /// <summary>
    /// View model of the scheduler page: per backup set the days, the time and the e-mail
    /// notification of its scheduled backup. Saving writes the record to the schedule data file
    /// that the service's scheduler reads, then asks the service to check the schedule time.
    /// </summary>
    public class SchedulerViewModel : BaseViewModels.BaseViewModel
    {
        /// <summary>One day of the week, ticked when the backup runs on it.</summary>
        public class SchedulerDay : BaseViewModels.BaseViewModel
        {
            private bool isChecked;
            public DayOfWeek Day { get; set; }
            public string Name { get { return CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(Day); } }
            public bool IsChecked { get { return isChecked; } set { isChecked = value; RaisePropertyChanged("IsChecked"); } }
        }

        private string selectedBackupSet;
        private bool isScheduleEnabled;
        private DateTime scheduleTime = DateTime.Today.AddHours(20);
        private bool isEmailChecked;
        private string statusMessage;

        public ObservableCollection<string> BackupSets { get; private set; }
        public ObservableCollection<SchedulerDay> SchedularItems { get; private set; }
        public ObservableCollection<string> EmailIds { get; private set; }
        public RelayCommand SaveChangesCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }

        public SchedulerViewModel()
        {
            BackupSets = new ObservableCollection<string>();
            EmailIds = new ObservableCollection<string>();
            SchedularItems = new ObservableCollection<SchedulerDay>(Enumerable.Range(0, 7).Select(d => new SchedulerDay { Day = (DayOfWeek)d }));
            SaveChangesCommand = new RelayCommand(o => SaveChanges());
            RefreshCommand = new RelayCommand(o => LoadBackupSets());
            LoadBackupSets();
            ViewModelServices.ViewModelService.Instance.SchedulerVisibilityChanged += OnSchedulerVisibilityChanged;
        }

        public string SelectedBackupSet
        {
            get { return selectedBackupSet; }
            set { selectedBackupSet = value; RaisePropertyChanged("SelectedBackupSet"); LoadSchedule(); }
        }
        public bool IsScheduleEnabled { get { return isScheduleEnabled; } set { isScheduleEnabled = value; RaisePropertyChanged("IsScheduleEnabled"); } }
        public DateTime ScheduleTime { get { return scheduleTime; } set { scheduleTime = value; RaisePropertyChanged("ScheduleTime"); } }
        public bool IsEmailChecked { get { return isEmailChecked; } set { isEmailChecked = value; RaisePropertyChanged("IsEmailChecked"); } }
        public string StatusMessage { get { return statusMessage; } set { statusMessage = value; RaisePropertyChanged("StatusMessage"); } }

        private SchBackup NewSchBackup(ref List<GlobalType.Scheduledval> schedules)
        {
            return new SchBackup(ObjUtil.APPDATA_PATH, AppDomain.CurrentDomain.BaseDirectory, ref schedules);
        }

        /// <summary>The user's online backup sets (the default set when there are none yet).</summary>
        public void LoadBackupSets()
        {
            List<string> sets = new List<string>();
            ObjUtil.ReadXMLBackupset(SignedInUserName, ref sets, (int)BackupSetType.Backup);
            if (sets.Count == 0)
                sets.Add("Default BackupSet_" + Util.StripSpecialChars(Util.GetCurrentProfilename()));
            BackupSets.Clear();
            foreach (string set in sets)
                BackupSets.Add(set);
            SelectedBackupSet = BackupSets.Contains(SelectedBackupSet) ? SelectedBackupSet : BackupSets[0];
        }

        /// <summary>
        /// A Schedule button opened the scheduler on its set (ViewModelService.SetSchedulerVisibility):
        /// that set is chosen, and listed also when it is not an online set (an AI set, a server set).
        /// </summary>
        private void OnSchedulerVisibilityChanged(bool isVisible, string backupSetName, bool fromBackupGrid)
        {
            if (!isVisible)
                return;
            LoadBackupSets();
            if (!BackupSets.Contains(backupSetName))
                BackupSets.Add(backupSetName);
            SelectedBackupSet = backupSetName;
        }

        /// <summary>Shows the saved schedule of the selected set (none: schedule off, no day ticked).</summary>
        private void LoadSchedule()
        {
            List<GlobalType.Scheduledval> schedules = null;
            NewSchBackup(ref schedules);
            string userName = SignedInUserName;
            GlobalType.Scheduledval sch = schedules.FirstOrDefault(s => string.Equals(s.username, userName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.BackupsetName, SelectedBackupSet, StringComparison.OrdinalIgnoreCase));
            IsScheduleEnabled = !string.IsNullOrEmpty(sch.BackupsetName);
            bool daily = string.Equals(sch.ScheduledForDay, SchBackup.DAILY, StringComparison.OrdinalIgnoreCase);
            string[] days = (sch.ScheduledForDay ?? string.Empty).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (SchedulerDay item in SchedularItems)
                item.IsChecked = IsScheduleEnabled && (daily || days.Any(d => item.Day.ToString().StartsWith(d, StringComparison.OrdinalIgnoreCase)));
            DateTime next;
            if (DateTime.TryParseExact(sch.Nexttransfer, SchBackup.SCH_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out next))
                ScheduleTime = next;
            IsEmailChecked = sch.mailnoti == "1";
            EmailIds.Clear();
            foreach (string mail in (sch.Mailto ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                EmailIds.Add(mail.Trim());
        }

        /// <summary>
        /// Saves the schedule of the selected set: days ("Daily" when all seven), the next run at the
        /// chosen time and the e-mail notification. A schedule needs a day, and e-mail notification
        /// needs an address; otherwise nothing is saved. Returns whether it was saved.
        /// </summary>
        public bool SaveChanges()
        {
            List<SchedulerDay> days = SchedularItems.Where(d => d.IsChecked).ToList();
            if (IsScheduleEnabled && days.Count == 0)
            {
                StatusMessage = LocalizationUtility.GetLocalizationString("MSG_SCH_SELECT_DAY");
                return false;
            }
            if (IsScheduleEnabled && IsEmailChecked && EmailIds.Count == 0)
            {
                StatusMessage = LocalizationUtility.GetLocalizationString("MSG_SCH_ENTER_EMAIL");
                return false;
            }
            string userName = SignedInUserName;
            GlobalType.Scheduledval sch = new GlobalType.Scheduledval
            {
                ProfileUser = Util.GetCurrentProfilename(),
                BackupsetName = SelectedBackupSet,
                ScheduledForDay = days.Count == 7 ? SchBackup.DAILY : string.Join(",", days.Select(d => d.Day.ToString().Substring(0, 3))),
                mailnoti = IsEmailChecked ? "1" : "0",
                Mailto = string.Join(";", EmailIds),
                Actualtransfer = ScheduleTime.ToString("HH:mm", CultureInfo.InvariantCulture)
            };
            DateTime next = DateTime.Today.Add(ScheduleTime.TimeOfDay);
            while (days.Count > 0 && (next <= DateTime.Now || !days.Any(d => d.Day == next.DayOfWeek)))
                next = next.AddDays(1);
            sch.Nexttransfer = next.ToString(SchBackup.SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
            List<GlobalType.Scheduledval> schedules = null;
            NewSchBackup(ref schedules).WriteSchData(sch, userName, !IsScheduleEnabled, true, false);
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.CHECKSCHTIME, userName));
            ViewModelServices.ViewModelService.Instance.RaiseSchedulerChanged();
            StatusMessage = LocalizationUtility.GetLocalizationString("MSG_SCH_SAVED");
            return true;
        }
    }
}
