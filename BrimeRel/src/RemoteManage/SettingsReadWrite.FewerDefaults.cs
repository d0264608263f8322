/*
 * Translates remote-management settings between the control keys a remote console sends, such as
 * chk_cdp, and the INI keys the backup app stores, in both directions. The constructor reads file
 * and section names from the resource dictionary and fills two tables: SettingsMap from control
 * key to INI key, and INIType from INI key to storage kind; every read and write dispatches on
 * that kind. WriteJsontoINI takes a dictionary and WritetoINI parses a text payload, and both skip
 * locked keys unless the call comes from the master channel. ReadAllINIvalue renders the stored
 * values as one attribute element, and ConvertAllINIvalueToJson renders them as a JSON object;
 * each catches and logs exceptions from its loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IDComponent.Utility;
using System.Linq;
using RemoteManagement.RemoteManageUtil;
using Newtonsoft.Json.Linq;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.AppResource;


namespace BrimeRel.RemoteManage
{
    class SettingsReadWrite
    {

        /// <summary>
        /// Control key to INI key. The read methods walk this table, so its entries decide which
        /// attributes appear in their output.
        /// </summary>
        Dictionary<string, string> SettingsMap;
        /// <summary>
        /// Storage kind for each INI key, looked up by the value taken from SettingsMap.
        /// </summary>
        Dictionary<string, INIWriteType> INIType;


        string APPPATH = string.Empty;
        string EXEPATH = string.Empty;
        /// <summary>
        /// Names from the resource dictionary. Shared files live under APPPATH + IBCOMMON + "\\",
        /// and per-user files have the username and a further "\\" appended to that path.
        /// </summary>
        string IBWINSERVERINI = string.Empty;
        string IBWINIDRIVEINI = string.Empty;
        string ELMERAIDRIVE = string.Empty;
        string IBCOMMON = string.Empty;
        string OPENFILEPATH = string.Empty;
        string APPID = string.Empty;
        string BACKUP_LOCATION = string.Empty;

        /// <summary>
        /// Common is the shared drive INI under the ELMERAIDRIVE name. Server is the per-user
        /// server INI. AUTOPAUSE uses the same shared INI but passes this member's name,
        /// "AUTOPAUSE", in place of ELMERAIDRIVE, so renaming the member changes where those
        /// values are written and read. File values are handled key by key.
        /// </summary>
        enum INIWriteType
        {
            Common,
            Server,
            AUTOPAUSE,
            File
        }


        /// <summary>
        /// Must finish before any read or write, because it fills the resource-derived names and
        /// both lookup tables that every other method depends on.
        /// </summary>
        public SettingsReadWrite(string apppath, string exepath)
        {
            APPPATH = apppath;
            EXEPATH = exepath;

            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            OPENFILEPATH = ResourceDictionary.Resources.GetResource("openfilepath");
            SettingsMap = new Dictionary<string, string>();
            INIType = new Dictionary<string, INIWriteType>();
            APPID = ResourceDictionary.Resources.GetResource("Id");
            BACKUP_LOCATION = ResourceDictionary.Resources.GetResource("BackupLocation");
            LoadSettingsMap();
        }

        private void LoadSettingsMap()
        {
            try
            {
                // Keys must be unique. Add throws on a duplicate, and the catch below then leaves
                // every later entry out of both tables.
                SettingsMap.Add("chk_cdp", "CDPCHECKED");
                SettingsMap.Add("cmb_cdp", "CDPFREQ");
                SettingsMap.Add("cmb_7dayalert", "NoofDays");
                SettingsMap.Add("chk_7dayalert", "SchAlert");
                SettingsMap.Add("chk_pwroff", "SHUTDOWN");
                SettingsMap.Add("chk_wake", "SLEEPMODE");
                SettingsMap.Add("chk_asksave", "RESTORELOC");

                SettingsMap.Add("stop_schedule_backup_val", "Power");
                SettingsMap.Add("stop_schedule_backup", "ConsiderBatteryLevel");
                SettingsMap.Add("chk_blockprf", "SingleProfile");

                SettingsMap.Add("chk_update", "AutoUpdateStatus");
                SettingsMap.Add("chk_autopause", "AUTOPAUSECHECK");
                SettingsMap.Add("slide_pcuse", "BANDWIDTHPAUSE");
                SettingsMap.Add("slide_pcnotuse", "PCNOTINUSE");


                SettingsMap.Add("slide_throttle", "BANDWIDTH");
                SettingsMap.Add("lst_exclude", "Exclude");
                SettingsMap.Add("lst_partexclude", "PropExclude");
                SettingsMap.Add("txt_mpc", "MPCName");


                SettingsMap.Add("fail_val", "FailPercentValue");
                SettingsMap.Add("ignore_accesserr", "IGNOREPROTECTIONERRORS");
                SettingsMap.Add("chk_cdpDelay", "AUTO_BKP_ENABLED");
                SettingsMap.Add("cmb_cdpDelay", "AUTO_BKP_INTERVAL");
                SettingsMap.Add("verify_bkset", "VerifySelectionDuration");
                SettingsMap.Add("notify_missing", "FailPercentForMissing");
                SettingsMap.Add("missing_val", "FailPercentValueForMissing");
                SettingsMap.Add("chk_multiupld", "MULTIENGINE");
                SettingsMap.Add("check_opnbkp", "USEVSS");
                SettingsMap.Add("chk_noti", "MSPALERTBLOCK");
                SettingsMap.Add("chk_optcpu", "DEDUPCHECKED");
                SettingsMap.Add("slide_cputhrottle", "CPUTHROTTLE");
                SettingsMap.Add("retain_val", "MAX_LOCAL_BACKUP_SESSIONS");

                // Every INI key used as a value in SettingsMap needs an entry here. The read and
                // write paths index INIType[value] directly, so a missing entry throws
                // KeyNotFoundException and the enclosing catch ends the whole loop.
                INIType.Add("CDPCHECKED", INIWriteType.Common);
                INIType.Add("CDPFREQ", INIWriteType.Common);
                INIType.Add("SchAlert", INIWriteType.Server);
                INIType.Add("ConsiderBatteryLevel", INIWriteType.Common);
                INIType.Add("Power", INIWriteType.Common);
                INIType.Add("SHUTDOWN", INIWriteType.Common);
                INIType.Add("SLEEPMODE", INIWriteType.Common);
                INIType.Add("RESTORELOC", INIWriteType.Common);
                INIType.Add("SingleProfile", INIWriteType.Common);
                INIType.Add("NoofDays", INIWriteType.Server);
                INIType.Add("AutoUpdateStatus", INIWriteType.Common);
                INIType.Add("AUTOPAUSECHECK", INIWriteType.Common);
                // Only these two keys use the AUTOPAUSE section. AUTOPAUSECHECK, the switch
                // itself, stays in the ELMERAIDRIVE section as Common.
                INIType.Add("PCNOTINUSE", INIWriteType.AUTOPAUSE);
                INIType.Add("BANDWIDTHPAUSE", INIWriteType.AUTOPAUSE);
                INIType.Add("BANDWIDTH", INIWriteType.Common);
                INIType.Add("Exclude", INIWriteType.File);
                INIType.Add("PropExclude", INIWriteType.File);
                // Marked File, but WriteJsontoINI and ConvertAllINIvalueToJson store and read it
                // in the shared drive INI. WritetoINI has no branch for it, so it is not written
                // there, and ReadAllINIvalue reports it as an empty retain_val.
                INIType.Add("MAX_LOCAL_BACKUP_SESSIONS", INIWriteType.File);
                INIType.Add("MPCName", INIWriteType.File);
                INIType.Add("FailPercentValue", INIWriteType.Server);
                INIType.Add("IGNOREPROTECTIONERRORS", INIWriteType.Common);
                INIType.Add("AUTO_BKP_ENABLED", INIWriteType.Server);
                INIType.Add("AUTO_BKP_INTERVAL", INIWriteType.Server);
                INIType.Add("VerifySelectionDuration", INIWriteType.Server);
                INIType.Add("FailPercentForMissing", INIWriteType.Server);
                INIType.Add("FailPercentValueForMissing", INIWriteType.Server);
                INIType.Add("MULTIENGINE", INIWriteType.Common);
                INIType.Add("USEVSS", INIWriteType.Common);
                INIType.Add("MSPALERTBLOCK", INIWriteType.Server);
                // Stored inverted on the JSON write and read paths; see the mapping in
                // WriteJsontoINI.
                INIType.Add("DEDUPCHECKED", INIWriteType.Server);
                INIType.Add("CPUTHROTTLE", INIWriteType.Common);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Writes a dictionary of control keys into storage. Keys not found in SettingsMap are
        /// ignored, and that lookup is case-sensitive. Empty values are skipped, except for
        /// lst_partexclude (compared case-insensitively), so an empty partial-exclude list can
        /// still reach WriteExcludeItems and clear it.
        /// </summary>
        internal void WriteJsontoINI(Dictionary<string, string> settings, string username, string profileName, bool bCallfromMasterChannel, bool isPropExclude, bool isAdoption)
        {
            // Created outside the try, so a failure while constructing Util reaches the caller
            // instead of being logged.
            Util utilObj = new Util(APPPATH, EXEPATH, profileName);

            try
            {
                if (settings == null || settings.Count == 0)
                {
                    return;
                }

                // The lock string holds one character per lockable key, at the index
                // RemoteUtil.LockBitInfo gives for that key. A '1' at that index makes the key be
                // skipped.
                string strLock = utilObj.GetRemoteManageLockSettings(username);

                // Iterates a snapshot of the pairs, while values are read back through the indexer
                // below.
                foreach (KeyValuePair<string, string> kvp in settings.ToList())
                {
                    if (string.IsNullOrEmpty(kvp.Value) && kvp.Key.ToLowerInvariant() != "lst_partexclude")
                    {
                        continue;
                    }

                    if (SettingsMap.ContainsKey(kvp.Key))
                    {
                        string key = kvp.Key;
                        string value = SettingsMap[key];
                        string newVal = settings[key].ToString();


                        // Master-channel calls bypass the lock check. Example: if LockBitInfo
                        // gives chk_cdp index 3 and the lock string has '1' at position 3, chk_cdp
                        // is skipped on a normal call but written on a master-channel call. The
                        // string is first passed through CheckLockBitIndex and replaced by its
                        // result. If the result were shorter than the index, the indexer would
                        // throw and the outer catch would end the loop.
                        if (bCallfromMasterChannel == false)
                        {
                            if (RemoteUtil.LockBitInfo.ContainsKey(key))
                            {
                                strLock = RemoteUtil.CheckLockBitIndex(strLock, key);
                                int location = RemoteUtil.LockBitInfo[key];
                                if (strLock[location] == '1')
                                    continue;
                            }

                        }

                        // "0" clears the stored value and "1" stores this profile's name; any
                        // other text is written as given. Writing "1" replaces the whole stored
                        // value with one name. The read paths split it on "<<", so stored
                        // "Work<<Home" reads as "1" for profile "home" and "0" for profile "Test".
                        if (value.ToLowerInvariant() == "singleprofile")
                        {
                            if (newVal == "0")
                            {
                                newVal = string.Empty;
                            }
                            else if (newVal == "1")
                            {
                                newVal = profileName;
                            }
                            utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SingleProfile", newVal);
                        }
                        else if (key.ToLowerInvariant() == "writeintofile")
                        {
                            if (value == "txt_openfile")
                            {
                                utilObj.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", OPENFILEPATH, newVal, System.Text.Encoding.Unicode, false);
                            }
                        }
                        else if (INIType[value] == INIWriteType.File)
                        {
                            // Exclude is always written. PropExclude is written only when this is
                            // not an adoption, and then it receives the trimmed value and the
                            // master-channel flag as given. WritetoINI passes true first and the
                            // negated flag instead.
                            if ((value.ToLowerInvariant() == "exclude") || (value.ToLowerInvariant() == "propexclude" && !isAdoption))
                            {
                                utilObj.WriteExcludeItems(false, newVal.Trim(), bCallfromMasterChannel, isPropExclude, isAdoption);
                            }
                            else if (value == "MAX_LOCAL_BACKUP_SESSIONS")
                            {
                                utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, value, newVal.Trim());
                            }
                            else if (value.ToLowerInvariant() == "mpcname")
                            {
                                // A name that is blank after trimming is ignored. Otherwise "
                                // office-pc " becomes "OFFICE-PC" and is pushed in order to
                                // IBMPC.txt in the user folder, SetCompName,
                                // ServerOperationsManager, and the local DB XML under the latest
                                // backup set. When APPID is "1" and the user is a dedup server
                                // user, it also goes to the bucket. A throw at any step skips the
                                // later steps and the remaining settings.
                                if (!string.IsNullOrEmpty(newVal.Trim()))
                                {
                                    utilObj.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", "IBMPC.txt", newVal.Trim().ToUpperInvariant(), System.Text.Encoding.Unicode, false);
                                    utilObj.SetCompName(username, newVal.Trim().ToUpperInvariant(), true);
                                    ServerOperationsManager.Instance.UpdateMPCName(profileName, newVal.Trim().ToUpperInvariant());
                                    string temp = utilObj.GetPortablePath(utilObj.APPDATA_PATH, BackupSetType.LatestBackupset) + username + "\\";
                                    utilObj.UpdateMPCNameInLocalDBXML(utilObj.GetDeviceInfo(username).ServerRoot, temp, username, newVal.Trim().ToUpperInvariant());
                                    if (APPID == "1" && UtilDedup.Instance.IsDedupServerUser(username))
                                    {
                                        BucketCreationError CreationError = new BucketCreationError();
                                        bool updateStatus = new BucketManagement(profileName).UpdateMPCName(username, newVal.Trim().ToUpperInvariant(), ref CreationError);
                                        RemoteLog.Write_Trace("RM NickUpdate-Status : " + updateStatus);
                                    }
                                }
                            }
                        }
                        else if (INIType[value] == INIWriteType.Common)
                        {
                            if (value == "BANDWIDTHTHROT")
                                value = "BANDWIDTH";

                            // A false return is only logged, and the loop goes on to the next key.
                            if (utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, value, newVal) == false)
                            {
                                RemoteLog.Write_Trace("Failed to write to INI for " + value + "::" + newVal);
                            }
                        }
                        else if (INIType[value] == INIWriteType.Server)
                        {
                            // Stored inverted: incoming "1" becomes "0", and anything else becomes
                            // "1". ConvertAllINIvalueToJson applies the same mapping on read, so a
                            // "1" sent here is stored as "0" and reported back as "1". WritetoINI
                            // and ReadAllINIvalue keep the raw value.
                            if (value.ToLowerInvariant() == "DEDUPCHECKED".ToLowerInvariant())
                                newVal = (string.IsNullOrEmpty(newVal) || (newVal == "1")) ? "0" : "1";

                            if (utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, value, newVal) == false)
                            {
                                RemoteLog.Write_Trace("Failed to write to INI for " + value + "::" + newVal);
                            }
                        }
                        else if (INIType[value] == INIWriteType.AUTOPAUSE)
                        {
                            // The section name is the enum member's text, "AUTOPAUSE", rather than
                            // ELMERAIDRIVE.
                            if (utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), value, newVal) == false)
                            {
                                RemoteLog.Write_Trace("Failed to write to INI for " + value + "::" + newVal);
                            }
                        }

                        // Pauses 50 ms after every key that passes the lock check. With all 31
                        // keys present, this adds about 1.5 seconds to the call.
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            catch (Exception e)
            {
                RemoteLog.Write_Trace("WritetoINI: " + e.Message);
            }
        }

        /// <summary>
        /// Parses a text payload of key="value" attributes. It walks SettingsMap rather than the
        /// payload, so only known keys are sought and unknown attributes are ignored. Unlike
        /// WriteJsontoINI, empty values are not skipped, there is no pause or failure logging,
        /// DEDUPCHECKED is not inverted, and PropExclude is written even during adoption.
        /// </summary>
        public void WritetoINI(string data, string username, string profilename, bool bCallfromMasterChannel, bool isPropExclude)
        {
            Util utilObj = new Util(APPPATH, EXEPATH, profilename);

            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }


                string strLock = utilObj.GetRemoteManageLockSettings(username);

                foreach (KeyValuePair<string, string> kvp in SettingsMap)
                {
                    // This is a plain substring test on the key followed by =". A key that is a
                    // prefix of another, such as chk_cdp and chk_cdpDelay, does not count as
                    // present when only the longer one appears.
                    if (data.Contains(kvp.Key + "=\""))
                    {
                        string key = kvp.Key;
                        string value = SettingsMap[key];
                        // Takes the text that follows the key's opening quote, using
                        // Util.GetAttributeValue.
                        string newVal = Util.GetAttributeValue(key + "=\"", data);

                        if (bCallfromMasterChannel == false)
                        {
                            if (RemoteUtil.LockBitInfo.ContainsKey(key))
                            {
                                strLock = RemoteUtil.CheckLockBitIndex(strLock, key);
                                int location = RemoteUtil.LockBitInfo[key];
                                if (strLock[location] == '1')
                                    continue;
                            }

                        }

                        // Same handling of "0" and "1" for SingleProfile as in WriteJsontoINI.
                        if (value.ToLowerInvariant() == "singleprofile")
                        {
                            if (newVal == "0")
                            {
                                newVal = string.Empty;
                            }
                            else if (newVal == "1")
                            {
                                newVal = profilename;
                            }
                            utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SingleProfile", newVal);
                        }
                        else if (key.ToLowerInvariant() == "writeintofile")
                        {
                            if (value == "txt_openfile")
                            {
                                utilObj.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", OPENFILEPATH, newVal, System.Text.Encoding.Unicode, false);
                            }
                        }
                        else if (INIType[value] == INIWriteType.File)
                        {
                            if (value.ToLowerInvariant() == "exclude" || value.ToLowerInvariant() == "propexclude")
                            {
                                // Passes true first and the negation of bCallfromMasterChannel,
                                // with isAdoption fixed to false.
                                utilObj.WriteExcludeItems(true, newVal.Trim(), !bCallfromMasterChannel, isPropExclude, false);
                            }
                            else if (value.ToLowerInvariant() == "mpcname")
                            {
                                if (!string.IsNullOrEmpty(newVal.Trim()))
                                {
                                    utilObj.WriteFile(APPPATH + IBCOMMON + "\\" + username + "\\", @"IBMPC.txt", newVal.Trim().ToUpperInvariant(), System.Text.Encoding.Unicode, false);
                                    utilObj.SetCompName(username, newVal.Trim().ToUpperInvariant(), true);
                                    ServerOperationsManager.Instance.UpdateMPCName(profilename, newVal.Trim().ToUpperInvariant());
                                    string temp = utilObj.GetPortablePath(utilObj.APPDATA_PATH, BackupSetType.LatestBackupset) + username + "\\";
                                    utilObj.UpdateMPCNameInLocalDBXML(utilObj.GetDeviceInfo(username).ServerRoot, temp, username, newVal.Trim().ToUpperInvariant());
                                    if (APPID == "1" && UtilDedup.Instance.IsDedupServerUser(username))
                                    {
                                        BucketCreationError CreationError = new BucketCreationError();
                                        bool updateStatus = new BucketManagement(profilename).UpdateMPCName(username, newVal.Trim().ToUpperInvariant(), ref CreationError);
                                        RemoteLog.Write_Trace("RM NickUpdate-Status : " + updateStatus);
                                    }
                                }
                            }
                        }
                        else if (INIType[value] == INIWriteType.Common)
                        {
                            if (value == "BANDWIDTHTHROT")
                                value = "BANDWIDTH";

                            utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, value, newVal);
                        }
                        else if (INIType[value] == INIWriteType.Server)
                        {
                            // The per-user server INI, with the value stored as received.
                            utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, value, newVal);
                        }
                        else if (INIType[value] == INIWriteType.AUTOPAUSE)
                        {
                            utilObj.WriteUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), value, newVal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RemoteLog.Write_Trace("WritetoINI: " + e.Message);
            }
        }


        /// <summary>
        /// Returns one element of the form &lt;item  chk_cdp="1" cmb_cdp="..." .../&gt;, with
        /// control keys as attribute names. Each attribute adds its own leading space, so the text
        /// begins "&lt;item" followed by two spaces. PropExclude is left out. If a read throws, the
        /// partial string is returned without the closing "/&gt;".
        /// </summary>
        public string ReadAllINIvalue(string username, string profilename)
        {
            string retval = "<item ";
            Util utilObj = new Util(APPPATH, EXEPATH, profilename);

            try
            {
                foreach (KeyValuePair<string, string> kvp in SettingsMap)
                {
                    string key = kvp.Key;
                    string newVal = string.Empty;
                    string value = kvp.Value;
                    // Switches on the storage kind of the INI key this control key maps to; every
                    // stored key is read with the same kind the write paths use.
                    if (INIType[value] == INIWriteType.Common)
                    {
                        if (value == "BANDWIDTHTHROT")
                            value = "BANDWIDTH";

                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, value, ref newVal);

                        // Converts the stored "<<"-separated profile list into "1" when this
                        // profile is in it and "0" when it is not, compared case-insensitively. An
                        // empty stored value gives "0".
                        if (value.ToLowerInvariant() == "singleprofile")
                        {
                            string[] array = newVal.Split(new string[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);
                            newVal = "0";
                            if (array.Length > 0)
                            {
                                foreach (string val in array)
                                {
                                    if (val.ToLowerInvariant() == profilename.ToLowerInvariant())
                                    {
                                        newVal = "1";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (INIType[value] == INIWriteType.Server)
                    {
                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, value, ref newVal);
                    }
                    else if (INIType[value] == INIWriteType.AUTOPAUSE)
                    {
                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), value, ref newVal);
                    }
                    else if (INIType[value] == INIWriteType.File)
                    {
                        if (value.ToLowerInvariant() == "exclude")
                        {
                            // When ExcludeItems.json is absent from the shared folder, the
                            // profile's default exclude folders are reported instead.
                            if (!File.Exists(APPPATH + IBCOMMON + "\\" + "ExcludeItems.json"))
                            {
                                newVal = utilObj.GetDefaultExcludeFolders_RM(profilename);
                            }
                            else
                            {
                                newVal = utilObj.ReadExcludeItemsForPolling();
                            }

                            // "&" must be replaced first. Done second, it would turn "&apos;" into
                            // "&amp;apos;".
                            newVal = newVal.Replace("&", "&amp;");
                            newVal = newVal.Replace("'", "&apos;");

                        }
                        else if (value.ToLowerInvariant() == "propexclude")
                        {
                            continue;
                        }
                        else if (value.ToLowerInvariant() == "mpcname")
                        {
                            // When APPID is "4" and the user's MIRROR value trims to "0", the name
                            // comes from the file named by the BackupLocation resource; in every
                            // other case it is the stored computer name.
                            if (APPID == "4")
                            {
                                string mirrorVal = string.Empty;
                                utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref mirrorVal);
                                if (mirrorVal.Trim() == "0")
                                {
                                    utilObj.Read_File(APPPATH + IBCOMMON + "\\" + username + "\\", BACKUP_LOCATION, ref newVal);
                                }
                                else
                                {
                                    newVal = utilObj.GetCompName(username);
                                }
                            }
                            else
                            {
                                newVal = utilObj.GetCompName(username);
                            }
                        }
                    }

                    // Only the exclude list is entity-escaped before it is placed inside the
                    // quotes.
                    retval = retval + string.Format(" {0}=\"{1}\"", kvp.Key, newVal);
                }

                retval += @"/>";

            }
            catch (Exception e)
            {
                RemoteLog.Write_Trace("ReadAllINIvalue: " + e.Message);
            }

            return retval;
        }


        /// <summary>
        /// Builds a JSON object from the same tables. Unlike ReadAllINIvalue, the exclude list
        /// comes unescaped from ReadExcludeItemsForWebsock, MAX_LOCAL_BACKUP_SESSIONS is read from
        /// the shared INI, and DEDUPCHECKED is inverted back. A dbversion entry is added, and the
        /// CPU throttle can be blanked. On an exception, the pairs gathered so far are returned.
        /// </summary>
        public JObject ConvertAllINIvalueToJson(string username, string profilename)
        {
            IDictionary<string, string> kvpCollection = new Dictionary<string, string>();
            Util utilObj = new Util(APPPATH, EXEPATH, profilename);
            string cpu_thro_bit = string.Empty;
            try
            {
                foreach (KeyValuePair<string, string> kvp in SettingsMap)
                {
                    string key = kvp.Key;
                    string newVal = string.Empty;
                    string value = kvp.Value;
                    if (INIType[value] == INIWriteType.Common)
                    {
                        if (value == "BANDWIDTHTHROT")
                            value = "BANDWIDTH";

                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, value, ref newVal);

                        if (value.ToLowerInvariant() == "singleprofile")
                        {
                            string[] array = newVal.Split(new string[] { "<<" }, StringSplitOptions.RemoveEmptyEntries);
                            newVal = "0";
                            if (array.Length > 0)
                            {
                                foreach (string val in array)
                                {
                                    if (val.ToLowerInvariant() == profilename.ToLowerInvariant())
                                    {
                                        newVal = "1";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (INIType[value] == INIWriteType.Server)
                    {
                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, value, ref newVal);
                        // Reverses the inversion applied in WriteJsontoINI. A stored "0" reports
                        // "1", while stored "1" or empty reports "0".
                        if (value.ToLowerInvariant() == "DEDUPCHECKED".ToLowerInvariant())
                            newVal = (string.IsNullOrEmpty(newVal) || (newVal == "1")) ? "0" : "1";
                    }
                    else if (INIType[value] == INIWriteType.AUTOPAUSE)
                    {
                        utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, INIWriteType.AUTOPAUSE.ToString(), value, ref newVal);
                    }
                    else if (INIType[value] == INIWriteType.File)
                    {
                        // Reads the list through ReadExcludeItemsForWebsock with no entity
                        // escaping, since JSON serialization handles quoting.
                        if (value.ToLowerInvariant() == "exclude")
                        {
                            newVal = utilObj.ReadExcludeItemsForWebsock();
                        }
                        else if (value.ToUpperInvariant() == "MAX_LOCAL_BACKUP_SESSIONS")
                        {
                            utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MAX_LOCAL_BACKUP_SESSIONS", ref newVal);
                        }
                        else if (value.ToLowerInvariant() == "mpcname")
                        {
                            if (APPID == "4")
                            {
                                string mirrorVal = string.Empty;
                                utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref mirrorVal);
                                if (mirrorVal.Trim() == "0")
                                {
                                    utilObj.Read_File(APPPATH + IBCOMMON + "\\" + username + "\\", BACKUP_LOCATION, ref newVal);
                                }
                                else
                                {
                                    newVal = utilObj.GetCompName(username);
                                }
                            }
                            else
                            {
                                newVal = utilObj.GetCompName(username);
                            }
                        }
                        else if (value.ToLowerInvariant() == "propexclude")
                        {
                            // Skipping here means no lst_partexclude property appears in the
                            // result.
                            continue;
                        }
                    }

                    // Add throws on a repeated key; SettingsMap keys are unique, so each control
                    // key is added at most once.
                    kvpCollection.Add(new KeyValuePair<string, string>(kvp.Key, newVal));
                }

                // Added after the loop. A SettingsMap entry with the key "dbversion" would make
                // this Add throw.
                kvpCollection.Add(new KeyValuePair<string, string>("dbversion", "1.0.1"));

                utilObj.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ISCPUTHROTTLE", ref cpu_thro_bit);
                // When ISCPUTHROTTLE is exactly "0", slide_cputhrottle is reported empty whatever
                // CPUTHROTTLE holds. An empty or missing flag leaves the stored value in place.
                if (cpu_thro_bit == "0")
                    kvpCollection["slide_cputhrottle"] = string.Empty;
            }


            catch (Exception e)
            {
                RemoteLog.Write_Trace("ReadAllINIvalue: " + e.Message);
            }

            // Produces one JSON property per dictionary key, including dbversion when the loop
            // completed.
            return JObject.FromObject(kvpCollection);
        }
    }
}
