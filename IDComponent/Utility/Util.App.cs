using System;
using System.Diagnostics;
using IDComponent.AppResource;
using IDComponent.Connect;

namespace IDComponent.Utility
{
    // Members the main application (008) calls.
    public partial class Util
    {
        /// <summary>
        /// Measures the upload rate to the web service by posting 256 KB and keeps it (KB/s) in
        /// the common settings as UPLOADRATE; false when the post fails.
        /// </summary>
        public bool CalculateUploadRate()
        {
            try
            {
                string payload = "data=" + new string('0', 256 * 1024);
                Stopwatch watch = Stopwatch.StartNew();
                string reply;
                bool posted = new HttpConnect(APPDATA_PATH, EXEPATH).ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), "/", payload, false, "POST", out reply, "application/x-www-form-urlencoded", false);
                watch.Stop();
                if (!posted)
                    return false;
                long rate = (long)(256 / Math.Max(watch.Elapsed.TotalSeconds, 0.001));
                return WriteUserProfile(JoinPath(APPDATA_PATH, IBCOMMON), IBWINIDRIVEINI, ELMERAIDRIVE, "UPLOADRATE", rate.ToString());
            }
            catch (Exception ex)
            {
                Write_Trace("CalculateUploadRate: " + ex.Message);
                return false;
            }
        }
    }
}
