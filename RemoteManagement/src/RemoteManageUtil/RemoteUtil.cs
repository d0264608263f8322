/*
 * Reads per-user and shared profile settings to answer lock checks, account status codes and alert
 * lists, and converts channel data between objects, JSON and Base64. A static constructor loads
 * resource-defined folder and file names and fills the table that maps setting keys to positions
 * in a lock string. Every method reads those statics, so no setup call is needed first. Most
 * methods build a Util for the given application and executable paths, catch all exceptions, log
 * them through RemoteLog and return a neutral value such as an empty string, false or an empty
 * collection.
 */
using IDComponent.AppResource;
using IDComponent.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;

namespace RemoteManagement.RemoteManageUtil
{
    public class RemoteUtil
    {        
        private static string IBCOMMON = string.Empty;
        private static string IBWINSERVERINI = string.Empty;
        private static string IBWINIDRIVEINI = string.Empty;
        private static string ELMERAIDRIVE = string.Empty;
        private static string SCHDATAFILE = string.Empty;        
        /// <summary>
        /// Maps a setting key to a character position in a lock-settings string, where a '1' at
        /// that position marks the setting as locked. Several keys share a position, so one
        /// character locks them together: chk_cdp and cmb_cdp share 0, and chk_autopause and the
        /// three slide_ keys share 6.
        /// </summary>
        private static Dictionary<string, int> lockBitInfo;
        public static Dictionary<string, int> LockBitInfo 
        { 
            get
            {
                return lockBitInfo;
            }
        }

        /// <summary>
        /// These flags are static, so a value set through their properties applies to every caller
        /// in the process.
        /// </summary>
        private static bool _IsOldAPI = false;

        public static bool RunOldAPI
        {
            get { return _IsOldAPI; }
            set { _IsOldAPI = value; }
        }
        private static bool _isWebSock = false;
        public static bool UseHttps { get; set; }

        private static bool _IsDataPropagated = false;

        public static bool IsDataPropagated
        {
            get { return _IsDataPropagated; }
            set { _IsDataPropagated = value; }
        }
        
        static RemoteUtil()
        {
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            SCHDATAFILE = ResourceDictionary.Resources.GetResource("schDataFile");            
            // The positions are not contiguous and go up to 34, so a lock string needs at least 35
            // characters to cover every key; CheckLockBitIndex pads shorter strings.
            lockBitInfo = new Dictionary<string, int>();
            lockBitInfo.Add("chk_cdp", 0);
            lockBitInfo.Add("cmb_cdp", 0);
            lockBitInfo.Add("cmb_7dayalert", 1);
            lockBitInfo.Add("chk_7dayalert", 1);
            lockBitInfo.Add("chk_pwroff", 2);
            lockBitInfo.Add("chk_wake", 3);
            lockBitInfo.Add("chk_asksave", 4);
            lockBitInfo.Add("chk_update", 5);
            lockBitInfo.Add("chk_autopause", 6);
            lockBitInfo.Add("slide_pcuse", 6);
            lockBitInfo.Add("slide_pcnotuse", 6);
            lockBitInfo.Add("slide_throttle", 6);
            lockBitInfo.Add("lst_exclude", 9);
            lockBitInfo.Add("Default BackupSet", 7);
            lockBitInfo.Add("LocalBackupSet", 8);
            lockBitInfo.Add("dnxttrftime", 10);
            lockBitInfo.Add("dfreq", 11);
            lockBitInfo.Add("dcutoff", 12);
            lockBitInfo.Add("demail", 13);
            lockBitInfo.Add("dmailnoti", 13);
            lockBitInfo.Add("lnxttrftime", 16);
            lockBitInfo.Add("lfreq", 17);
            lockBitInfo.Add("lcutoff", 18);
            lockBitInfo.Add("lemail", 19);
            lockBitInfo.Add("lmailnoti", 19);
            lockBitInfo.Add("desknoti", 14);
            lockBitInfo.Add("misssch", 15);
            lockBitInfo.Add("notify_missing", 29);
            lockBitInfo.Add("chk_multiupld", 30);
            lockBitInfo.Add("check_opnbkp", 34);
        }
        
        /// <summary>
        /// Right-pads lockVal with '0' until the position mapped for key exists, so a later index
        /// lookup stays inside the string; a long enough string comes back unchanged. For example,
        /// "101" with chk_update (position 5) gets 5 − 3 + 1 = 3 zeros and becomes "101000". A key
        /// missing from the table makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public static string CheckLockBitIndex(string lockVal, string key)
        {
            StringBuilder strBuilder = new StringBuilder(lockVal);
            if (strBuilder.Length <= LockBitInfo[key])
            {
                int count = LockBitInfo[key] - strBuilder.Length;
                strBuilder.Append('0', count + 1);
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Reads four bytes from the cryptographic random generator as an unsigned 32-bit number
        /// and takes it modulo the array length. For example, a value of 7 with three entries
        /// selects index 1. If anything throws, the first element is returned instead.
        /// </summary>
        public static string GetAPICommand(string[] randomArray)
        {
            try
            {
                byte[] randomNumber = new byte[4];                
                using (var rngCsp = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    rngCsp.GetBytes(randomNumber);                
                }
                int val = (int)(BitConverter.ToUInt32(randomNumber, 0) % (uint)randomArray.Length);
                return randomArray[val];                
            }
            catch
            {
                return randomArray[0];
            }
        }

        /// <summary>
        /// Only the code 1000 means no restart; every other value, including 0 and negative codes,
        /// returns true.
        /// </summary>
        public static bool IsRestartRequired(int code)
        {
            try
            {
                if( code.ToString() == "1000" )
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Fetches the user's lock-settings string through Util and reports whether the character
        /// at the key's mapped position is '1'. An unknown key, a string too short to reach that
        /// position, or any other exception all give false.
        /// </summary>
        public static bool IsLocked(string APPPATH, string EXEPATH, string username, string key)
        {
            try
            {
                Util objUtil = new Util(APPPATH, EXEPATH);
                string lockSettings = objUtil.GetRemoteManageLockSettings(username);

                if (LockBitInfo.ContainsKey(key))
                {                    
                    if (lockSettings[LockBitInfo[key]] == '1')
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here, so an enum member name must equal the lowercased text
        /// exactly. A name that matches no member throws ArgumentException to the caller.
        /// </summary>
        public static ChannelType GetChannelType(string type)
        {
            return (ChannelType)Enum.Parse(typeof(ChannelType), type.ToLowerInvariant());
        }

        /// <summary>
        /// Combines two flags from the user's profile into one code that starts at "0". The checks
        /// run in order and each later match overwrites the result: a RemoteManage value of "0"
        /// gives "1", a RemoteLogout value of "1" then gives "2", and both values "1" give "3". For
        /// example, "0" and "1" end as "2", while "1" and "0" leave "0". A read failure keeps
        /// whatever code had been reached.
        /// </summary>
        public static string GetAccStatus(string APPPATH, string EXEPATH, string username, string profilename)
        {
            string logoutStatus = string.Empty;
            string loginStatus = string.Empty;
            string result = "0";
            Util objUtil = new Util(APPPATH, EXEPATH, profilename);            
            try
            {                
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteManage", ref loginStatus);

                if( loginStatus == "0" )
                    result = "1";

                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RemoteLogout", ref logoutStatus);

                if (logoutStatus == "1")
                    result = "2";

                if (loginStatus == "1" && logoutStatus == "1")
                    result = "3";

            }
            catch
            {
                
            }
            return result;
        }
        
        /// <summary>
        /// Builds newline-separated item elements, each with a type and an errcode. Type 1 reports
        /// the last backup: its errcode is Util's backup error when the first status character is
        /// '1' and 0 otherwise, and it is left out when the status is empty. Type 2 items 201, 202
        /// and 203 are added when desktopnotify is "0", when MISSEDBACKUP is "0", or when the
        /// schedule has no email value for the user. If a step throws, the items gathered so far
        /// are still returned.
        /// </summary>
        public static string GetAlerts(string APPPATH, string EXEPATH, string username , string profilename)
        {            
            string alerts = string.Empty;
            Util objUtil  = new Util(APPPATH, EXEPATH, profilename);            
            string item   = "<item type=\"{0}\" errcode=\"{1}\"/>" + Environment.NewLine;
            string errcode = string.Empty; 
            try
            {
                string LastBackupStatus = string.Empty;
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\" , IBWINSERVERINI , ELMERAIDRIVE , "LastBackupStatus" , ref LastBackupStatus);
                
                //0-> Success 1->Failure 2->Incomplete 3->Miss
                if (!string.IsNullOrEmpty(LastBackupStatus))
                {
                    if (LastBackupStatus[0] == '1')
                    {
                        int err = objUtil.GetBackupError(username);                        
                        alerts += string.Format(item ,"1", err.ToString());
                    }
                    else
                        alerts += string.Format(item , "1" , "0");
                }

                string desktopnotify = string.Empty;
                // Unlike the backup status, these two flags are read from the IBCOMMON folder
                // itself with IBWINIDRIVEINI, and the user name is not part of the path.
                objUtil.ReadUserProfile( APPPATH + IBCOMMON + "\\" , IBWINIDRIVEINI , ELMERAIDRIVE , "desktopnotify" , ref desktopnotify );
                if(desktopnotify == "0")
                    alerts += string.Format(item , "2" , "201");

                string missedbackup = string.Empty;
                objUtil.ReadUserProfile( APPPATH + IBCOMMON + "\\" , IBWINIDRIVEINI , ELMERAIDRIVE , "MISSEDBACKUP" , ref missedbackup );
                if(missedbackup == "0")
                    alerts += string.Format( item , "2" , "202");

                string modemail = string.Empty;
                if(GetSchParameters(APPPATH , EXEPATH , username , "email") == "no event")
                    alerts += string.Format( item , "2" , "203");

            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("GetAlerts: " + ex.Message);
            }

            return alerts;
        }

        /// <summary>
        /// Runs the same checks in the same order as GetAlerts but returns a JSON array, for
        /// example [{"type":"1","errcode":"0"},{"type":"2","errcode":"201"}]. It returns [] when
        /// there are no alerts or when a failure comes before the first one.
        /// </summary>
        public static string GetAlertsInJson(string APPPATH, string EXEPATH, string username, string profilename)
        {
            Util objUtil = new Util(APPPATH, EXEPATH, profilename);
            List<Dictionary<string, string>> alerts = new List<Dictionary<string, string>>();
            
            string errcode = string.Empty;
            try
            {
                string LastBackupStatus = string.Empty;
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\" + username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "LastBackupStatus", ref LastBackupStatus);

                //0-> Success 1->Failure 2->Incomplete 3->Miss
                if (!string.IsNullOrEmpty(LastBackupStatus))
                {
                    if (LastBackupStatus[0] == '1')
                    {
                        int err = objUtil.GetBackupError(username);
                        alerts.Add(new Dictionary<string, string>() { { "type", "1" }, { "errcode", err.ToString() } });                        
                    }
                    else
                        alerts.Add(new Dictionary<string, string>() { { "type", "1" }, { "errcode", "0" } });
                }

                string desktopnotify = string.Empty;
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref desktopnotify);
                if (desktopnotify == "0")
                    alerts.Add(new Dictionary<string, string>() { { "type", "2" }, { "errcode", "201" } });

                string missedbackup = string.Empty;
                objUtil.ReadUserProfile(APPPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "MISSEDBACKUP", ref missedbackup);
                if (missedbackup == "0")
                    alerts.Add(new Dictionary<string, string>() { { "type", "2" }, { "errcode", "202" } });

                string modemail = string.Empty;
                if (GetSchParameters(APPPATH, EXEPATH, username, "email") == "no event")
                    alerts.Add(new Dictionary<string, string>() { { "type", "2" }, { "errcode", "203" } });

            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("GetAlerts: " + ex.Message);
            }

            return JsonConvert.SerializeObject(alerts);
        }

        /// <summary>
        /// Returns the named attribute from the schedule line whose uname equals username. It
        /// returns "no event" when the file is empty, has fewer than two lines, or has no matching
        /// &lt;item line. Splitting on both carriage return and line feed with empty entries
        /// dropped makes CRLF and LF files split alike, and only the first matching line is used.
        /// </summary>
        private static string GetSchParameters(string apppath, string exepath, string username, string attribute)
        {
            string result = "no event";
            string schdata = string.Empty;

            Util objUtil = new Util(apppath, exepath);
            try
            {
                objUtil.Read_File(apppath + "\\" + IBCOMMON + "\\", SCHDATAFILE, ref schdata);

                if (string.IsNullOrEmpty(schdata))
                    return result;

                string[] schUsers = schdata.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (schUsers.Length > 1)
                {
                    foreach (string schUser in schUsers)
                    {
                        if (schUser.StartsWith("<item"))
                        {
                            string schUname = Util.GetAttributeValue("uname=\"", schUser);
                            if (schUname == username)
                            {
                                result = Util.GetAttributeValue(attribute + "=\"", schUser);
                                break;
                            }
                        }
                    }
                }                
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("GetSchParameters: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Creates JsonObject with content and converts it into base64 format.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ctype"></param>
        /// <param name="bid"></param>
        /// <returns></returns>
        public static string ParseDataToWrite( object msg , ChannelType ctype , string bid )
        {
            string jsonData = string.Empty;
            try 
            {
                // A null or empty bid becomes "dummy", so the field is always filled. The enum is
                // written by name, as in {"channeltype":"log","content":...,"bid":"dummy"}, before
                // Base64 encoding. Any failure is logged and an empty string returned.
                WriteChannelDetails msgToWrite = new WriteChannelDetails() {channeltype = ctype.ToString() , content = msg , bid = string.IsNullOrEmpty(bid) ? "dummy" : bid };
                jsonData = Util.ConvertToBase64(JsonConvert.SerializeObject(msgToWrite));
            }
            catch(Exception ex)
            {
                RemoteLog.Write_Trace("Exception occured in ParseWriteData, " + ex.Message + ", content : " + msg + ", channel : " + ctype);
            }
            return jsonData;                
        }

        /// <summary>
        /// Converts base64 to json object to get content , message type.
        /// </summary>
        /// <param name="recvdData"></param>
        /// <returns></returns>
        public static ReadChannelDetails ParseReadData(string recvdData)
        {
            ReadChannelDetails readChannelDetails = null;
            try
            {
                // Reverses ParseDataToWrite: it trims whitespace, decodes the Base64 through Util
                // and maps the JSON onto ReadChannelDetails. Bad Base64, bad JSON or a null input
                // is logged and yields null, so callers must check the result for null.
                readChannelDetails = JsonConvert.DeserializeObject<ReadChannelDetails>(Util.ConvertFromBase64(recvdData.Trim()));                
            }
            catch (Exception ex)
            {
                RemoteLog.Write_Trace("Exception occured in ParseReadData, " + ex.Message + ", content : " + recvdData);
            }
            return readChannelDetails;
        }

        /// <summary>
        /// Deserializes the content of type string.
        /// </summary>
        /// <param name="origStr"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string DeserializeContent(string origStr, ChannelType type)
        {
            string ret = string.Empty;
            try
            {
                // Only the log channel is handled. Every other channel type, and any parse
                // failure, yields an empty string.
                if (type == ChannelType.log)
                {
                    ret = JsonConvert.DeserializeObject<logchannel>(origStr).setting;
                }
            }
            catch
            {
                RemoteLog.Write_Trace("Exception occured in DeserializeContent");
            }
            return ret;
        }

        /// <summary>
        /// Converts <<Key,Value>> pairs to Json object
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static string ConvertToJson(IDictionary<string, string> settings)
        {
            try
            {
                return JsonConvert.SerializeObject(settings);
            }
            catch (Exception)
            {
                RemoteLog.Write_Trace("Exception occured in ConvertToJson");
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts Json object to <<Key,Value>> pairs.
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ConvertFromJson(string jsonStr)
        {
            try
            {
			    // Invalid JSON, or a value that is a nested object or array, makes deserialization
			    // throw, and the caller then gets an empty dictionary instead of an exception.
			    return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStr);
            }
            catch (Exception)
            {
                RemoteLog.Write_Trace("Exception occured in ConvertToJson");
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Converts Jobject to <<Key,Value>> pairs
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ConvertFromJObject(object jsonStr)
        {
            try
            {
                // When jsonStr is not a JObject the as cast yields null, the call throws, and an
                // empty dictionary is returned.
                return (jsonStr as JObject).ToObject<Dictionary<string,string>>();
            }
            catch (Exception )
            {
                RemoteLog.Write_Trace("Exception occured in ConvertToJson");
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Converts Jobject to <<Key,value>> pairs after preserving numeric-type elements
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ConvertSettingsDataFromJson(object jsonStr)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                // Reading values as object keeps each JSON value's own type, and ToString then
                // turns it into text: the number 5 becomes "5", and a nested object becomes its
                // JSON text. A JSON null value throws on ToString, and the whole result is then an
                // empty dictionary.
                var dict2 = (jsonStr as JObject).ToObject<Dictionary<string, object>>();
                dict2.Select(x => new KeyValuePair<string , string>(x.Key , x.Value.ToString()));
                foreach (var obj in dict2)
                {
                    dict.Add(obj.Key, obj.Value.ToString());
                }
                return dict;
            }
            catch (Exception)
            {
                RemoteLog.Write_Trace("Exception occured in ConvertToJson");
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the backupset details in Jarray format
        /// {[{"bkpsetname" : "default" , "bkpcontent":""},{"bkpsetname" : "local" , "bkpcontent":""}]}
        /// </summary>
        /// <param name="BackupsetDetails"></param>
        /// <returns></returns>
        public static object GetBackupsetJsonFormat(Dictionary<string, string> BackupsetDetails)
        {
            List<Dictionary<string, string>> jsonList = new List<Dictionary<string, string>>();
            JArray jCollection = new JArray();
            try
            {
                // Each entry becomes one object with the key as bkpsetname and the value as
                // bkpcontent, in the dictionary's enumeration order. For example, {"default":"x"}
                // gives [{"bkpsetname":"default","bkpcontent":"x"}]. The declared return type is
                // object, but the value is always a JArray, which is empty on failure.
                foreach (KeyValuePair<string, string> entry in BackupsetDetails)
                {
                    Dictionary<String, String> jsonMap = new Dictionary<string, string>();
                    jsonMap.Add("bkpsetname", entry.Key);
                    jsonMap.Add("bkpcontent", entry.Value);
                    jsonList.Add(jsonMap);
                }
                jCollection = JArray.FromObject(jsonList);
            }
            catch (Exception e)
            {
                RemoteLog.Write_Trace("GetBackupsetJsonFormat: " + e.Message);
            }
            return jCollection;            
        }
    }
}
