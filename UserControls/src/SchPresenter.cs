using System;
using System.Globalization;
using System.Linq;
using IDComponent.Utility;

namespace UserControls
{
    /// <summary>
    /// Schedule rules behind SchControl: the next run of a schedule and the e-mail check.
    /// Day codes are those of the day check boxes: 1 = Sunday ... 7 = Saturday, or "Hourly",
    /// "Monthly", "Immediate".
    /// </summary>
    public class SchPresenter
    {
        public const string SCH_TIME_FORMAT = "MM-dd-yyyy H:mm:ss";

        /// <summary>
        /// Next run time ("MM-dd-yyyy H:mm:ss") of a schedule: the time of day of schTime on the
        /// first matching day after now; monthly runs on schDate's day of the month; immediate
        /// runs at schTime itself. No days gives "".
        /// </summary>
        public string pSch_Build_Date(string days, DateTime schDate, DateTime schTime)
        {
            return Build(days, schDate, schTime, DateTime.Now);
        }

        internal static string Build(string days, DateTime schDate, DateTime schTime, DateTime now)
        {
            days = (days ?? string.Empty).Trim();
            DateTime next;
            if (days.Length == 0)
                return string.Empty;
            if (days == "Immediate")
                next = schTime;
            else if (days.Equals("Hourly", StringComparison.OrdinalIgnoreCase))
            {
                next = new DateTime(now.Year, now.Month, now.Day, now.Hour, schTime.Minute, 0);
                if (next <= now)
                    next = next.AddHours(1);
            }
            else if (days.Equals("Monthly", StringComparison.OrdinalIgnoreCase))
            {
                next = AtDay(now.Year, now.Month, schDate.Day, schTime);
                if (next <= now)
                    next = AtDay(now.AddMonths(1).Year, now.AddMonths(1).Month, schDate.Day, schTime);
            }
            else
            {
                var codes = days.Split(',').Select(d => d.Trim()).ToList();
                next = new DateTime(now.Year, now.Month, now.Day, schTime.Hour, schTime.Minute, 0);
                int n = 0;
                while ((next <= now || !codes.Contains(((int)next.DayOfWeek + 1).ToString())) && n++ < 8)
                    next = next.AddDays(1);
                if (n > 8)
                    return string.Empty;
            }
            return next.ToString(SCH_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        private static DateTime AtDay(int year, int month, int day, DateTime time)
        {
            return new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)), time.Hour, time.Minute, 0);
        }

        /// <summary>
        /// True when every address of a comma or semicolon separated list is valid.
        /// </summary>
        public bool ValidateMailid(string mailIds)
        {
            var ids = (mailIds ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            return ids.Count > 0 && ids.All(Util.ValidateMailid);
        }

        /// <summary>
        /// Default time offered for a first schedule: 8 PM today.
        /// </summary>
        public DateTime RecommendedTimeDefault()
        {
            return DateTime.Today.AddHours(20);
        }
    }
}
