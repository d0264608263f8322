/*
 * Runs an external utility executable for sync commands and wraps related backend, settings and
 * device-identity helpers. ExecuteEvsExe and ExecuteEvsExeForVersion pick one of two executables
 * from the account's dedup setting and start it with redirected streams. They pump the Windows
 * message loop until it exits, while event handlers fill static string buffers that are copied and
 * cleared before returning. The version path also feeds a FormProgressforVersion progress bar from
 * XML lines the utility prints, using the form's Tag to pass the process ID. The static helpers
 * build proxy strings, device IDs from WMI disk data, read a per-user password file, and wrap
 * ScriptHandler requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Management;
using System.Threading;
using System.Xml;
using System.Windows.Forms;

namespace Sync
{
    /// <summary>
    /// Mixes static helpers with one instance method; only instances built through the internal
    /// constructor carry the progress form that ExecuteEvsExeForVersion needs.
    /// </summary>
    public class EVSAPI
    {

        /// <summary>
        /// Progress window updated during a version download; its Tag carries the running utility's
        /// process ID from ExecuteEvsExeForVersion to the output handler.
        /// </summary>
        internal FormProgressforVersion formProgressVersion;
        /// <summary>
        /// Leaves formProgressVersion null, so an instance built this way must not call
        /// ExecuteEvsExeForVersion.
        /// </summary>
        public EVSAPI()
        {
        }

        internal EVSAPI(FormProgressforVersion formProgress)
        {
            formProgressVersion = formProgress;
        }

        /// <param name="StartInfoArguments"></param>
        /// <summary>
        /// Starts the EVS Process.
        /// Execute Utility commands which are handled by EVS.
        /// </summary>
        /// <returns>String of Error, if any occured during the process 
        /// otherwince returns null string</returns>
        internal static string ExecuteEvsExe(string StartInfoArguments)
        {

            // Clears the shared static output buffer; it is cleared again just before Start and
            // after the result is copied.
            tempOutPutReadLine = "";



            using (Process evsProcess = new Process())
            {
                ProcessStartInfo proInfo;
                // The DedupAccount value in the current user's sync config, located through
                // PathEngine's BriveDorUserName, chooses the executable; any value other than the
                // exact string "True" selects the non-dedup one.
                if(UserSettingsReaderWriter.GetConfigurationValue(PathEngine.GetSyncConfigFullFilePath(PathEngine.PathEngineValues.BriveDorUserName), ConfigurationKey.DedupAccount)=="True")
                {
                 var RunningFolderPath = PathEngine.GetApplicationPath();
                 TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[ExecuteEvsExe] Info: DEDUP ACCOUNT");
                 proInfo = new ProcessStartInfo(RunningFolderPath + "\\" + Sync.Properties.Resources.UtilexeSdutil, StartInfoArguments);
                }
                else
                {
                 var RunningFolderPath = PathEngine.GetApplicationPath();
                 TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[ExecuteEvsExe] [Info][NON - DEDUP ACCOUNT]");
                 proInfo = new ProcessStartInfo(RunningFolderPath + "\\" + Sync.Properties.Resources.UtilexeName, StartInfoArguments);
                 }
                // Redirection requires UseShellExecute to be false; standard output is decoded as
                // UTF-8, while standard error keeps the default encoding in this method.
                proInfo.LoadUserProfile = true;
                proInfo.UseShellExecute = false;
                proInfo.RedirectStandardError = true;
                proInfo.RedirectStandardInput = true;
                proInfo.RedirectStandardOutput = true;
                proInfo.CreateNoWindow = true;
                proInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                evsProcess.StartInfo = proInfo;
                // Handlers are attached before Start so that no line is lost once asynchronous
                // reading begins.
                evsProcess.OutputDataReceived += new DataReceivedEventHandler(server_details_OutputDataReceived);
                evsProcess.ErrorDataReceived += new DataReceivedEventHandler(server_details_ErrorDataReceivedExecuteEvsExe);
                try
                {
                    tempOutPutReadLine = "";
                    evsProcess.Start();
                }
                catch (Exception exp)
                {
                    // A launch failure is only traced and returns an empty string, which is the
                    // same result as a run that printed nothing.
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception while executing Evs Exe: " + Environment.NewLine + exp.Message + Environment.NewLine + exp.StackTrace);
                    return "";
                }

                // Asynchronous reads may begin only after Start; from here on the handlers run on
                // thread-pool threads.
                evsProcess.BeginOutputReadLine();
                evsProcess.BeginErrorReadLine();

                // Polls every 10 ms and pumps Windows messages, so a UI thread that calls this
                // keeps repainting while the utility runs.
                while (!evsProcess.HasExited)
                {

                    System.Threading.Thread.Sleep(10);

                    evsProcess.Refresh();
                    Application.DoEvents();
                }


                proInfo = null;

                // The parameterless WaitForExit also waits until the redirected streams are fully
                // read, so the last output lines reach the buffer before it is copied.
                evsProcess.WaitForExit();
                // Copying first and then clearing leaves the buffer empty for the next call; lines
                // are joined with no separator, so output lines "A" and "B" return "AB".
                string tempReadLineCopy = tempOutPutReadLine;
                tempOutPutReadLine = "";
                return tempReadLineCopy;

            }

        }

        /// <summary>
        /// Static because the handlers are static, so every ExecuteEvsExe call shares it; only one
        /// run should be in flight at a time.
        /// </summary>
        static string tempOutPutReadLine = "";

        private static void server_details_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data value marks the end of the stream and is skipped.
            if (e.Data != null)
            {
                tempOutPutReadLine += e.Data;
            }
        }

        /// <summary>
        /// Standard error is written to the trace only and is never part of the returned text.
        /// </summary>
        private static void server_details_ErrorDataReceivedExecuteEvsExe(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "###Execute EVS exe: " + e.Data.ToString() + " ###");
            }
        }

        /// <summary>
        /// Collects standard error for ExecuteEvsExe ForVersion; unlike ExecuteEvsExe, that path
        /// returns error text rather than standard output.
        /// </summary>
        static string VersionDownloadErorOutput = "";
        /// <summary>
        /// Execute Utility commands which are handled by EVS.
        /// Shows Progress for the Versioned File download.
        /// </summary>
        /// <returns>String of Error, if any occured during the process 
        /// otherwince returns null string</returns>
        internal string ExecuteEvsExeForVersion(string Userid, string Password, string StartInfoArguments)
        {
            // Returns the utility's accumulated standard error, or an empty string when none was
            // written; progress arrives from standard output through the handler below. Start is
            // not wrapped here, so a launch failure throws to the caller.
            using (Process evsProcess = new Process())
            {
                ProcessStartInfo proInfo;
                var SyncConfigFullFileName = PathEngine.GetSyncConfigFullFilePath(PathEngine.PathEngineValues.BriveDorUserName);
                var RunningFolderPath = PathEngine.GetApplicationPath();


                if (UserSettingsReaderWriter.GetConfigurationValue(SyncConfigFullFileName, ConfigurationKey.DedupAccount) == "True")
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[ExecuteEvsExeForVersion] Info: DEDUP ACCOUNT");
                    proInfo = new ProcessStartInfo(RunningFolderPath + "\\" + Sync.Properties.Resources.UtilexeSdutil, StartInfoArguments);
                }
                else
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[ExecuteEvsExeForVersion] [Info][NON - DEDUP ACCOUNT]");
                    proInfo = new ProcessStartInfo(RunningFolderPath + "\\" + Sync.Properties.Resources.UtilexeName, StartInfoArguments);
                }
                proInfo.LoadUserProfile = true;
                proInfo.UseShellExecute = false;
                proInfo.RedirectStandardError = true;
                proInfo.RedirectStandardInput = true;
                proInfo.RedirectStandardOutput = true;
                proInfo.CreateNoWindow = true;
                proInfo.StandardOutputEncoding = Encoding.UTF8;
                proInfo.StandardErrorEncoding = Encoding.UTF8;
                evsProcess.StartInfo = proInfo;
                evsProcess.OutputDataReceived += new DataReceivedEventHandler(server_details_OutputDataReceivedforVersion);
                evsProcess.ErrorDataReceived += new DataReceivedEventHandler(server_details_ErrorDataReceived);
                evsProcess.Start();
                // Saves the process ID on the form so the output handler can check whether the
                // process still exists.
                formProgressVersion.Tag = evsProcess.Id;
                evsProcess.BeginOutputReadLine();
                evsProcess.BeginErrorReadLine();

                while (!evsProcess.HasExited)
                {

                    System.Threading.Thread.Sleep(10);

                    evsProcess.Refresh();
                    Application.DoEvents();
                }


                proInfo = null;

                // Waits for both redirected streams to drain so the error buffer is complete
                // before it is read.
                evsProcess.WaitForExit();
                // This local shadows the static field of the same name; the static error buffer is
                // then cleared for the next run.
                string tempOutPutReadLine = VersionDownloadErorOutput;
                VersionDownloadErorOutput = "";

                if (tempOutPutReadLine != "")
                {
                    return tempOutPutReadLine;
                }
                else
                {
                    return "";
                }
            }



        }

        private void server_details_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (e.Data != null)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "###File Version Download error: " + e.Data.ToString() + " ###");
                // Error lines are appended with no separator, so a multi-line error comes back run
                // together.
                VersionDownloadErorOutput += e.Data;
            }

        }

        /// <summary>
        /// Runs for every standard output line. GetProcessById throws ArgumentException when no
        /// process with the stored ID is running, and that case is treated as completion, forcing
        /// the bar to 100%.
        /// </summary>
        private void server_details_OutputDataReceivedforVersion(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Process.GetProcessById((int)formProgressVersion.Tag);
                // Only lines containing '<' are treated as progress XML; all other output is
                // ignored.
                if (e.Data != null && e.Data.ToString().Contains("<"))
                {
                    try
                    {
                        {
                            // The first progress line hides the connecting label; Invoke marshals
                            // the change onto the form's UI thread when called from the reader
                            // thread.
                            if (formProgressVersion.LabelConnecting.InvokeRequired)
                            {
                                formProgressVersion.LabelConnecting.Invoke(new ThreadStart(delegate { if (formProgressVersion.LabelConnecting.Visible) formProgressVersion.LabelConnecting.Visible = false; }));
                            }
                            else
                            {
                                if (formProgressVersion.LabelConnecting.Visible)
                                    formProgressVersion.LabelConnecting.Visible = false;
                            }
                        }

                        XmlDocument xDoc = new XmlDocument();
                        // Each line must be a complete XML document on its own; parse errors fall
                        // into the empty catch and the line is dropped.
                        xDoc.LoadXml(e.Data.ToString());
                        if (formProgressVersion.ProgressBarVersion.InvokeRequired)
                        {
                            formProgressVersion.ProgressBarVersion.Invoke(new ThreadStart(delegate
                            {
                                // Reads the per attribute of the first item element: per="45%"
                                // sets Value to 45 and Text to "45%". A non-numeric or
                                // out-of-range value throws and is swallowed.
                                formProgressVersion.ProgressBarVersion.Value = Convert.ToInt32(xDoc.SelectNodes("//item")[0].Attributes["per"].Value.Replace("%", ""));
                                formProgressVersion.ProgressBarVersion.Text = xDoc.SelectNodes("//item")[0].Attributes["per"].Value;
                            }));
                        }
                        else
                        {
                            formProgressVersion.ProgressBarVersion.Value = Convert.ToInt32(xDoc.SelectNodes("//item")[0].Attributes["per"].Value.Replace("%", ""));
                            formProgressVersion.ProgressBarVersion.Text = xDoc.SelectNodes("//item")[0].Attributes["per"].Value;
                        }
                        xDoc = null;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (ArgumentException)
            {
                // Reached once the process is gone; UI errors here, such as a disposed form, are
                // ignored.
                try
                {
                    if (formProgressVersion.ProgressBarVersion.InvokeRequired)
                    {
                        formProgressVersion.ProgressBarVersion.Invoke(new ThreadStart(delegate
                        {
                            formProgressVersion.ProgressBarVersion.Value = 100;
                            formProgressVersion.ProgressBarVersion.Text = "100%";

                        }));
                    }
                    else
                    {
                        formProgressVersion.ProgressBarVersion.Value = 100;
                        formProgressVersion.ProgressBarVersion.Text = "100%";
                    }
                }
                catch (Exception)
                {
                }

                return;
            }
        }

        /// <summary>
        /// Reports the link status.
        /// </summary>
        /// <returns>Always returns TRUE (online mode).</returns>
        /// 
        public static bool GetLinkStatus()
        {
            return true;
        }


        /// <summary>
        /// Gets Image Attributes for the passed image file path
        /// This function calls the vblib library which uses METADATAs
        /// </summary>
        /// <returns>String containing Metadata</returns>
        public static string GetImageAttributes(string strImagePath)
        {

            // Every path returns either the full attribute string or an empty string.
            string strAttrib = "";
            string strDate = "";
            string strLatitude = "";
            string strLongitude = "";
            string strCameramaker = "";

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Fetching MetaData for : " + strImagePath);

            // A null path passes the first test, but File.Exists returns false for null, so it
            // also ends in the empty-string branch.
            if (strImagePath != "" && File.Exists(strImagePath))
            {
                //Variables declarations
                ImageMetaData objImageMetaData = null;

                //Creating an object of my VB .Net Intropp COM Component,
                //it will pass the pic file and get the result and store in Current object as properties.

                try
                {
                    //For parsing strImagePath string
                    objImageMetaData = new ImageMetaData(strImagePath);

                }
                catch (Exception)
                {
                    // If ImageMetaData cannot read the file, no partial metadata is returned.
                    return "";
                }

                //Assign the result to the declared variables from MetaData function.

                //For DateTakenIn String
                strDate = "Dt:" + objImageMetaData.DateTaken();
                //For GPSLatitudeIn String
                strLatitude = "Lt:" + objImageMetaData.GPSLatitude();
                //For GPSLongitude String
                strLongitude = "Lg:" + objImageMetaData.GPSLongitude();
                //For CameraMaker String
                strCameramaker = "Dev:" + objImageMetaData.CameraMaker();

                // The format is Dt:date|Lt:lat,Lg:long|Dev:maker; date D, latitude 1, longitude 2
                // and maker M give "Dt:D|Lt:1,Lg:2|Dev:M". Empty fields keep their prefixes.
                strAttrib = strDate + "|" + strLatitude + "," + strLongitude + "|" + strCameramaker;
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Metadata is : " + strAttrib);
                objImageMetaData = null;

                //Return the Traversed Metadata attributes to the Concerned Platform.
                return strAttrib;
            }
            else
            {

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Image does not exists : " + strImagePath);
                return "";
            }
        }

        /// <summary>
        /// The following function requests the backend to convert video files
        /// as per Converted Format Ids.
        /// </summary>
        /// <param name="FilePaths"> </param>
        /// <param name="UserId"> </param>
        /// <param name="Password"> </param>
        /// <param name="ConfigFilePath"> </param>
        public static void ConvertVideoFiles(string FilePaths, string UserId, string Password, string ConfigFilePath)
        {
            // An empty path list skips the request and only logs a critical trace.
            if (FilePaths.Length > 0)
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Video Conversion initiated by Backend");
                ScriptHandler sh = new ScriptHandler();
                try
                {
                    // Failures of the backend request are traced and swallowed, so the caller gets
                    // no result either way.
                    sh.ScriptPostForVideoConversion(UserId, Password, FilePaths, ConfigFilePath);
                }
                catch (Exception e)
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Caught while video conversion: " + e.Message);
                    return;
                }
                sh = null;
                return;
            }
            TraceWriter.Write(TraceWriter.TraceType.CRITICAL, "video path is null");
        }

        public static string MakeProxyString(string configFilePath)
        {
            string IEProxy = UserSettingsReaderWriter.GetConfigurationValue(configFilePath,
                                                                            ConfigurationKey.ProxySettings);

            // The proxy settings are read only when the setting equals the Manual or AutoDetect
            // enum name; any other value yields an empty string.
            if ((IEProxy == ConfigurationValue.Manual.ToString()) || (IEProxy == ConfigurationValue.AutoDetect.ToString()))
            {
                string proxyUserName = UserSettingsReaderWriter.GetConfigurationValue(configFilePath,
                                                                        ConfigurationKey.UserIdforProxy);
                string proxyPassword = UserSettingsReaderWriter.GetConfigurationValue(configFilePath,
                                                                        ConfigurationKey.PasswordforProxy);
                string proxyaddin = UserSettingsReaderWriter.GetConfigurationValue(configFilePath,
                                                                        ConfigurationKey.ProxyServer);
                string proxyPort = UserSettingsReaderWriter.GetConfigurationValue(configFilePath,
                                                                        ConfigurationKey.ProxyPort);

                // A missing user name or password becomes empty instead of cancelling the proxy.
                if (proxyUserName == ConfigurationKey.NoFileorKey.ToString()) proxyUserName = "";
                if (proxyPassword == ConfigurationKey.NoFileorKey.ToString()) proxyPassword = "";

 
                // Server and port are both required; if either is missing, no proxy string is
                // built.
                if (proxyaddin == ConfigurationKey.NoFileorKey.ToString() ||
                    proxyPort == ConfigurationKey.NoFileorKey.ToString())
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "One of proxy parameters equal to NoFileorKey"); 
                    return "";
                }
                 // With no credentials, server host and port 8080, the result is ":@host:8080".
                 return proxyUserName + ":" + proxyPassword + "@" + proxyaddin + ":" + proxyPort;
            }
            return "";
        }

        public static string GetSyncAccountInfo(string SyncUserName, string SyncPassword, string ConfigPath)
        {
            string ResponseDetails = "";

            ScriptHandler sh = new ScriptHandler();
            try
            {
                // Posts to the AccountDetailsUrl resource; the raw response is returned, or an
                // empty string if the call throws before assigning it.
                ResponseDetails = sh.ScriptPostAccInfo(SyncUserName, SyncPassword, Sync.Properties.Resources.AccountDetailsUrl, false, ConfigPath);
            }
            catch (Exception e)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                                         "Caught while GetSyncAccountInfo: " + e.Message);
                return ResponseDetails;
            }
            return ResponseDetails;

        }

        public static string ShareItemOnBrivedor(string BriveDorUserName, string FilePathToShare, string ConfigPath)
        {
            // Sets the global user name first, because PathEngine lookups, such as the config path
            // used by ExecuteEvsExe, depend on it.
            PathEngine.PathEngineValues.BriveDorUserName = BriveDorUserName;
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "ShareItemOnBrivedor Entered for Path = " + FilePathToShare);

            string ResponseDetails = "";

            ScriptHandler sh = new ScriptHandler();
            try
            {
                string BriveDorPassword = GetBriveDorPassword(BriveDorUserName);

                // Backslashes are turned into forward slashes before sending, so a\b.txt is sent
                // as a/b.txt.
                ResponseDetails = sh.ShareItemOnBrivedor(BriveDorUserName, BriveDorPassword, FilePathToShare.Replace('\\', '/'), ConfigPath);

                // Any response containing SUCCESS counts as success; the "SUCCESS:" prefix is
                // removed and the remainder is appended to the LaunchBrowser resource and started
                // as a process.
                if (!string.IsNullOrEmpty(ResponseDetails) && ResponseDetails.Contains("SUCCESS"))
                {
                    string AccessURL = ResponseDetails.Replace("SUCCESS:", "");
                    Process.Start(Sync.Properties.Resources.LaunchBrowser + AccessURL);
                }
                else
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Failure response rcvd by for web access is  " + ResponseDetails);
                }
            }
            catch (Exception e)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                                         "Caught while GetSyncAccountInfo: " + e.Message);
                // Any exception, including one from Process.Start, returns whatever response had
                // already been received.
                return ResponseDetails;
            }

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "ShareItemOnBrivedor Exited for Path = " + FilePathToShare);
            return ResponseDetails;
        }

        public static string GetBriveDorPassword(string BriveDorUserName)
        {
            if (string.IsNullOrWhiteSpace(BriveDorUserName))
            {
                return string.Empty;
            }

            var rootInfo = Directory.GetParent(PathEngine.GetUserIDFolderPath(BriveDorUserName).TrimEnd('\\'));
            if (rootInfo == null)
            {
                return string.Empty;
            }

            var pwdFile = Path.Combine(rootInfo.FullName, BriveDorUserName + ".txt");
            if (!File.Exists(pwdFile))
            {
                return string.Empty;
            }

            // The file is read as UTF-16 (Encoding.Unicode) before it is decoded.
            return DecryptPwd(File.ReadAllText(pwdFile, Encoding.Unicode));

        }

        /// <summary>
        /// Reverses a per-character offset: each input character has the key character at (index +
        /// 1) modulo the key length subtracted, and only the low byte of the result is kept.
        /// </summary>
        private static string DecryptPwd(string strText)
        {
            int index = 0;
            int dec = 0;
            string dtxt = "";
            const string TestKey = "PWD_KEY_PLACEHOLDER";

            // Return empty string if passed value is empty string
            try
            {
                if (strText == "")
                {
                    return "";
                }

                // Leading and trailing newlines are ignored before decoding and are trimmed again
                // from the decoded text.
                strText = strText.Trim('\n', '\r');
                if (strText.Length > 0)
                {
                    for (index = 0; index < strText.Length; index++)
                    {
                        dec = strText[index];
                        dec = dec - (TestKey[(index + 1) % TestKey.Length]);
                        // Masking keeps the value in 0..255 even when the subtraction goes
                        // negative, for example -3 & 0xFF is 253, so Convert.ToChar always
                        // receives a valid code.
                        dtxt += Convert.ToChar(dec & 0xFF).ToString();
                    }
                }
                else
                {
                    // Reached when the text held nothing but newlines, so the result is empty.
                    dtxt = strText;
                }
                //Trim off newlines and carriage returns
                dtxt = dtxt.Trim('\n', '\r');

                return dtxt;
            }
            catch (Exception)
            {

                // Any failure yields an empty password, the same result as a missing file.
                return "";
            }

        }

        /// <summary>
        /// GetHDDSignature
        /// </summary>
        /// <param name="BriveDorUserId"></param>
        /// <returns></returns>
        public static string GetHDDSignature(string BriveDorUserId)
        {
            try
            {
                // Queries WMI Win32_DiskDrive; only the first disk enumerated is considered,
                // because both branches return.
                ManagementClass disk = new ManagementClass("Win32_DiskDrive");
                foreach (ManagementObject mo in disk.GetInstances())
                {
                    string DeviceSignature = mo["Signature"].ToString();

                    if (!String.IsNullOrEmpty(DeviceSignature))
                    {
                        return DeviceSignature;
                    }
                    else
                    {
                        // The fallback ID is the Windows user name followed by the account ID, so
                        // user1 and 42 give "user142"; the same value is returned on an exception
                        // and when no disks are listed.
                        return Environment.UserName + BriveDorUserId;
                    }
                }

            }
            catch (Exception exception)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception caught in HDD Signature: " + exception.Message + Environment.NewLine + "Returning Signature: " + Environment.UserName + BriveDorUserId);
                return Environment.UserName + BriveDorUserId;
            }
            return Environment.UserName + BriveDorUserId;
        }

        /// <summary>
        /// Same as the overload above except for the fallback. When Device_ID_Ver in the given
        /// config is "1" after trimming, the machine name is put in front (machine+user+account);
        /// otherwise the result is user+account. The three fallback blocks must stay identical so a
        /// device keeps one ID.
        /// </summary>
        public static string GetHDDSignature(string BriveDorUserId, string sConfigPath)
        {
            try
            {
                ManagementClass disk = new ManagementClass("Win32_DiskDrive");
                foreach (ManagementObject mo in disk.GetInstances())
                {

                    string DeviceSignature = mo["Signature"].ToString();

                    if (!String.IsNullOrEmpty(DeviceSignature))
                    {
                        return DeviceSignature;
                    }
                    else
                    {
                        var version = UserSettingsReaderWriter.GetConfigurationValue(sConfigPath, ConfigurationKey.Device_ID_Ver);
                        string Devid;
                        if (version.Trim() == "1")
                        {
                            Devid = Environment.MachineName + Environment.UserName + BriveDorUserId;
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[GetHDDSignature New] Device_ID_Ver = 1 ");
                        }
                        else
                        {
                            Devid = Environment.UserName + BriveDorUserId;
                        }
                        return Devid;
                    }
                }

            }
            catch (Exception exception)
            {
                // Any WMI exception lands here, including the NullReferenceException from a disk
                // whose Signature is null, and it uses the same configured fallback.
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception caught in HDD Signature New: " + exception.Message);

                var version = UserSettingsReaderWriter.GetConfigurationValue(sConfigPath, ConfigurationKey.Device_ID_Ver);
                string Devid;
                if (version.Trim() == "1")
                {
                    Devid = Environment.MachineName + Environment.UserName + BriveDorUserId;
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[GetHDDSignature New] Device_ID_Ver = 1 ");
                }
                else
                {
                    Devid = Environment.UserName + BriveDorUserId;
                }
                return Devid;
            }
            // Reached only when WMI lists no disks.
            var version1 = UserSettingsReaderWriter.GetConfigurationValue(sConfigPath, ConfigurationKey.Device_ID_Ver);
            string Devid1;
            if (version1.Trim() == "1")
            {
                Devid1 = Environment.MachineName + Environment.UserName + BriveDorUserId;
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "[GetHDDSignature New] Device_ID_Ver = 1 ");
            }
            else
            {
                Devid1 = Environment.UserName + BriveDorUserId;
            }
            return Devid1;
        }

        /// <summary>
        /// A reversible encoding with no key. The text is padded with '#' to a multiple of 4, then
        /// prefixed with the pad count (one digit) and the original length (10 zero-padded digits),
        /// and finally Base64-encoded twice over UTF-8. For "abcde": 5 % 4 = 1, three '#' are
        /// added, and the inner string is "30000000005abcde###".
        /// </summary>
        public static string EncryptString(string stringToEncrypt)
        {
            try
            {
                // Length counts UTF-16 characters, not UTF-8 bytes; an empty input gives pad 0 and
                // the prefix "00000000000".
                int iLength = stringToEncrypt.Length % 4;
                long lLength = stringToEncrypt.Length;
                if (iLength != 0)
                {
                    iLength = 4 - iLength;
                    stringToEncrypt = stringToEncrypt + new string('#', iLength);
                }
                stringToEncrypt = iLength.ToString() + lLength.ToString().PadLeft(10, '0') + stringToEncrypt;
                stringToEncrypt = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToEncrypt));
                stringToEncrypt = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToEncrypt));
            }
            catch
            {
                // Rethrows unchanged, for example the NullReferenceException raised for a null
                // input.
                throw;
            }
            return stringToEncrypt;
        }

        /// <summary>
        /// Splits the text into 4-character blocks and rotates each one. A right shift moves the
        /// last character to the front ("abcd" becomes "dabc"), and a left shift moves the first to
        /// the end ("abcd" becomes "bcda"). Characters after the last whole block are dropped, so a
        /// 6-character input returns 4 characters.
        /// </summary>
        private static string ShiftString(string originalString, bool isRightShift)
        {
            const int iStepLength = 4;
            string sShiftString = string.Empty;
            List<string> lstSplittedList = Enumerable.Range(0, originalString.Length / iStepLength).Select(i => originalString.Substring(i * iStepLength, iStepLength)).ToList();
            foreach (string sSplittedElement in lstSplittedList)
            {
                if (isRightShift)
                    sShiftString += sSplittedElement[3] + sSplittedElement.Remove(3, 1);
                else
                {
                    char cfirstChar = sSplittedElement[0];
                    sShiftString += sSplittedElement.Remove(0, 1) + cfirstChar;
                }
            }
            return sShiftString;
        }
    }
}
