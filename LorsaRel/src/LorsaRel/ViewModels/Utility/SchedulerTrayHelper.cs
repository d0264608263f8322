/*
 * Drives the scheduler side of the tray: it reacts to TCP tray-client events for pause, stop,
 * progress and completion, keeps the shared IniParams cache and the profile keys in step, and sets
 * TrayViewModelService flags that enable or hide scheduler menu items, tooltips and percentages.
 * Progress messages set SCHJOBSTARTED, optype and the express/advanced flag, which
 * CheckforSchduleBackupStatus, ShowHideSchedulerMenuItems and PauseResumeScheduledJobs read later.
 * Notification text is built in two steps: GetImmediateSchedulerData fills the next-schedule
 * fields, then SetSchedulerTime formats them. Several methods re-read the profile rather than
 * trust the cache, because the two can disagree.
 */
using BackupTray;
using IDComponent;
using IDComponent.Scheduler;
using IDComponent.TCP;
using IDUserControlLib.ViewModels.Utility;
using IDComponent.Utility;
using LorsaRel.ViewModels.TCP;
using LorsaRel.View_Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// Extends TrayHelper, whose objUtil, IniParams, AddToIniParams, LOCALPATH and FILEPATHNAME it
    /// uses throughout; an instance hooks into the TCPTrayClientOperations singleton as soon as it
    /// is built.
    /// </summary>
    public class SchedulerTrayHelper : TrayHelper
    {
        #region variable Delcaration
        /// <summary>
        /// True when the last backup-type progress message had optype LocalBackup;
        /// PauseResumeScheduledJobs uses it to pick the pause command kind for ResidualLocal jobs.
        /// </summary>
        bool IsLocalScheduleBackup = false;
        /// <summary>
        /// Reference time for the status "2" timer in CheckforSchduleBackupStatus; reset whenever
        /// status "1" is seen or the file status is rewritten to "0".
        /// </summary>
        DateTime dtPrvStatus;
        /// <summary>
        /// Operation type taken from the leading number of the last progress message;
        /// PauseResumeScheduledJobs reads it to choose which pause command to send.
        /// </summary>
        int optype;
        #endregion
        #region Variables
        /// <summary>
        /// Stays empty until the first status "2" is seen, so it marks whether dtPrvStatus has been
        /// started; nothing here clears it again.
        /// </summary>
        string sDTPrvStatus = "";
        /// <summary>
        /// Next-schedule fields filled by reference in GetImmediateSchedulerData and read by
        /// SetSchedulerTime; sSchedulerDateTime is expected as a date and a time separated by a
        /// space.
        /// </summary>
        string sSchedulerDateTime = "";
        /// <summary>
        /// Compact schedule value; SetSchedulerTime treats "000000010000" as a start-immediately
        /// case and "000000000000" as having no scheduled time.
        /// </summary>
        string sSmallDate = "";
        /// <summary>
        /// Backup set of the next schedule; a case-insensitive match on "Restore ItemSet" switches
        /// SetSchedulerTime to restore wording.
        /// </summary>
        string sBackupsetname = "";
        string sDesktopName = "";
        /// <summary>
        /// Stays empty unless the GUI_EXE_NAME resource is non-empty;
        /// BackupProgressResponseReceived checks whether this executable is running.
        /// </summary>
        string BRIVEDOR_GUI_EXE_NAME = string.Empty;
        /// <summary>
        /// Names of the term files that StopScheduledJobs and the server-stopped handler write "3"
        /// into.
        /// </summary>
        string SCH_TERM_FILE = "";
        string SCH_RESTORE_TERM_FILE = "";
        /// <summary>
        /// False while the running job belongs to one of the recognised default, local, machine,
        /// mapped-drive or express backup sets, which enables Pause; it starts true until a
        /// progress message says otherwise.
        /// </summary>
        bool isAdanceBackup = true;
        /// <summary>
        /// Mirror of DisableAllSchdulers == "1", computed in LoadIniDetails and copied into
        /// GetbNoSchEvent.
        /// </summary>
        bool bNoSchEvent = false;
        /// <summary>
        /// Set in LoadIniDetails from the schedule data file and copied into GetbEmptySch.
        /// </summary>
        bool bEmptySch = false;
        bool bIsRSyncUser = false;
        /// <summary>
        /// Resource values resolved once in the constructor; IBCOMMON names the folder under
        /// AppPath or LOCALPATH, and IBWINIDRIVEINI with ELMERAIDRIVE are passed together to every
        /// ReadUserProfile and WriteUserProfile call here.
        /// </summary>
        public string IBCOMMON { get; private set; }
        public string IBWINIDRIVEINI { get; private set; }
        public string ELMERAIDRIVE { get; private set; }
        public string SCHDATAFILE { get; private set; }
        public string IBWINSERVERINI { get; private set; }
        /// <summary>
        /// Application data path from Util.GetAppDataPath; most paths in this class are AppPath +
        /// IBCOMMON + "\\".
        /// </summary>
        public string AppPath { get; private set; }
        public string ExePath { get; private set; }
        /// <summary>
        /// User names already seen in progress messages; each name is added at most once, under the
        /// conditions checked in BackupProgressResponseReceived.
        /// </summary>
        List<string> UserList = new List<string>();
        #endregion
        /// <summary>
        /// Payload of the last progress message, after the "::" separator; being static it is
        /// shared by every instance. ShowHideSchedulerMenuItems declares a local of the same name,
        /// which hides this field there.
        /// </summary>
        public static string strData = "";

        #region Constructor
        /// <summary>
        /// Resolves resource names and paths, creates the objUtil used by most methods, then
        /// subscribes to the TCP tray-client singleton; each instance built adds its own set of
        /// handlers, so the events reach every live instance.
        /// </summary>
        public SchedulerTrayHelper()
        {
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            SCHDATAFILE = ResourceDictionary.Resources.GetResource("schDataFile");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            AppPath = Util.GetAppDataPath();
            ExePath = AppDomain.CurrentDomain.BaseDirectory;
            objUtil = new Util(AppPath, ExePath);

            // The GUI_EXE_NAME resource is read twice; an empty value leaves BRIVEDOR_GUI_EXE_NAME
            // as string.Empty.
            if (ResourceDictionary.Resources.GetResource("GUI_EXE_NAME").Length > 0)
            { BRIVEDOR_GUI_EXE_NAME = ResourceDictionary.Resources.GetResource("GUI_EXE_NAME"); }
            SCH_TERM_FILE = ResourceDictionary.Resources.GetResource("scheduletermfile");
            SCH_RESTORE_TERM_FILE = ResourceDictionary.Resources.GetResource("schedulerestoretermfile");
            // Hooks the server-stopped event before the four subscriptions below.
            TcpOperations();
            TCPTrayClientOperations.Instance.PauseCommandReceived += PauseCommandReceived;
            TCPTrayClientOperations.Instance.StopCommandReceived += StopCommandReceived;
            TCPTrayClientOperations.Instance.BackupProgressResponseReceived += BackupProgressResponseReceived;
            TCPTrayClientOperations.Instance.BackupCompletedMessageReceived += Instance_BackupCompletedMessageReceived;
        }



        /// <summary>
        /// Clears the running flag only when it is cached as "1", so the next
        /// CheckforSchduleBackupStatus call reports no job without rereading the data file; a
        /// missing key stays missing, and the XML fallback then applies.
        /// </summary>
        private void Instance_BackupCompletedMessageReceived(object sender, BackupRestoreResult e)
        {
            try
            {
                string sTempPauseStatus = string.Empty;
                //Value true means we done manual backup so we can update the meaage in scheduler star on field
                if (IniParams.TryGetValue("SCHJOBSTARTED", out sTempPauseStatus) && sTempPauseStatus == "1")
                {
                    IniParams["SCHJOBSTARTED"] = "0";
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.Instance_BackupCompletedMessageReceived" + ex.Message);
            }
        }

        /// <summary>
        /// A stop is handled like a resume of the pause state: PauseStatus becomes "0", Pause is
        /// enabled and Resume disabled.
        /// </summary>
        private void StopCommandReceived()
        {
            try
            {
                PauseCommandExecute(false);
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.StopCommandReceived" + ex.Message);
            }
        }

        /// <summary>
        /// The bool argument is the requested pause state and is passed straight through to
        /// PauseCommandExecute.
        /// </summary>
        void PauseCommandReceived(object sender, bool e)
        {
            try
            {
                PauseCommandExecute(e);
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.PauseCommandReceived" + ex.Message);
            }
        }

        /// <summary>
        /// Updates only the IniParams cache and the two tray flags; unlike PauseResumeScheduledJobs
        /// it writes no profile key and sends no TCP command. Example: true gives PauseStatus "1",
        /// Pause disabled and Resume enabled.
        /// </summary>
        private void PauseCommandExecute(bool e)
        {
            try
            {
                if (!e)
                {
                    AddToIniParams("PauseStatus", "0");
                    TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                    TrayViewModelService.Instance.UpdateSchResumeEnable = false;
                }
                else
                {
                    AddToIniParams("PauseStatus", "1");
                    TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                    TrayViewModelService.Instance.UpdateSchResumeEnable = true;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.PauseCommandExecute" + ex.Message);
            }
        }

        /// <summary>
        /// Toggles the global disable flag: a profile value of "1" becomes "0", and any other
        /// value, including empty, becomes "1". The new value goes to the profile, the IniParams
        /// cache and the server through UPDATE_ENABLE_DISABLEALL_SCH; the obj argument is not read.
        /// </summary>
        internal void EnableDisableScheduledJob(object obj)
        {
            string bDisableAllSchdulers = "";
            try
            {
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref bDisableAllSchdulers);
                if (bDisableAllSchdulers.Trim() == "1")
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", "0");
                    AddToIniParams("DisableAllSchdulers", "0");
                    TCPClient objTCPClient = TCPClientWrapper.Instance;
                    TCPCommand objTCPMessage = new TCPCommand(IDComponent.TCP.Commands.UPDATE_ENABLE_DISABLEALL_SCH, "0");
                    objTCPMessage.IsProfileSpecific = false;
                    objTCPClient.SendMessage(objTCPMessage);
                    // In both branches manage-all stays enabled; only the disabled indicator flips
                    // with the new value.
                    TrayViewModelService.Instance.UpdateDisableAllSchIsVisible = false;
                    TrayViewModelService.Instance.UpdateManageAllSchJobs = true;
                }
                else
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", "1");
                    AddToIniParams("DisableAllSchdulers", "1");
                    TCPClient objTCPClient = TCPClientWrapper.Instance;
                    TCPCommand objTCPMessage = new TCPCommand(IDComponent.TCP.Commands.UPDATE_ENABLE_DISABLEALL_SCH, "1");
                    objTCPMessage.IsProfileSpecific = false;
                    objTCPClient.SendMessage(objTCPMessage);
                    TrayViewModelService.Instance.UpdateDisableAllSchIsVisible = true;
                    TrayViewModelService.Instance.UpdateManageAllSchJobs = true;
                }

            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchdulerTrayHelper.EnableDisableScheduledJob, reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether a scheduled job is running, reading SCHJOBSTARTED from IniParams first
        /// and falling back to the status tag of the schedule XML file. Only "1" returns true.
        /// Status "2" returns false and starts a timer; once at least two minutes have passed since
        /// dtPrvStatus, ChangeSchFileData writes "0" and the timer restarts. Errors are logged and
        /// return false.
        /// </summary>
        public bool CheckforSchduleBackupStatus()
        {
            string bSchJobStarted = "";
            try
            {
                // Replaces the shared objUtil with one built on FILEPATHNAME; later calls in every
                // method then use this instance.
                objUtil = new Util(AppPath, FILEPATHNAME);
                if (IniParams.ContainsKey("SCHJOBSTARTED"))
                {
                    bSchJobStarted = IniParams["SCHJOBSTARTED"];
                    objUtil.Write_TrayTrace("Value from IniParams: " + bSchJobStarted);
                }
                else
                {
                    // The XML fallback is used only when the cache has no entry, for example
                    // before LoadIniDetails or a progress message has set one.
                    bSchJobStarted = objUtil.CustomXMLReadTagValue(AppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "status");
                    objUtil.Write_TrayTrace("Value from XML: " + bSchJobStarted);
                }
                // The value is compared after StripNull and Trim, so surrounding spaces do not
                // stop a match on "1".
                if (Util.StripNull(bSchJobStarted, false).Trim() == "1")
                {
                    dtPrvStatus = DateTime.Now;
                    return true;
                }
                if (Util.StripNull(bSchJobStarted, false).Trim() == "2")
                {
                    // The first status "2" starts the timer; later calls keep that start, so the
                    // wait runs across calls.
                    if (sDTPrvStatus == "")
                    {
                        dtPrvStatus = DateTime.Now;
                        sDTPrvStatus = DateTime.Now.ToString();
                    }
                    TimeSpan tm = DateTime.Now.Subtract(dtPrvStatus);
                    if (tm.Minutes >= 2)
                    {
                        objUtil.ChangeSchFileData("0", string.Empty);
                        dtPrvStatus = DateTime.Now;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.CheckforSchduleBackupStatus: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the disabled-all message only when the profile value is not "0" and the cached
        /// IniParams value is "1"; any error is logged with the full exception text and gives an
        /// empty string.
        /// </summary>
        public String GetSchedulejobStatus()
        {
            try
            {
                string bDisableAllSchdulers = string.Empty;

                //Here I have to give a fresh calls bacause, If we directly take from iniparams will get wrong status, If any profile changed.

                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref bDisableAllSchdulers);

                // A fresh profile "0" wins over the cache, so a stale cached "1" shows no message.
                if (bDisableAllSchdulers.Trim() == "0") { return ""; }
                if (IniParams.ContainsKey("DisableAllSchdulers") && IniParams["DisableAllSchdulers"] == "1")
                {
                    return LocalizationUtility.GetLocalizedMessage("MSG_DISABLEDALLSCHJOBS");
                }
                return "";
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.GetSchedulejobStatus, Reason: " + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Builds next-event text for a user with a fresh Scheduler and Util, leaving the class
        /// fields untouched. A date from GetImmediateSchedulerData is replaced with
        /// GetNextScheduleTime's result; if that throws, the raw text is parsed as "MM-dd-yyyy
        /// H:mm:ss" and re-rendered in the current culture.
        /// </summary>
        public string GetNextImmediateSchedulerData(string sUsername)
        {
            string sDateTimeTemp = string.Empty;
            string sSmallDateTemp = string.Empty;
            string backupsetname = string.Empty;
            string desktopData = string.Empty;
            bool bImmediateSch = false;
            var objScheduler = new IDComponent.Scheduler.Scheduler(AppPath);
            // This local Util hides the objUtil field for the rest of the method, the catch block
            // included.
            var objUtil = new Util(AppPath, ExePath);
            try
            {
                 // Only the date text and the immediate flag are used below; the other ref outputs
                 // are discarded.
                 objScheduler.GetImmediateSchedulerData(sUsername, objUtil, IBCOMMON, ref sDateTimeTemp, ref sSmallDateTemp, ref backupsetname, ref desktopData, ref bImmediateSch);

                // Checking whether string is empty or not
                // To get schedule from current date
                if (!String.IsNullOrEmpty(sDateTimeTemp))
                {
                    try
                    {

                        // The cast gives the null third argument the List<string> type.
                        sDateTimeTemp = objUtil.GetNextScheduleTime(sUsername, objUtil, (List<string>)null);
                    }
                    catch
                    {
                        // If this parse also fails, the exception leaves the inner catch and the
                        // outer catch logs it and returns an empty string.
                        DateTime dtsch = DateTime.ParseExact(sDateTimeTemp, "MM-dd-yyyy H:mm:ss", CultureInfo.InvariantCulture);

                        sDateTimeTemp = dtsch.ToString();
                    }
                }

                // Checking whether string is empty or not
                if (!String.IsNullOrEmpty(sDateTimeTemp))
                {
                    // An immediate schedule wins over the date text: with bImmediateSch true the
                    // start-immediately message is returned whatever sDateTimeTemp holds.
                    if (bImmediateSch) return LocalizationUtility.GetLocalizedMessage("MSG_NXT_SCHD_JOB_START_IMDTLY");
                    else return LocalizationUtility.GetLocalizedMessage("MSG_NXT_SCHD_JOB_START_ON") + " " + sDateTimeTemp;
                }
                else
                {
                    return LocalizationUtility.GetLocalizedMessage("MSG_YOUR_NXT_SCH_EVENT_NO_SCHJOBS");
                }

            }
            catch (Exception ex)
            {
                objUtil.WriteTrayTrace("Error in SchedulerTrayHelper.GetNextImmediateSchedulerData: (" + sDateTimeTemp + ")" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Builds time-since-last-backup text from the profile key LastBackupMonitor-&lt;user&gt;,
        /// a '/'-separated value read as month, day, year, hour, minute and second. The elapsed
        /// time shows at most the two largest non-zero units; an empty value returns "", and a
        /// parse error is logged and returns "".
        /// </summary>
        public string GetLastBackup(string strUserName)
        {
            string sLastBackup = "";
            string[] Dt;
            string strTemp = "";
            string sTemp = "";
            DateTime dt;
            try
            {
                sTemp = string.Empty;
                strTemp = string.Empty;
               
                  objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastBackupMonitor-" + strUserName, ref sLastBackup);
                if (sLastBackup.Trim() != "")
                {
                    Dt = sLastBackup.Split('/');
                    if (Dt.Length >= 5)
                    {
                        // Indexes 2, 0 and 1 give year, month and day, and 3 to 5 give the time;
                        // each part goes through Util.ConvertToType before Int32.Parse.
                        dt = new DateTime(Int32.Parse(Util.ConvertToType("Int32", Dt[2])), Int32.Parse(Util.ConvertToType("Int32", Dt[0])),
                            Int32.Parse(Util.ConvertToType("Int32", Dt[1])), Int32.Parse(Util.ConvertToType("Int32", Dt[3])), Int32.Parse(Util.ConvertToType("Int32", Dt[4])), Int32.Parse(Util.ConvertToType("Int32", Dt[5])));
                            TimeSpan ts = DateTime.Now.Subtract(dt);
                            int minut = ts.Minutes;
                            String LastTime = string.Empty;
                            // Worked example: an elapsed 1 day 3 hours 20 minutes gives the
                            // MSG_DAYS text for 1 followed by MSG_HR for 3, with minutes dropped;
                            // 5 minutes 7 seconds gives MSG_MN for 5 plus MSG_S for 7. Under one
                            // second LastTime stays empty.
                            if (ts.Days > 0)
                            {
                                LastTime = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_DAYS"), ts.Days.ToString());
                                if (ts.Hours > 0)
                                {
                                    LastTime += " " + String.Format(LocalizationUtility.GetLocalizedMessage("MSG_HR"), ts.Hours.ToString());
                                }
                            }
                            else if (ts.Hours > 0)
                            {
                                LastTime = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_HR"), ts.Hours.ToString());
                                if (ts.Minutes > 0)
                                {
                                    LastTime += " " + String.Format(LocalizationUtility.GetLocalizedMessage("MSG_MN"), ts.Minutes.ToString());
                                }
                            }
                            else if (ts.Minutes > 0)
                            {
                                LastTime = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_MN"), ts.Minutes.ToString());
                                if (ts.Seconds > 0)
                                {
                                    LastTime += " " + String.Format(LocalizationUtility.GetLocalizedMessage("MSG_S"), ts.Seconds.ToString());
                                }
                            }
                            else if (ts.Seconds > 0)
                            {
                                LastTime = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_S"), ts.Seconds.ToString());
                            }
                            // strTemp selects which message frames LastTime; both formats take
                            // LastTime as their single argument.
                            if (strTemp.Equals("1"))
                            {
                                sTemp = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_FILES_BKPD_AGO"), LastTime);
                            }
                            else
                            {
                                sTemp = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_THERE_NOBKP_ATMPT"), LastTime);
                            }
                        }
                    }
                
                return sTemp;
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.GetLastBackup: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Applies a schedule-empty flag pushed by the server, but only when the key is already
        /// cached and the value changed; a repeated value or a missing key does nothing, so
        /// LoadIniDetails must run first. A change to "1" also raises the backup notification
        /// event.
        /// </summary>
        internal void CheckForEmptySchedule(TCPCommand tCPCommand)
        {
            if(IniParams.ContainsKey("ScheduleEmpty") && IniParams["ScheduleEmpty"] != tCPCommand.Contents)
            {
                AddToIniParams("ScheduleEmpty", tCPCommand.Contents);
                if (tCPCommand.Contents == "1")
                {
                    GetbEmptySch = true;
                    TrayViewModelService.Instance.RaiseBackupNotificationEvent();
                }
                else GetbEmptySch = false;
            }
        }

        /// <summary>
        /// Public copies of the no-event and empty-schedule state; LoadIniDetails sets both, and
        /// CheckForEmptySchedule also updates GetbEmptySch.
        /// </summary>
        public bool GetbNoSchEvent { get; set; }
        public bool GetbEmptySch { get; set; }

        /// <summary>
        /// Seeds IniParams from disk and the profile: SCHJOBSTARTED from the XML status tag,
        /// DisableAllSchdulers, and PauseStatus from PAUSEBACKUP_SCH, each only when non-empty, so
        /// a missing value keeps any earlier cache entry. It then asks the server for schedule and
        /// interactive times and decides ScheduleEmpty from the schedule data file.
        /// </summary>
        internal void LoadIniDetails(string sUserName)
        {
            try
            {
                string bSchJobStarted = "";
                string bDisableAllSchdulers = "";
                string bPauseStatus = "";

                bSchJobStarted = objUtil.CustomXMLReadTagValue(AppPath + "\\" + IBCOMMON + "\\", SCHDATAFILE, "status");
                if (!string.IsNullOrEmpty(bSchJobStarted)) { AddToIniParams("SCHJOBSTARTED", bSchJobStarted); }

                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref bDisableAllSchdulers);
                if (!string.IsNullOrEmpty(bDisableAllSchdulers))
                {
                    AddToIniParams("DisableAllSchdulers", bDisableAllSchdulers);
                    // Only "1" counts as disabled; any other non-empty value clears bNoSchEvent.
                    if (bDisableAllSchdulers == "1") bNoSchEvent = true; else bNoSchEvent = false;
                    GetbNoSchEvent = bNoSchEvent;
                }

                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref bPauseStatus);
                if (!string.IsNullOrEmpty(bPauseStatus))
                {
                    AddToIniParams("PauseStatus", bPauseStatus);
                }

                // The two time checks are sent only when a user name is given.
                if (!string.IsNullOrEmpty(sUserName))
                {
                    TCPTrayClientOperations.Instance.SendMessage(new TCPCommand(IDComponent.TCP.Commands.CHECKSCHTIME, sUserName));
                    TCPTrayClientOperations.Instance.SendMessage(new TCPCommand(IDComponent.TCP.Commands.CHECKINTERACTIVETIME, sUserName));
                }


                string strContents = "";

                // A missing file and blank content both mark the schedule empty.
                if (File.Exists(AppPath + IBCOMMON + "\\" + SCHDATAFILE))
                {
                    // To Read the status from scheduler file
                    objUtil.Read_File(AppPath + IBCOMMON + "\\", SCHDATAFILE, ref strContents);

                    if (strContents.Trim() != "")
                    {
                        // Every non-empty line overwrites ScheduleEmpty, so the last such line
                        // decides. Example: a complete first line followed by a line without a
                        // user name ends with ScheduleEmpty "1".
                        string[] Contents = strContents.Split('\n');
                        if (Contents.Length > 0)
                        {
                            for (int i = 0; i < Contents.Length; i++)
                            {
                                if (Contents[i] != "")
                                {
                                    IDComponent.Utility.GlobalType.Scheduledval Struct = new IDComponent.Utility.GlobalType.Scheduledval();
                                    objUtil.LoadToSchedulerStruct(Contents[i], ref Struct);
                                    // A line counts as a schedule only when backup set, user name
                                    // and day are all filled.
                                    if (!string.IsNullOrEmpty(Struct.BackupsetName) && !string.IsNullOrEmpty(Struct.username) && !string.IsNullOrEmpty(Struct.ScheduledForDay))
                                    {
                                        AddToIniParams("ScheduleEmpty", "0");
                                        bEmptySch = false;
                                    }
                                    else
                                    {
                                        AddToIniParams("ScheduleEmpty", "1");
                                        bEmptySch = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        AddToIniParams("ScheduleEmpty", "1");
                        bEmptySch = true;
                    }
                }
                else
                {
                    AddToIniParams("ScheduleEmpty", "1");
                    bEmptySch = true;
                }
                GetbEmptySch = bEmptySch;
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.LoadIniDetails: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the shared fields sSchedulerDateTime, sSmallDate, sBackupsetname and sDesktopName
        /// by reference; SetSchedulerTime reads them, so call this first for current text. On error
        /// the fields keep their prior contents or whatever was written before the failure.
        /// </summary>
        public void GetImmediateSchedulerData(string sUsername)
        {
            string sDateTimeTemp = string.Empty;
            bool bImmediateSch = false;
            var objScheduler = new IDComponent.Scheduler.Scheduler(AppPath);
            // This local Util on FILEPATHNAME hides the objUtil field here.
            var objUtil = new Util(AppPath, FILEPATHNAME);
            try
            {
                string sDateTimeTemp1 = string.Empty;
                 objScheduler.GetImmediateSchedulerData(sUsername, objUtil, IBCOMMON, ref sSchedulerDateTime, ref sSmallDate, ref sBackupsetname, ref sDesktopName, ref bImmediateSch);
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.GetNextImmediateSchedulerData: (" + sDateTimeTemp + ")" + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Composes the next-schedule notification from the fields set by GetImmediateSchedulerData
        /// and also sets the view model's caption. It picks restore or backup wording, formats the
        /// date for the user's clock style, then lets a running job override the text with a
        /// progress or paused message. Errors give an empty strNextTransferTime.
        /// </summary>
        public void SetSchedulerTime(string UserProfile, DesktopNotifyViewModel vm, out string strNextTransferTime)
        {
            string result = string.Empty;
            string showtext = "";
            string typeMessage = string.Empty;
            string sTemp = string.Empty;
            try
            {
                var objScheduler = new IDComponent.Scheduler.Scheduler(AppPath);
                // A case-insensitive match on the backup set name selects restore wording and the
                // local-files caption.
                if (sBackupsetname.ToLowerInvariant() == "Restore ItemSet".ToLowerInvariant())
                {
                    typeMessage = LocalizationUtility.GetLocalizedMessage("MSG_OPTIT_REST");
                    SetSyncCaption(LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_LOC"), vm);
                }
                else
                {
                    typeMessage = LocalizationUtility.GetLocalizedMessage("MSG_OPTIT_BKP");

                    SetSyncCaption(LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_ACC"), vm);
                    string bkpset = string.Empty;
                    // The last scheduled backup set decides the device caption: a SAN set or a
                    // name ending in "[local]", in any case, replaces the account caption.
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref bkpset);
                    if (!String.IsNullOrEmpty(bkpset))
                        if ((objUtil.GetBackupsetType(bkpset, UserProfile) == BackupSetType.SAN) || bkpset.ToLowerInvariant().EndsWith("[local]"))
                        {
                            SetSyncCaption(LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_DEVC"), vm);
                        }
                }

                // A real date needs non-empty date text, neither compact sentinel value, and a
                // profile; otherwise the immediate or no-jobs message is used.
                if ((sSchedulerDateTime != "") && (sSmallDate != "000000010000") && (sSmallDate != "000000000000") && (UserProfile != ""))
                {

                    // checking the current sSmallDate format is "yyyyMMddmmss" is in
                    if (sSmallDate.Length >= 12)
                    {
                        //Change the datetime format based on the short ui time pattern in the client machines
                        try
                        {//Get the short time pattern
                            // A short time pattern starting with lowercase "h" is taken as a
                            // 12-hour clock; anything else, such as "HH:mm", as 24-hour.
                            string shortTimePatternGet = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern;
                            bool timeFormat = true;//AM/PM
                            if (shortTimePatternGet.StartsWith("h"))
                            {
                                timeFormat = true; //12 hours format
                            }
                            else
                            {
                                timeFormat = false; //24 hours format
                            }
                            //Change the datetime format to local culture
                            string[] sNxtSchTime = sSchedulerDateTime.Split(new char[] { ' ' }, 2);
                            // Splits on the first space only; text without a space makes index 1
                            // throw, and the catch below falls back to the raw sSchedulerDateTime.
                            string schedulerDate = sNxtSchTime[0];
                            string schedulerTime = sNxtSchTime[1];
                            if (timeFormat)
                            {
                                string timeType = "AM";
                                // For a 12-hour clock a 24-hour time is converted. Example:
                                // "14:30:00" gives hh 14, which becomes "02:30 PM"; seconds are
                                // dropped because only hhmmss[1] is kept.
                                if (!schedulerTime.Contains("AM") && !schedulerTime.Contains("PM"))
                                {
                                    string[] hhmmss = schedulerTime.Split(':');
                                    int hh = Convert.ToInt32(hhmmss[0]);
                                    if (hh > 12 && hh != 24)
                                    {
                                        hh = hh - 12;
                                        timeType = "PM";
                                    }
                                    else if (hh == 24)
                                    {
                                        hh = 0;
                                        timeType = "PM";
                                    }
                                    if (hh.ToString().Length == 1)
                                    {
                                        schedulerTime = "0" + hh.ToString() + ":" + hhmmss[1] + " " + timeType;
                                    }
                                    else
                                    {
                                        schedulerTime = hh.ToString() + ":" + hhmmss[1] + " " + timeType;
                                    }
                                }
                            }
                            else
                            {
                                // For a 24-hour clock an AM/PM time is converted. Example:
                                // "2:30:00 PM" gives hh 14 and "14:30"; "12:05:00 AM" gives hh 0
                                // and "00:05".
                                if (schedulerTime.Contains("AM") || schedulerTime.Contains("PM"))
                                {
                                    string[] hhmmss = schedulerTime.Split(':');
                                    int hh = Convert.ToInt32(hhmmss[0]);
                                    if (schedulerTime.Contains("PM") && hh != 12)
                                    {
                                        hh = hh + 12;
                                    }
                                    else if (schedulerTime.Contains("AM") && hh == 12)
                                    {
                                        hh = 0;
                                    }

                                    if (hh.ToString().Length == 1)
                                    {
                                        schedulerTime = "0" + hh.ToString() + ":" + hhmmss[1];
                                    }
                                    else
                                    {
                                        schedulerTime = hh.ToString() + ":" + hhmmss[1];
                                    }
                                }
                            }
                            try
                            {
                                // The culture-formatted "g" text is preferred; the hand-converted
                                // date and time are used only when sSchedulerDateTime does not
                                // match "MM-dd-yyyy H:mm:ss".
                                result = DateTime.ParseExact(sSchedulerDateTime, "MM-dd-yyyy H:mm:ss", CultureInfo.CurrentCulture).ToString("g");//2014-02-21 12:19 PM
                            }
                            catch
                            {
                                result = schedulerDate + " " + schedulerTime;
                            }
                            // MSG_YOUR_NXT_SCHED takes the operation word, the start-on word and
                            // the formatted time as its three arguments.
                            showtext = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_YOUR_NXT_SCHED"), typeMessage, LocalizationUtility.GetLocalizedMessage("MSG_START_ON"), result);

                        }
                        catch (Exception)
                        {
                            // Any failure in the conversion shows the unformatted scheduler text
                            // in the same message instead.
                            showtext = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_YOUR_NXT_SCHED"), typeMessage, LocalizationUtility.GetLocalizedMessage("MSG_START_ON"), sSchedulerDateTime);
                        }
                    }
                }
                else
                {
                    // For Immediate Backup
                    if (sSmallDate == "000000010000")
                        showtext = LocalizationUtility.GetLocalizedMessage("MSG_NEXT") + typeMessage + LocalizationUtility.GetLocalizedMessage("MSG_OP_START_IMDTLY");
                    else showtext = LocalizationUtility.GetLocalizedMessage("MSG_YOUR_NXT_SCH_EVENT_NO_SCHJOBS_NOTIFICATION");
                }
                // A running job replaces all text built above; the pause flag is read from the
                // profile under LOCALPATH, and "1" shows the paused message. An error while
                // reading keeps the progress message.
                if (CheckforSchduleBackupStatus())
                {
                    try
                    {
                        showtext = LocalizationUtility.GetLocalizedMessage("MSG_SCHJOB_PRGS");
                        string bPauseStatus = string.Empty;
                        objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref bPauseStatus);
                        if (bPauseStatus == "1")
                            showtext = LocalizationUtility.GetLocalizedMessage("MSG_BKP_PAUSE");
                    }
                    catch (Exception)
                    {
                    }

                }
                strNextTransferTime = showtext;
            }
            catch (Exception ex)
            {
                strNextTransferTime = string.Empty;
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.SetSchedulerTime: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the caption to the view model's FilesAlreadyPresentInAccount; a null view model
        /// throws, which is caught and logged.
        /// </summary>
        internal void SetSyncCaption(String sSyncCaption, DesktopNotifyViewModel viewModel)
        {
            try
            {
                viewModel.FilesAlreadyPresentInAccount = sSyncCaption;                
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SetSyncCaption: " + ex.Message);
            }
        }

        /// <summary>
        /// Subscribes to the server's stop-schedule event; the constructor calls this once per
        /// instance.
        /// </summary>
        void TcpOperations()
        {
            TCPTrayClientOperations.Instance.ServerStoppedScheduleJobsEvent += new TCPTrayClientOperations.ServerStoppedScheduleJobsEventHandler(Instance_ServerStoppedScheduleJobsEvent);
        }

        /// <summary>
        /// When the server stops scheduled jobs, writes "3" into the schedule term file and, if the
        /// profile has a user name, into that user's backup, local backup and restore term files,
        /// all under LOCALPATH; then records abort reason "31" for the backup, scheduled backup,
        /// restore and scheduled restore kinds.
        /// </summary>
        void Instance_ServerStoppedScheduleJobsEvent()
        {
            try
            {
                objUtil.WriteintoUTF8file(LOCALPATH, SCH_TERM_FILE, "3", true);
                string sUsername = string.Empty;
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUsername);
                if (!string.IsNullOrEmpty(sUsername))
                {
                    // File names embed the user name; for user "demo" they are
                    // backup_term_demo.txt, Localbackup_term_demo.txt and restore_term_demo.txt.
                    string termFilename = "backup_term_" + sUsername + ".txt";
                    string localTermFilename = "Localbackup_term_" + sUsername + ".txt";
                    string residualTermFilename = "restore_term_" + sUsername + ".txt";
                    objUtil.WriteintoUTF8file(LOCALPATH, termFilename, "3", true);
                    objUtil.WriteintoUTF8file(LOCALPATH, localTermFilename, "3", true);
                    objUtil.WriteintoUTF8file(LOCALPATH, residualTermFilename, "3", true);
                }

                objUtil.WriteAbortReason("backup", "31");
                objUtil.WriteAbortReason("schbackup", "31");

                objUtil.WriteAbortReason("restore", "31");
                objUtil.WriteAbortReason("schrestore", "31");
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.Instance_ServerStoppedScheduleJobsEvent: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a progress message whose Contents is "&lt;type&gt;::&lt;payload&gt;". The type
        /// number goes into optype and the payload into the static strData; a missing "::" throws
        /// on result[1] and the outer catch logs it. Request and Response messages only mark
        /// InteractiveRunning "1"; the rest are parsed and drive the Pause item, the user list,
        /// SCHJOBSTARTED and the tray tooltip or percentage.
        /// </summary>
        private void BackupProgressResponseReceived(object sender, ProgressResponse response)
        {
            try
            {
                string bSchJobStarted = string.Empty;
                // bSchJobStarted receives the profile UserName here and is compared with the
                // progress message's user below.
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref bSchJobStarted);
                string[] result = response.Contents.Split(new string[] { "::" }, StringSplitOptions.None);
                // Example: "2::<xml>" sets optype to 2 and strData to the XML text.
                optype = Int16.Parse(result[0]);
                strData = result[1];
                var objParser = new Parser();
                var currentProg = new AttributeDetails();
                String msgData = string.Empty;
                if ((response.OpType == OpType.Request) || (response.OpType == OpType.Response))
                {
                    // This cached flag lets ShowHideSchedulerMenuItems offer Show Progress when no
                    // scheduled job is running.
                    AddToIniParams("InteractiveRunning", "1");
                }
                else
                {
                    try
                    {
                        objParser.XMLParser(strData, ref currentProg, optype);
                        // The same leading token is parsed again as ProgressType to test for file,
                        // backup and local backup progress.
                        var progType = (ProgressType)Enum.Parse(typeof(ProgressType), result[0]);
                        if ((progType == ProgressType.Files) || (progType == ProgressType.Backup) || (progType == ProgressType.LocalBackup))
                        {
                            var bksetName = currentProg.fBackUpsetName;
                            // checking backupset whether it is selective.
                            if (bksetName.Contains("Default BackupSet_") || bksetName.Contains("LocalBackupSet_") || bksetName.Contains("IDMachineBkset") || bksetName.Contains("MappedDriveBackupSet_Online_") || bksetName.Contains("ExpressBackupSet_") && !String.IsNullOrEmpty(bksetName))
                            {
                                // To show the Pause/Resume while running Express Backup / Local Bksetname
                                isAdanceBackup = false;
                                TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                            }
                            else
                            {
                                // To change the status of Pause/Resume while running any Advance Scheduler jobs
                                isAdanceBackup = true;
                                TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                            }
                        }

                        // A user is added once: for a message with a ClientID, only when it is the
                        // profile user and the GUI executable is not running; for a message
                        // without a ClientID, whenever the name is new.
                        if (!UserList.Contains(currentProg.fUserName) && !String.IsNullOrEmpty(currentProg.fUserName))
                        {
                            // To SCHEDULER Update if current Exe is not a GUI then we have to show the notification apart from running exes
                            if (!string.IsNullOrEmpty(response.ClientID) && currentProg.fUserName == bSchJobStarted && !Util.IsExeRunning(BRIVEDOR_GUI_EXE_NAME, false))
                            {
                                UserList.Add(currentProg.fUserName);
                            }
                            // To manage GUI exe restore and backup 
                            else if (string.IsNullOrEmpty(response.ClientID))
                            {
                                UserList.Add(currentProg.fUserName);
                            }
                        }
                        // Only these backup and archive operation types update the running flag
                        // and tooltip; other types skip this block.
                        if ((optype == (short)AppType.Backup) || (optype == (short)AppType.LocalBackup) || (optype == (short)AppType.Archive) || (optype == (short)AppType.LocalArchive) || (optype == (short)AppType.ResidualBackup))
                        {
                            IsLocalScheduleBackup = false;
                            if (optype == (short)AppType.LocalBackup)
                            {
                                IsLocalScheduleBackup = true;
                            }

                            if (currentProg.fDesc.Contains("Disk image") || currentProg.fDesc.Contains("MSG_ADV_SQL_BKPPROG"))
                            {
                                //Off/Online Image to Restore
                            }
                            // A payload of "stop", in any case, ends the job display: it clears
                            // the tooltip and SCHJOBSTARTED and returns before the percentage
                            // logic.
                            if (strData.ToLowerInvariant().Equals("stop"))
                            {
                                TrayViewModelService.Instance.UpdateTrayToolTip = string.Empty;
                                IniParams["SCHJOBSTARTED"] = "0";
                                currentProg.fBkupstart = string.Empty;
                                return;
                            }
                            // Any other payload for these types marks the job as running, which
                            // CheckforSchduleBackupStatus reads before the XML file.
                            IniParams["SCHJOBSTARTED"] = "1";
                            // fBkupstart "0" with a file name updates the percentage, "1" shows
                            // the current name as the tooltip, and anything else clears the
                            // tooltip.
                            if (currentProg.fBkupstart == "0" && currentProg.fName != null && currentProg.fName != "")
                            {
                                TrayViewModelService.Instance.ScheduleBackupPercentage = currentProg.fTotpercentage;
                            }
                            else if (currentProg.fBkupstart == "1")
                            {
                                TrayViewModelService.Instance.UpdateTrayToolTip = currentProg.fName;
                            }
                            else
                            {
                                TrayViewModelService.Instance.UpdateTrayToolTip = string.Empty;
                            }
                        }
                        Thread.Sleep(1);
                    }
                    catch (Exception ex)
                    {
                        objUtil.Write_TrayTrace("Error in Inner try block SchedulerTrayHelper.BackupProgressResponseReceived: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in Outer try block SchedulerTrayHelper.BackupProgressResponseReceived: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the schedule file status to "0" and writes "3" into both the scheduled backup and
        /// scheduled restore term files under AppPath.
        /// </summary>
        internal void StopScheduledJobs()
        {
            try
            {
                objUtil.ChangeSchFileData("0", "");
                objUtil.WriteintoUTF8file(AppPath, SCH_TERM_FILE, "3", true);
                objUtil.WriteintoUTF8file(AppPath, SCH_RESTORE_TERM_FILE, "3", true);
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.StopScheduledJobs: " + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes scheduler menu state in one pass: pause/resume and progress items for a
        /// running job, the disable-all items, status and web-access items depending on saved
        /// credentials, and whether scheduler items are enabled from the schedule data file. strsch
        /// is passed by ref to ReadUserProfile for PAUSEBACKUP_SCH and returned.
        /// </summary>
        public string ShowHideSchedulerMenuItems(string strsch)
        {
            // This local strData holds the GUI executable name and hides the static field of the
            // same name.
            string strData = string.Empty;

            if (ResourceDictionary.Resources.GetResource("GUI_EXE_NAME").Length > 0)
                strData = ResourceDictionary.Resources.GetResource("GUI_EXE_NAME");

            if (CheckforSchduleBackupStatus())
            {
                TrayViewModelService.Instance.UpdateScheduledStatus = true;
                {
                    // For express or local sets, Pause is the inverse of Resume; for advanced jobs
                    // Resume is turned off.
                    if (isAdanceBackup == false)
                    {
                        if (TrayViewModelService.Instance.UpdateSchResumeEnable)
                        {
                            TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                        }
                        else
                        {
                            TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                        }
                    }
                    else
                    {
                        if (TrayViewModelService.Instance.UpdateSchResumeEnable)
                        {
                            TrayViewModelService.Instance.UpdateSchResumeEnable = false;
                        }
                    }
                    // Show Progress is offered only when the GUI is not already running for the
                    // current profile.
                    if (!Util.IsExeRunning(strData, Util.GetCurrentProfilename()))
                        TrayViewModelService.Instance.UpdateShowProgressEnable = true;
                    else
                        TrayViewModelService.Instance.UpdateShowProgressEnable = false;
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strsch);
                    // A paused job hides the Pause item, and Pause enablement again follows the
                    // inverse of Resume.
                    if (strsch == "1")
                    {
                        TrayViewModelService.Instance.UpdateScheduledPauseVisible = false;
                        if (TrayViewModelService.Instance.UpdateSchResumeEnable)
                        {
                            TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                        }
                        else
                        {
                            TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                        }
                    }
                    else
                    {
                        TrayViewModelService.Instance.UpdateScheduledPauseVisible = true;
                    }
                }
            }
            else
            {
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strsch);
                if (strsch == "1")
                {
                    TrayViewModelService.Instance.UpdateScheduledPauseVisible = false;
                }
                TrayViewModelService.Instance.UpdateScheduledPauseVisible = true;
                TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                TrayViewModelService.Instance.UpdateScheduledStatus = false;
                // With no scheduled job running, Show Progress depends on an interactive run
                // flagged by BackupProgressResponseReceived and on the GUI not running.
                if (IniParams.ContainsKey("InteractiveRunning") && IniParams["InteractiveRunning"] == "1")
                {
                    if (!Util.IsExeRunning(strData, Util.GetCurrentProfilename()))
                        TrayViewModelService.Instance.UpdateShowProgressEnable = true;
                    else
                        TrayViewModelService.Instance.UpdateShowProgressEnable = false;
                }
                else
                    TrayViewModelService.Instance.UpdateShowProgressEnable = false;
            }
            string bDisableAllSchdulers = "";
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DisableAllSchdulers", ref bDisableAllSchdulers);
            // Disable-all "1" hides the disabled indicator and turns off manage-all; the
            // schedule-file check at the end can turn manage-all on again.
            if (bDisableAllSchdulers.Trim() == "1")
            {
                TrayViewModelService.Instance.UpdateDisableAllSchIsVisible = false;
                TrayViewModelService.Instance.UpdateManageAllSchJobs = false;
            }
            else
            {
                TrayViewModelService.Instance.UpdateDisableAllSchIsVisible = true;
                TrayViewModelService.Instance.UpdateManageAllSchJobs = true;
            }

            #region Backup scheduler whose interactive app is not open

            string bCDPChecked = "";
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CDPCHECKED", ref bCDPChecked);
            string sUserName = "", sPassword = "";
            objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
            // The password is read from <user>.txt in the user's folder and decrypted; a missing
            // user name or an empty result disables the status and disable-all items.
            if (sUserName != "")
            {
                objUtil.Read_File(AppPath + IBCOMMON + "\\" + sUserName.Trim() + "\\", sUserName.Trim() + ".txt", ref sPassword);
                sPassword = Util.DecryptPwd(sPassword);
            }
            if (sUserName == "" || sPassword == "")
            {
                TrayViewModelService.Instance.UpdateStatusEnabled = false;
                TrayViewModelService.Instance.UpdateIsDisableAllSchEnabled = false;
            }
            else
            {
                // Web-access items change only when one of them is already on. RemoteManage empty
                // or "1" offers the disable item, any other value offers the enable item, and an
                // rsync user gets neither.
                if (TrayViewModelService.Instance.UpdateEnableWebAccess || TrayViewModelService.Instance.UpdateDisableWebAccess)
                {
                    string bRemoteManage = "";
                    objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteManage", ref bRemoteManage);
                    if (string.IsNullOrEmpty(bRemoteManage) || bRemoteManage.Trim() == "1")
                    {
                        if (!bIsRSyncUser)
                        {
                            TrayViewModelService.Instance.UpdateEnableWebAccess = false;
                            TrayViewModelService.Instance.UpdateDisableWebAccess = true;
                        }
                        else
                        {
                            TrayViewModelService.Instance.UpdateEnableWebAccess = false;
                            TrayViewModelService.Instance.UpdateDisableWebAccess = false;
                        }
                    }
                    else
                    {
                        if (!bIsRSyncUser)
                        {
                            TrayViewModelService.Instance.UpdateEnableWebAccess = true;
                            TrayViewModelService.Instance.UpdateDisableWebAccess = false;
                        }
                        else
                        {
                            TrayViewModelService.Instance.UpdateEnableWebAccess = false;
                            TrayViewModelService.Instance.UpdateDisableWebAccess = false;
                        }
                    }
                }
                TrayViewModelService.Instance.UpdateStatusEnabled = true;
            }
            #endregion
            string strContents = "";
            // Read_File's result decides whether scheduler items are enabled; content of 10
            // characters or fewer counts as no schedule. Example: a 40-character file containing
            // "BkSetName=" in any case also enables manage-all.
            if (objUtil.Read_File(AppPath + IBCOMMON + "\\", SCHDATAFILE, ref strContents))
            {
                TrayViewModelService.Instance.UdateSchedulerEnabled = true;
                if (strContents.Length > 10)
                {
                    if (strContents.ToLowerInvariant().Contains("bksetname="))
                    {
                        TrayViewModelService.Instance.UpdateManageAllSchJobs = true;
                    }
                    else
                    {
                        TrayViewModelService.Instance.UpdateManageAllSchJobs = false;
                    }
                }
                else
                {
                    TrayViewModelService.Instance.UdateSchedulerEnabled = false;
                }

            }
            else
            {
                TrayViewModelService.Instance.UdateSchedulerEnabled = false;
            }
            return strsch;
        }

        /// <summary>
        /// Toggles pause on the current scheduled job from the tray state: if Pause is visible and
        /// enabled it pauses, otherwise it resumes. Both paths update the tray flags, the profile
        /// and the IniParams cache and send a PauseCommand to the server; only the pause path also
        /// sends UPDATE_SCH_PAUSESTATUS.
        /// </summary>
        internal void PauseResumeScheduledJobs()
        {
            try
            {
                string username = string.Empty;
                objUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref username);

                if (TrayViewModelService.Instance.UpdateScheduledPauseVisible && TrayViewModelService.Instance.UpdateSchPauseEnable)
                {
                    TrayViewModelService.Instance.UpdateSchResumeEnable = true;
                    TrayViewModelService.Instance.UpdateSchPauseEnable = false;
                    TrayViewModelService.Instance.UpdateScheduledPauseVisible = false;

                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "1");
                    AddToIniParams("PauseStatus", "1");
                    TCPClient objTCPClient = TCPClientWrapper.Instance;
                    TCPCommand objTCPMessage = new TCPCommand(Commands.UPDATE_SCH_PAUSESTATUS, "1");
                    objTCPMessage.IsProfileSpecific = false;
                    objTCPClient.SendMessage(objTCPMessage);
                    // The command kind follows the last progress optype: LocalBackup uses
                    // LOCALBACKUP, ResidualLocal uses LOCALBACKUP only when the last backup was
                    // local, and anything else uses SETPAUSE.
                    if (optype == (short)AppType.LocalBackup)
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.LOCALBACKUP, username, "1"));
                    }
                    else if (optype == (short)AppType.ResidualLocal)
                    {
                        if (IsLocalScheduleBackup)
                        {
                            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.LOCALBACKUP, username, "1"));
                        }
                        else
                        {
                            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.SETPAUSE, username, "1"));
                        }
                    }
                    else
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.SETPAUSE, username, "1"));
                    }
                }
                else
                {

                    TrayViewModelService.Instance.UpdateSchPauseEnable = true;
                    TrayViewModelService.Instance.UpdateSchResumeEnable = false;
                    TrayViewModelService.Instance.UpdateScheduledPauseVisible = true;

                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
                    // Resume also writes PAUSEBACKUP "0" to IBWINSERVERINI in the user's own
                    // folder, besides the shared PAUSEBACKUP_SCH key.
                    objUtil.WriteUserProfile(AppPath + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "0");
                    AddToIniParams("PauseStatus", "0");
                    //To update Schedule_Flag.txt file for residual backup
                    if (optype == (short)AppType.LocalBackup)
                    {
                        // Same command-kind choice as the pause path, sending "0" as the value.
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.LOCALBACKUP, username, "0"));
                    }
                    else if (optype == (short)AppType.ResidualLocal)
                    {
                        if (IsLocalScheduleBackup)
                        {
                            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.LOCALBACKUP, username, "0"));
                        }
                        else
                        {
                            TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.SETPAUSE, username, "0"));
                        }
                    }
                    else
                    {
                        TCPClientWrapper.Instance.SendMessage(new PauseCommand(PauseType.SETPAUSE, username, "0"));
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_TrayTrace("Error in SchedulerTrayHelper.PauseResumeScheduledJobs: " + ex.Message);
            }
        }
        #endregion
    }
}
