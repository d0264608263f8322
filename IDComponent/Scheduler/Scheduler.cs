using System;
using System.Collections.Generic;
using System.Linq;
using IDComponent.Utility;

namespace IDComponent.Scheduler
{
    /// <summary>
    /// Read side of the schedule for the screens and the tray: the user's next scheduled job.
    /// </summary>
    public class Scheduler
    {
        private readonly string sAppPath;

        public Scheduler(string sAppPath)
        {
            this.sAppPath = sAppPath ?? string.Empty;
        }

        /// <summary>
        /// Gives the user's next scheduled job: its time ("MM-dd-yyyy H:mm:ss"), its days,
        /// backup set and profile, and whether it runs immediately. All stay empty when the
        /// user has no scheduled job.
        /// </summary>
        public void GetImmediateSchedulerData(string sUsername, Util objUtil, string sIBCommon, ref string sNextTransfer, ref string sScheduledForDay, ref string sBackupsetName, ref string sProfileUser, ref bool bImmediate)
        {
            List<GlobalType.Scheduledval> schlist = new List<GlobalType.Scheduledval>();
            new SchBackup(this.sAppPath, objUtil?.EXEPATH, ref schlist);
            GlobalType.Scheduledval[] mine = schlist.Where(s => string.Equals(s.username, sUsername, StringComparison.OrdinalIgnoreCase)).ToArray();
            sNextTransfer = string.Empty;
            sScheduledForDay = string.Empty;
            sBackupsetName = string.Empty;
            sProfileUser = string.Empty;
            bImmediate = false;
            if (mine.Length == 0)
                return;
            GlobalType.Scheduledval next = mine.FirstOrDefault(s => string.Equals(s.ScheduledForDay, SchBackup.IMMEDIATE, StringComparison.OrdinalIgnoreCase));
            bImmediate = next.BackupsetName != null;
            if (!bImmediate)
                next = mine.OrderBy(s => SchBackup.TryParseTime(s.Nexttransfer, out DateTime d) ? d : DateTime.MaxValue).First();
            sNextTransfer = next.Nexttransfer ?? string.Empty;
            sScheduledForDay = next.ScheduledForDay ?? string.Empty;
            sBackupsetName = next.BackupsetName ?? string.Empty;
            sProfileUser = next.ProfileUser ?? string.Empty;
        }
    }
}
