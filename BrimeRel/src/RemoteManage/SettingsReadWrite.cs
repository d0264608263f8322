/*
 * Moves remote-management settings between incoming key/value payloads and the program's INI files
 * and helper files. The constructor resolves file and section names from resources and fills two
 * lookup tables. SettingsMap maps each incoming setting key to an INI key, and INIType maps that
 * INI key to the store that holds it. WriteJsontoINI (dictionary input) and WritetoINI (attribute
 * text input) walk these tables to write values, skipping locked settings unless called from the
 * master channel. ReadAllINIvalue and ConvertAllINIvalueToJson walk SettingsMap to read every
 * value back, as an `<item .../>` string or as a JObject. Each method catches its own exceptions
 * and traces them, so callers get partial results rather than errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Security;
using System.Management;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrimeRel.RemoteManage
{
    /// <summary>
    /// Holds no per-user state: username and profile name are passed to every read and write call,
    /// and each call builds its own Util for that profile.
    /// </summary>
    class SettingsReadWrite
    {
        /// <summary>
        /// Install and executable roots. Every file path below starts with APPPATH + IBCOMMON +
        /// "\\"; per-user files add username + "\\".
        /// </summary>
        private String APPPATH = String.Empty;
        private String EXEPATH = String.Empty;
        /// <summary>
        /// File names resolved from resources. IBWINSERVERINI is the per-user INI file and
        /// IBWINIDRIVEINI is the shared INI file.
        /// </summary>
        private String IBWINSERVERINI = String.Empty;
        private String IBWINIDRIVEINI = String.Empty;
        /// <summary>
        /// Used as the INI section for both Common and Server keys; AUTOPAUSE keys use the section
        /// "AUTOPAUSE" instead.
        /// </summary>
        private String ELMERAIDRIVE = String.Empty;
        private String IBCOMMON = String.Empty;
        private String OPENFILEPATH = String.Empty;
        /// <summary>
        /// Compared with "1" (bucket update after a name change) and "4" (MIRROR-dependent name
        /// lookup).
        /// </summary>
        private string APPID = String.Empty;
        /// <summary>
        /// Name of the per-user file that is read for MPCName when APPID is "4" and MIRROR is "0".
        /// </summary>
        private string BACKUP_LOCATION = String.Empty;

        /// <summary>
        /// Incoming setting key to INI key. Lookups use the default case-sensitive comparer, so
        /// "CHK_CDP" is not found.
        /// </summary>
        Dictionary<String, String> SettingsMap;
        /// <summary>
        /// INI key to store. Every value put into SettingsMap has an entry here. A new SettingsMap
        /// entry without one makes INIType[...] throw KeyNotFoundException, which ends the whole
        /// read or write call in its outer catch.
        /// </summary>
        Dictionary<String, INIWriteType> INIType;
        /// <summary>
        /// Common is the shared INI in section ELMERAIDRIVE. Server is the per-user INI in the same
        /// section. AUTOPAUSE is the shared INI in section "AUTOPAUSE". File marks keys with their
        /// own handling in each method.
        /// </summary>
        enum INIWriteType
        {
            Common, Server, AUTOPAUSE, File
        }

        /// <summary>
        /// Both dictionaries must exist before LoadSettingsMap runs, which is why it is called
        /// last.
        /// </summary>
        public SettingsReadWrite(string apppath, string exepath)
        {
            APPPATH = apppath;
            EXEPATH = exepath;
            IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            OPENFILEPATH = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("openfilepath");
            SettingsMap = new Dictionary<string, string>();
            INIType = new Dictionary<string, INIWriteType>();
            APPID = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("Id");
            BACKUP_LOCATION = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("BackupLocation");

            LoadSettingsMap();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. The empty catch then leaves both tables filled
        /// only up to that entry, with no trace.
        /// </summary>
        private void LoadSettingsMap()
        {
            try
            {
                //CDP
                SettingsMap.Add("chk_cdp", "CDPCHECKED");
                SettingsMap.Add("cmb_cdp", "CDPFREQ");

                //Alert Server
                SettingsMap.Add("cmb_7dayalert", "NoofDays");
                SettingsMap.Add("chk_7dayalert", "SchAlert");

                //Power
                SettingsMap.Add("chk_pwroff", "SHUTDOWN");
                SettingsMap.Add("chk_wake", "SLEEPMODE");
                SettingsMap.Add("chk_asksave", "RESTORELOC");
                // The two stop_schedule_backup keys map to different INI keys: the "_val" key goes
                // to Power, the plain key to ConsiderBatteryLevel.
                SettingsMap.Add("stop_schedule_backup_val", "Power");
                SettingsMap.Add("stop_schedule_backup", "ConsiderBatteryLevel");

                //Backup Settings
                SettingsMap.Add("chk_blockprf", "SingleProfile");
                SettingsMap.Add("chk_update", "AutoUpdateStatus");

                //Auto Pause
                SettingsMap.Add("chk_autopause", "AUTOPAUSECHECK");
                SettingsMap.Add("slide_pcuse", "BANDWIDTHPAUSE");
                SettingsMap.Add("slide_pcnotuse", "PCNOTINUSE");

                //Throttle bandwidth
                SettingsMap.Add("slide_throttle", "BANDWIDTH");

                //File Preferences
                SettingsMap.Add("lst_exclude", "Exclude");
                // lst_partexclude is the only key whose empty value WriteJsontoINI still writes.
                SettingsMap.Add("lst_partexclude", "PropExclude");
                SettingsMap.Add("txt_mpc", "MPCName");
                SettingsMap.Add("fail_val", "FailPercentValue");
                SettingsMap.Add("ignore_accesserr", "IGNOREPROTECTIONERRORS");
                SettingsMap.Add("chk_cdpDelay", "AUTO_BKP_ENABLED");
                SettingsMap.Add("cmb_cdpDelay", "AUTO_BKP_INTERVAL");
                SettingsMap.Add("verify_bkset", "VerifySelectionDuration");
                SettingsMap.Add("notify_missing", "FailPercentForMissing");
                SettingsMap.Add("missing_val", "FailPercentValueForMissing");

                //Backup Configuration
                SettingsMap.Add("chk_multiupld", "MULTIENGINE");
                SettingsMap.Add("check_opnbkp", "USEVSS");
                SettingsMap.Add("chk_noti", "MSPALERTBLOCK");//mw
                SettingsMap.Add("chk_optcpu", "DEDUPCHECKED");
                SettingsMap.Add("slide_cputhrottle", "CPUTHROTTLE");

                // retain_val is typed File below, yet WriteJsontoINI and ConvertAllINIvalueToJson
                // keep it in the shared INI, the same place Common keys go.
                SettingsMap.Add("retain_val", "MAX_LOCAL_BACKUP_SESSIONS");

                //Common
                INIType.Add("CDPCHECKED", INIWriteType.Common);
                INIType.Add("CDPFREQ", INIWriteType.Common);
                //Server
                INIType.Add("SchAlert", INIWriteType.Server);

                //Common
                INIType.Add("ConsiderBatteryLevel", INIWriteType.Common);
                INIType.Add("Power", INIWriteType.Common);
                INIType.Add("SHUTDOWN", INIWriteType.Common);
                INIType.Add("SLEEPMODE", INIWriteType.Common);
               
                INIType.Add("RESTORELOC", INIWriteType.Common);
                INIType.Add("SingleProfile", INIWriteType.Common);

                //Server
                INIType.Add("NoofDays", INIWriteType.Server);
                //Common
                INIType.Add("AutoUpdateStatus", INIWriteType.Common);

                //AutoPause
                INIType.Add("AUTOPAUSECHECK", INIWriteType.Common);
                // These two keys are written under section "AUTOPAUSE", while AUTOPAUSECHECK stays
                // in the Common section.
                INIType.Add("PCNOTINUSE", INIWriteType.AUTOPAUSE);
                INIType.Add("BANDWIDTHPAUSE", INIWriteType.AUTOPAUSE);

                //Common
                INIType.Add("BANDWIDTH", INIWriteType.Common);


                //File
                INIType.Add("Exclude", INIWriteType.File);
                // File keys bypass the generic INI write: exclusion lists go through
                // WriteExcludeItems and MPCName goes through several name-update calls.
                INIType.Add("PropExclude", INIWriteType.File);
                INIType.Add("MAX_LOCAL_BACKUP_SESSIONS", INIWriteType.File);
                INIType.Add("MPCName", INIWriteType.File);
                
                //common
                INIType.Add("IGNOREPROTECTIONERRORS", INIWriteType.Common);
                //Server
                INIType.Add("FailPercentValue", INIWriteType.Server);
                INIType.Add("AUTO_BKP_ENABLED", INIWriteType.Server);
                INIType.Add("AUTO_BKP_INTERVAL", INIWriteType.Server);
                INIType.Add("VerifySelectionDuration", INIWriteType.Server);
                INIType.Add("FailPercentForMissing", INIWriteType.Server);
                INIType.Add("FailPercentValueForMissing", INIWriteType.Server);

                //Common
                INIType.Add("MULTIENGINE", INIWriteType.Common);
                INIType.Add("USEVSS", INIWriteType.Common);
                
                // MSPALERTBLOCK goes to the per-user server INI even though it is listed with
                // Common entries.
                INIType.Add("MSPALERTBLOCK", INIWriteType.Server);//mw

                //Server
                INIType.Add("DEDUPCHECKED", INIWriteType.Server);
                // DEDUPCHECKED goes to the per-user server INI, while CPUTHROTTLE goes to the
                // shared INI.
                INIType.Add("CPUTHROTTLE", INIWriteType.Common);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes each entry of a key/value dictionary to its store. isAdoption suppresses
        /// PropExclude writes. bCallfromMasterChannel bypasses lock checks and is passed on
        /// unchanged to WriteExcludeItems.
        /// </summary>
        internal void WriteJsontoINI(Dictionary<string, string> settings, string username, string profileName, bool bCallfromMasterChannel, bool isPropExclude, bool isAdoption)
        {
            // The Util is built outside the try, so an exception from its constructor reaches the
            // caller instead of being traced.
            IDComponent.Utility.Util util = new IDComponent.Utility.Util(APPPATH, EXEPATH, profileName);
            
            try
            {
                // Returns before reading lock status, so a null or empty dictionary causes no INI
                // or lock access.
                if (settings == null || settings.Count == 0)
                {
                    return;
                }

                // Lock status is read once per call. It is then replaced by each CheckLockBitIndex
                // result, so later keys are tested against the updated string.
                string allSettingsLockStatus = util.GetRemoteManageLockSettings(username);
                foreach (var settingkey in settings.ToList())
                {
                    // Empty values are skipped, except for lst_partexclude (compared
                    // case-insensitively). For example, lst_partexclude = "" reaches
                    // WriteExcludeItems with an empty list when isAdoption is false.
                    if (string.IsNullOrEmpty(settingkey.Value) && settingkey.Key.ToLowerInvariant() != "lst_partexclude")
                    {
                        continue;
                    }

                    // Unknown keys are ignored. Every mapped key that is not skipped as locked
                    // ends with a 50 ms pause, so 20 such keys take at least one second.
                    if (SettingsMap.ContainsKey(settingkey.Key))
                    {
                        String settingsval = settingkey.Key;
                        String realsettingsval = SettingsMap[settingsval];
                        // Same value as settingkey.Value, read again through the dictionary.
                        String val = settings[settingsval].ToString();

                        //check for lock
                        if (!bCallfromMasterChannel && RemoteManagement.RemoteManageUtil.RemoteUtil.LockBitInfo.ContainsKey(settingsval))
                        {
                            // A '1' at the key's LockBitInfo position skips the key. An index past
                            // the end of the string throws, and the outer catch then ends the
                            // whole call.
                            allSettingsLockStatus = RemoteManagement.RemoteManageUtil.RemoteUtil.CheckLockBitIndex(
                                allSettingsLockStatus, settingsval);

                            if (allSettingsLockStatus[RemoteManagement.RemoteManageUtil.RemoteUtil.LockBitInfo[settingsval]] == '1')
                            {
                                continue;
                            }
                        }

                        // "0" clears SingleProfile, "1" stores the current profile name, and any
                        // other text is written unchanged. The write result is not checked here.
                        if (realsettingsval.ToLowerInvariant() == "singleprofile")
                        {
                            if (val == "0")
                            {
                                val = string.Empty;
                            }
                            else if (val == "1")
                            {
                                val = profileName;
                            }
                            util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SingleProfile", val);
                        }
                        else if (settingsval.ToLowerInvariant() == "writeintofile")
                        {
                            if (realsettingsval == "txt_openfile")
                            {
                                util.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", OPENFILEPATH, val, Encoding.Unicode, false);
                            }
                        }
                        else if (INIType[realsettingsval] == INIWriteType.File)
                        {
                            //logic for writing exclude list and mpcname
                            if (realsettingsval.ToLowerInvariant() == "exclude" ||
                                (realsettingsval.ToLowerInvariant() == "propexclude" && !isAdoption))
                            {
                                // Exclude is always written; PropExclude is written only when
                                // isAdoption is false. Values are trimmed first.
                                util.WriteExcludeItems(false, val.Trim(), bCallfromMasterChannel, isPropExclude, isAdoption);
                            }
                            else if (realsettingsval == "MAX_LOCAL_BACKUP_SESSIONS")
                            {
                                // Stored in the shared INI under its own name, with the value
                                // trimmed.
                                util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, realsettingsval, val.Trim());
                            }
                            else if (realsettingsval.ToLowerInvariant() == "mpcname" && !String.IsNullOrEmpty(val.Trim()))
                            {
                                // Runs only for a non-empty trimmed name. The name is upper-cased,
                                // e.g. " pc-01 " becomes "PC-01", then written to IBMPC.txt, the
                                // computer name, the server manager and the local DB XML, in that
                                // order. A throw in any step skips the rest and ends the loop.
                                util.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", "IBMPC.txt", val.Trim().ToUpper(), Encoding.Unicode, false);
                                util.SetCompName(username, val.Trim().ToUpper(), true);
                                IDComponent.TCP.ServerOperationsManager.Instance.UpdateMPCName(profileName, val.Trim().ToUpper());

                                string targetPath = util.GetPortablePath(util.APPDATA_PATH, IDComponent.Utility.BackupSetType.FileSystem) + username + "\\";
                                util.UpdateMPCNameInLocalDBXML(util.GetDeviceInfo(username).ServerRoot, targetPath, username, val.Trim().ToUpper());

                                // The bucket rename runs only when APPID is "1" and the user is a
                                // dedup server user. Its result is only traced; bucketErr is not
                                // read.
                                if (APPID == "1" && IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(username))
                                {
                                    IDComponent.BackupRestore.BucketManagement bucket = new IDComponent.BackupRestore.BucketManagement(profileName);
                                    IDComponent.BackupRestore.BucketCreationError bucketErr = IDComponent.BackupRestore.BucketCreationError.NONE;
                                    bool updateStatus = bucket.UpdateMPCName(username, val.Trim().ToUpper(), out bucketErr);
                                    RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("RM NickUpdate-Status : " + updateStatus);
                                }

                            }
                        }
                        else if (INIType[realsettingsval] == INIWriteType.Common)
                        {
                            if (realsettingsval == "BANDWIDTHTHROT")
                                realsettingsval = "BANDWIDTH";

                            // A failed write is traced and the loop continues with the next key.
                            if (!util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, realsettingsval, val))
                            {
                                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("Failed to write to INI for " + realsettingsval + "::" + val);
                            }
                        }
                        else if (INIType[realsettingsval] == INIWriteType.Server)
                        {
                            if (realsettingsval.ToLowerInvariant() == "DEDUPCHECKED".ToLowerInvariant())
                            {
                                // Inverts the stored flag: "1" or empty is stored as "0", and
                                // anything else (e.g. "0") is stored as "1".
                                // ConvertAllINIvalueToJson applies the same inversion on read, so
                                // a value round-trips unchanged.
                                val = (String.IsNullOrEmpty(val) || val == "1") ? "0" : "1";
                            }

                            // Server keys live in the per-user folder, unlike Common and AUTOPAUSE
                            // keys.
                            if (!util.WriteUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, realsettingsval, val))
                            {
                                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("Failed to write to INI for " + realsettingsval + "::" + val);
                            }
                        }
                        else if (INIType[realsettingsval] == INIWriteType.AUTOPAUSE)
                        {
                            // Auto-pause values use the section named by the enum text "AUTOPAUSE"
                            // rather than the ELMERAIDRIVE section.
                            if (!util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), realsettingsval, val))
                            {
                                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("Failed to write to INI for " + realsettingsval + "::" + val);
                            }
                        }

                        //Sleep needed
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced. Keys after the failing one are not written, and
                // nothing is rethrown.
                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("WritetoINI: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes settings found as key="value" attributes in a text payload. Here lock bypass is
        /// passed to WriteExcludeItems negated, and adoption is always false.
        /// </summary>
        public void WritetoINI(String data, string username, string profilename, bool bCallfromMasterChannel = false, bool isPropExclude = false)
        {
            // Built outside the try, as in WriteJsontoINI.
            IDComponent.Utility.Util util = new IDComponent.Utility.Util(APPPATH, EXEPATH, profilename);

            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    return;
                }

                // Lock status handling matches WriteJsontoINI.
                string allSettingsLockStatus = util.GetRemoteManageLockSettings(username);
                // Iterates the known keys rather than the payload, so each known key is looked up
                // at most once and text for unknown keys is never read. Unlike WriteJsontoINI,
                // this loop has no per-key pause.
                foreach (KeyValuePair<string, string> entry in SettingsMap)
                {
                    // This tests for the exact prefix key=", the same prefix the value is then
                    // looked up by, so "cmb_cdp" does not match text that only contains
                    // "cmb_cdpDelay".
                    if (data.Contains(entry.Key + "=\""))
                    {
                        String settingsval = entry.Key;
                        String realsettingsval = SettingsMap[settingsval];
                        // Unlike WriteJsontoINI, empty values are not skipped here; they are
                        // passed to the store as they are.
                        String val = IDComponent.Utility.Util.GetAttributeValue(settingsval + "=\"", data);


                        //check for lock
                        if (!bCallfromMasterChannel && RemoteManagement.RemoteManageUtil.RemoteUtil.LockBitInfo.ContainsKey(settingsval))
                        {
                            allSettingsLockStatus = RemoteManagement.RemoteManageUtil.RemoteUtil.CheckLockBitIndex(
                                allSettingsLockStatus, settingsval);

                            // The same lock test as in WriteJsontoINI; a '1' skips this key.
                            if (allSettingsLockStatus[RemoteManagement.RemoteManageUtil.RemoteUtil.LockBitInfo[settingsval]] == '1')
                            {
                                continue;
                            }
                        }

                        // Same "0" and "1" mapping as WriteJsontoINI.
                        if (realsettingsval.ToLowerInvariant() == "singleprofile")
                        {
                            if (val == "0")
                            {
                                val = string.Empty;
                            }
                            else if (val == "1")
                            {
                                val = profilename;
                            }
                            util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SingleProfile", val);
                        }
                        else if (settingsval.ToLowerInvariant() == "writeintofile")
                        {
                            if (realsettingsval == "txt_openfile")
                            {
                                util.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", OPENFILEPATH, val, Encoding.Unicode, false);
                            }
                            continue;
                        }
                        else if (INIType[realsettingsval] == INIWriteType.File)
                        {
                            //logic for writing exclude list and mpcname 
                            if (realsettingsval.ToLowerInvariant() == "exclude" ||
                                realsettingsval.ToLowerInvariant() == "propexclude")
                            {
                                // Both Exclude and PropExclude are written regardless of
                                // isAdoption. The first argument is true here, where
                                // WriteJsontoINI passes false.
                                util.WriteExcludeItems(true, val.Trim(), !bCallfromMasterChannel, isPropExclude, false);
                            }
                            else if (realsettingsval.ToLowerInvariant() == "mpcname" && !String.IsNullOrEmpty(val.Trim()))
                            {
                                // Same name-update sequence as WriteJsontoINI: trimmed,
                                // upper-cased, and only when the name is non-empty.
                                util.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", "IBMPC.txt", val.Trim().ToUpper(), Encoding.Unicode, false);
                                util.SetCompName(username, val.Trim().ToUpper(), true);
                                IDComponent.TCP.ServerOperationsManager.Instance.UpdateMPCName(profilename, val.Trim().ToUpper());

                                string targetPath = util.GetPortablePath(util.APPDATA_PATH, IDComponent.Utility.BackupSetType.FileSystem) + username + "\\";
                                util.UpdateMPCNameInLocalDBXML(util.GetDeviceInfo(username).ServerRoot, targetPath, username, val.Trim().ToUpper());

                                if (APPID == "1" && IDComponent.Utility.UtilDedup.Instance.IsDedupServerUser(username))
                                {
                                    IDComponent.BackupRestore.BucketManagement bucket = new IDComponent.BackupRestore.BucketManagement(profilename);
                                    IDComponent.BackupRestore.BucketCreationError bucketErr = IDComponent.BackupRestore.BucketCreationError.NONE;
                                    bool updateStatus = bucket.UpdateMPCName(username, val.Trim().ToUpper(), out bucketErr);
                                    RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("RM NickUpdate-Status : " + updateStatus);
                                }

                            }
                        }
                        else if (INIType[realsettingsval] == INIWriteType.Common)
                        {
                            if (realsettingsval == "BANDWIDTHTHROT")
                                realsettingsval = "BANDWIDTH";

                            // Write results are ignored in this method, so failures leave no
                            // trace. MAX_LOCAL_BACKUP_SESSIONS matches no File case here, so this
                            // method never writes it.
                            util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, realsettingsval, val);
                        }
                        else if (INIType[realsettingsval] == INIWriteType.Server)
                        {
                            // DEDUPCHECKED is written as received here, with no inversion;
                            // ReadAllINIvalue reads it back the same way.
                            util.WriteUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, realsettingsval, val);
                        }
                        else if (INIType[realsettingsval] == INIWriteType.AUTOPAUSE)
                        {
                            // Same AUTOPAUSE section as WriteJsontoINI.
                            util.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), realsettingsval, val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("WritetoINI: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns one attribute per SettingsMap key except lst_partexclude, e.g. `&lt;item
        /// chk_cdp="1" cmb_cdp="5"/&gt;`. There are two spaces after "item" because each attribute
        /// adds its own leading space.
        /// </summary>
        public String ReadAllINIvalue(string username, string profilename)
        {
            // If an exception occurs, the string is returned without the closing "/>", holding
            // only the attributes read so far.
            String alldata = "<item ";
            IDComponent.Utility.Util util = new IDComponent.Utility.Util(APPPATH, EXEPATH, profilename);
            
            try
            {
                foreach (KeyValuePair<string, string> entry in SettingsMap)
                {
                    string val = string.Empty;
                    String inikey = entry.Value;
                    // Each key is read from the store given by INIType; File keys are resolved
                    // case by case below.
                    if (INIType[inikey] == INIWriteType.Common)
                    {
                        if (inikey == "BANDWIDTHTHROT")
                            inikey = "BANDWIDTH";
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, inikey, ref val);
                        if (inikey.ToLowerInvariant() == "singleprofile")
                        {
                            // The stored value is treated as a "<<"-separated profile list. The
                            // result is "1" if any entry equals the profile name ignoring case.
                            // For example, "Home<<Work" with profile "work" gives "1", and an
                            // empty value gives "0".
                            String[] ibnamelist = val.Split(new String[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);

                            val = "0";
                            if (ibnamelist.Length > 0)
                            {
                                foreach (var ibname in ibnamelist)
                                {
                                    if (ibname.ToLowerInvariant() == profilename.ToLowerInvariant())
                                    {
                                        val = "1";
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    else if (INIType[inikey] == INIWriteType.Server)
                    {
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, inikey, ref val);
                    }
                    else if (INIType[inikey] == INIWriteType.AUTOPAUSE)
                    {
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), inikey, ref val);
                    }
                    else if (INIType[inikey] == INIWriteType.File)
                    {
                        if (inikey.ToLowerInvariant() == "exclude")
                        {
                            // Without ExcludeItems.json in the common folder, the profile's
                            // default exclusions are reported instead of saved ones.
                            if (System.IO.File.Exists(APPPATH + IBCOMMON + "\\ExcludeItems.json") == false)
                            {
                                val = util.GetDefaultExcludeFolders_RM(profilename);
                            }
                            else
                            {
                                val = util.ReadExcludeItemsForPolling();
                            }
                            // "&" must be escaped before "'". Otherwise the "&" in "&apos;" would
                            // be escaped again. For example, A&B's becomes A&amp;B&apos;s.
                            val = val.Replace("&", "&amp;");
                            val = val.Replace("'", "&apos;");
                        }
                        else if (inikey.ToLowerInvariant() == "mpcname")
                        {
                            // Only when APPID is "4" does MIRROR decide the source. A trimmed "0"
                            // reads the BACKUP_LOCATION file; any other value, including empty,
                            // uses the computer name.
                            if (APPID == "4")
                            {
                                string temporaryOfflinePath = string.Empty;
                                util.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref temporaryOfflinePath);
                                if (temporaryOfflinePath.Trim() == "0")
                                {
                                    util.Read_File(APPPATH + IBCOMMON + "\\" + username + "\\", BACKUP_LOCATION, ref val);
                                }
                                else
                                {
                                    val = util.GetCompName(username);
                                }
                            }
                            else
                            {
                                val = util.GetCompName(username);
                            }
                        }
                        else if (inikey.ToLowerInvariant() == "propexclude")
                        {
                            // PropExclude is left out of the output entirely.
                            // MAX_LOCAL_BACKUP_SESSIONS matches no case here, so retain_val is
                            // emitted with an empty value.
                            continue;
                        }
                    }

                    // Only Exclude values are escaped above; all other values are inserted exactly
                    // as read.
                    alldata += String.Format(" {0}=\"{1}\"", entry.Key, val);
                }
                alldata += "/>";


            }
            catch (Exception ex)
            {
                // The trace carries only the message; the partial string is still returned.
                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("ReadAllINIvalue: " + ex.Message);
            }

            return alldata;
        }

        #region [json converters]
        /// <summary>
        /// Reads the same settings as ReadAllINIvalue into a dictionary and returns it as a JSON
        /// object. It differs in these ways: DEDUPCHECKED is inverted, MAX_LOCAL_BACKUP_SESSIONS is
        /// read from the shared INI, a dbversion entry is added, and slide_cputhrottle is cleared
        /// when ISCPUTHROTTLE is "0".
        /// </summary>
        public JObject ConvertAllINIvalueToJson(string username, string profilename)
        {
            IDictionary<String, String> alldata = new Dictionary<String, String>();
            IDComponent.Utility.Util util = new IDComponent.Utility.Util(APPPATH, EXEPATH, profilename);
            // Holds ISCPUTHROTTLE, which is read after the loop.
            String val1 = string.Empty;
            try
            {
                foreach (KeyValuePair<string, string> entry in SettingsMap)
                {
                    String val = string.Empty;
                    String inikey = entry.Value;
                    if (INIType[inikey] == INIWriteType.Common)
                    {
                        if (inikey == "BANDWIDTHTHROT")
                            inikey = "BANDWIDTH";
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, inikey, ref val);
                        if (inikey.ToLowerInvariant() == "singleprofile")
                        {
                            String[] ibnamelist = val.Split(new String[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);

                            val = "0";
                            if (ibnamelist.Length > 0)
                            {
                                foreach (var ibname in ibnamelist)
                                {
                                    if (ibname.ToLowerInvariant() == profilename.ToLowerInvariant())
                                    {
                                        val = "1";
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    else if (INIType[inikey] == INIWriteType.Server)
                    {
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, inikey, ref val);
                        // Mirrors the inversion in WriteJsontoINI: stored "0" reads as "1", while
                        // stored "1" or an empty value reads as "0".
                        if (inikey.ToLowerInvariant() == "DEDUPCHECKED".ToLowerInvariant())
                        {
                            val = (String.IsNullOrEmpty(val) || val == "1") ? "0" : "1";
                        }
                    }
                    else if (INIType[inikey] == INIWriteType.AUTOPAUSE)
                    {
                        util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), inikey, ref val);
                    }
                    else if (INIType[inikey] == INIWriteType.File)
                    {
                        if (inikey.ToLowerInvariant() == "exclude")
                        {
                            // No "&" or "'" escaping is done here, unlike ReadAllINIvalue, since
                            // the text is placed in a JSON value.
                            val = util.ReadExcludeItemsForWebsock();
                        }
                        else if (inikey.ToUpperInvariant() == "MAX_LOCAL_BACKUP_SESSIONS")
                        {
                            // Read from the shared INI, where WriteJsontoINI stores it.
                            util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MAX_LOCAL_BACKUP_SESSIONS", ref val);
                        }
                        else if (inikey.ToLowerInvariant() == "mpcname")
                        {
                            // Same MIRROR-dependent choice as in ReadAllINIvalue.
                            if (APPID == "4")
                            {
                                string temporaryOfflinePath = string.Empty;
                                util.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref temporaryOfflinePath);
                                if (temporaryOfflinePath.Trim() == "0")
                                {
                                    util.Read_File(APPPATH + IBCOMMON + "\\" + username + "\\", BACKUP_LOCATION, ref val);
                                }
                                else
                                {
                                    val = util.GetCompName(username);
                                }
                            }
                            else
                            {
                                val = util.GetCompName(username);
                            }
                        }
                        else if (inikey.ToLowerInvariant() == "propexclude")
                        {
                            // PropExclude is left out, so the JSON has no lst_partexclude
                            // property.
                            continue;
                        }
                    }
                    // Keys come from SettingsMap and so are unique; Add never meets a duplicate
                    // here.
                    alldata.Add(entry.Key, val);
                }
                // Added after the loop, so it is missing if any read above threw.
                alldata.Add("dbversion", "1.0.1");
                //Read the ISCPUTHROTTLE setting from ini and clear the CPU throttle value when it is off
               
                util.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ISCPUTHROTTLE", ref val1);
                // Only an exact "0" clears the CPU throttle value. Any other value, including
                // empty, keeps what the loop read under slide_cputhrottle.
                if (val1 == "0")
                {
                    alldata["slide_cputhrottle"] = string.Empty;
                }

            }
            catch (Exception ex)
            {
                // Uses the same trace label as ReadAllINIvalue, so failures from the two methods
                // look alike in the log.
                RemoteManagement.RemoteManageUtil.RemoteLog.Write_Trace("ReadAllINIvalue: " + ex.Message);
            }

            // Each dictionary entry becomes a string property. After an exception, only the
            // entries added so far are returned.
            return JObject.FromObject(alldata);
        }
        #endregion

    }
}
