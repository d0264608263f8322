using System;
using System.Collections.Concurrent;

namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// Totals of the last enumeration of every backup set, by user and set name.
    /// </summary>
    public class EnumerationStatistics
    {
        public static EnumerationStatistics Instance { get; } = new EnumerationStatistics();

        private readonly ConcurrentDictionary<string, Statistics> totals = new ConcurrentDictionary<string, Statistics>(StringComparer.OrdinalIgnoreCase);

        private static string Key(string sUserName, string sBackupSetName)
        {
            return sUserName + "|" + sBackupSetName;
        }

        public void SetTotalStatistics(string sUserName, string sBackupSetName, Statistics statistics)
        {
            this.totals[Key(sUserName, sBackupSetName)] = statistics;
        }

        /// <summary>
        /// Totals of the set's last enumeration; zero when it was not enumerated yet.
        /// </summary>
        public Statistics GetTotalStatistics(string sUserName, string sBackupSetName)
        {
            return this.totals.TryGetValue(Key(sUserName, sBackupSetName), out Statistics statistics) ? statistics : new Statistics();
        }
    }
}
