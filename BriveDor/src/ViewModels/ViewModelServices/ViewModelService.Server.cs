using System;
using System.Globalization;

namespace BriveDor.ViewModels.ViewModelServices
{
    public sealed partial class ViewModelService
    {
        /// <summary>
        /// A date and time text shown in the current culture's format ("g": short date and time);
        /// an empty text when it can't be read.
        /// </summary>
        public string ConvertAndGetDateTime(string dateTime, string format = "g")
        {
            string convertedDate = string.Empty;
            try
            {
                convertedDate = DateTime.Parse(dateTime, CultureInfo.CurrentCulture).ToString(format, CultureInfo.CurrentCulture);
            }
            catch (Exception e)
            {
                ObjUtil.Write_UITrace("error in ConvertAndGetDateTime " + e.Message);
            }
            return convertedDate;
        }

        /// <summary>
        /// A server screen's restore (SharePoint, Oracle, ...) started (with the text to show) or
        /// ended: while it runs, CheckServerRestoreProgress keeps the screens on their restore tab.
        /// </summary>
        public void ServerRestoreStartStopStatus(bool started, string message)
        {
            IsRestoreInProgress = started;
            ObjUtil.Write_UITrace(started ? "Server restore started: " + message : "Server restore ended");
        }
    }
}
