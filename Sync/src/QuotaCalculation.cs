/*
 * Fetches a user's storage quota and formats byte counts for display. GetUsedQuota reads the
 * server address, user id and encoded password from the user's sync config file. When the server
 * address is absent, it gets one from a web endpoint through GetServerAddressofUser and
 * ParserServerXML. QuotaCall then runs the EVS command-line tool with a --get-quota request, and
 * OutPutXMLGetQuota reads the usedquota and totalquota attributes from the first tree element of
 * the tool's XML output. When a step fails, the result is a QuotaData whose fields are still null,
 * with most parse failures logged through TraceWriter. CalculateProperSize is a separate static
 * helper that turns a byte count into a GB, MB, KB or B string.
 */
using Sync.Classes;
using System;
using System.Xml;
using Sync;
using Sync.Properties;
using System.Web;
namespace Sync
{
    public class QuotaCalculation
    {
        /// <summary>
        /// Both values stay as the raw attribute strings from the tool output. A default QuotaData
        /// has both fields null, and that is what each early return in this class hands back.
        /// </summary>
        public struct QuotaData
        {
            public string TotalQuota;
            public string UsedQuota;
        }

        /// <summary>
        /// Returns the quota for the given user by reading credentials and server from that user's
        /// config file. If the server is missing, it is looked up first. Callers must check for
        /// null fields, because every early exit returns the untouched default struct.
        /// </summary>
        public QuotaData GetUsedQuota(string BriveDorUserId)
        {
            #region Getting used quota

            // QuotaData is a struct, so the helpers fill and return their own copies. Only the
            // value returned from QuotaCall carries the quota, not this local.
            QuotaData DataToReturn = new QuotaData();
            string configFile = PathEngine.GetSyncConfigFullFilePath(BriveDorUserId);

            string ServerAddress = UserSettingsReaderWriter.GetConfigurationValue(configFile, ConfigurationKey.SyncServerDNS);
            string UserId = UserSettingsReaderWriter.GetConfigurationValue(configFile, ConfigurationKey.SUserId);
            string Password = UserSettingsReaderWriter.GetConfigurationValue(configFile, ConfigurationKey.EncodedPassword);
            
            // Text of the NoFileorKey value. Below, a setting equal to it is treated the same as
            // an empty one.
            string fileKeyNotFound = ConfigurationValue.NoFileorKey.ToString();
            

            //Defect: 1239:- Sync-WinI WinII : Application crashes when the user gets logged out from the configured windows account.
            // In this case UserId and Password will be an empty string

            if (string.IsNullOrEmpty(UserId) || string.IsNullOrEmpty(Password))
            {
                return DataToReturn;
            }

            // Credentials are required for both the server lookup and the quota call, so there is
            // nothing useful to attempt without them.
            if (UserId == fileKeyNotFound || Password == fileKeyNotFound)
            {
                return DataToReturn;
            }

            // The web lookup runs only when the config has no usable server. A configured server
            // is used as is, without any check.
            if (string.IsNullOrEmpty(ServerAddress) || ServerAddress == fileKeyNotFound)
            {
                // The looked-up address is held only in this local for the current call.
                ServerAddress = this.GetServerAddressofUser(UserId, Password, configFile);
                if (string.IsNullOrEmpty(ServerAddress))
                {
                    return DataToReturn;
                }
            }
            // Reaching here means user id, password and server address are all non-empty and none
            // equals the missing-value text.
            return QuotaCall(ServerAddress, UserId, Password, configFile, DataToReturn);

            #endregion
        }

        private QuotaData QuotaCall(string ServerAddress, string UserId, string Password, string ConfigPath, QuotaData DataToReturn)
        {
            string output = EVSAPI.ExecuteEvsExe("--xml-output --encode --password-file=" + Password + " --port=" + EVSAPI.MakeProxyString(ConfigPath) + " --get-quota " + UserId + "@" + ServerAddress + "::elmera/");
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Quota call output: " + output);
            return OutPutXMLGetQuota(output, DataToReturn);
        }

        /// <summary>
        /// Parses the EVS tool output into the struct. Null output, output with no '&lt;', or XML
        /// lacking a tree element or either quota attribute returns DataToReturn unchanged.
        /// </summary>
        private QuotaData OutPutXMLGetQuota(string output, QuotaData DataToReturn)
        {
            if (null != output)
            {
                // The tool's "connection established" text is removed before trimming, so that
                // only the XML document remains to be parsed.
                output = output.Replace("connection established", "").Trim();
                XmlDocument doc = new XmlDocument();
                // A cheap test for markup, so plain-text output is skipped without trying to parse
                // it.
                if (output.Contains("<"))
                {
                    try
                    {
                        doc.LoadXml(output); //may throw 'Data at root level is invalid' here
                        // The XPath //tree matches tree elements at any depth. Only the first
                        // match is read below.
                        if (doc.SelectNodes("//tree").Count <= 0)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutPutXML GetQuota DON'T contain 'tree' node: " + output);
                            return DataToReturn;
                        }
                        else
                        {                           
                            // Both attributes are checked before either is assigned. The result
                            // therefore has both quota fields set or neither.
                            if (doc.SelectNodes("//tree")[0].Attributes["totalquota"] == null)
                            {
                                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutPutXML GetQuota DON'T contain 'totalquota' tags: " + output);
                                return DataToReturn;
                            }
                            else
                            {
                                if (doc.SelectNodes("//tree")[0].Attributes["usedquota"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutPutXML GetQuota DON'T contain 'usedquota' tags: " + output);
                                    return DataToReturn;
                                }
                            }
                            // Values are trimmed but not converted. Callers must parse them as
                            // numbers if needed.
                            DataToReturn.UsedQuota = doc.SelectNodes("//tree")[0].Attributes["usedquota"].Value.Trim();
                            DataToReturn.TotalQuota = doc.SelectNodes("//tree")[0].Attributes["totalquota"].Value.Trim();
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Used Quota: " + DataToReturn.UsedQuota);
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Total Quota: " + DataToReturn.TotalQuota);
                            return DataToReturn;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors from LoadXml are caught here along with any others, so bad
                        // output is logged rather than thrown.
                        TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in OutPutXML_GetQuota: " + doc.InnerXml + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        return DataToReturn;
                    }
                }
                else
                {
                    return DataToReturn; //no tags found in the string
                }
            }
            else
            {
                return DataToReturn; //null output
            }

        }

        /// <summary>
        /// Asks the server-lookup endpoint for the user's server address. It returns null if the
        /// reply lacks what ParserServerXML requires.
        /// </summary>
        private string GetServerAddressofUser(string UserId, string Password, string ConfigPath)
        {
            ScriptHandler scriptHandler = new ScriptHandler();
            // UrlEncode keeps characters such as & or = inside the values, so a password "a&b" is
            // sent as "a%26b" and is not split into a separate field.
            string outputLine = scriptHandler.CallScriptPost(Resources.ServerAPILink, "uid=" + HttpUtility.UrlEncode(UserId) + "&pwd=" + HttpUtility.UrlEncode(Password), ConfigPath);
            return ParserServerXML(outputLine);
        }

        /// <summary>
        /// Expects a tree element whose message attribute is SUCCESS, ERROR or blank. The
        /// comparisons are case-sensitive, so "success" takes none of these branches.
        /// </summary>
        private string ParserServerXML(string OutputLine)
        {
            XmlDocument doc = new XmlDocument();
            if (OutputLine.Contains("<"))
            {
                try
                {
                    doc.LoadXml(OutputLine);
                    if (doc.SelectNodes("//tree").Count <= 0)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'tree' node: " + OutputLine);
                        return null;
                    }
                    else
                    {
                        if (doc.SelectNodes("//tree")[0].Attributes["message"] == null)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'message' tags: " + OutputLine);
                            return null;
                        }
                        else
                        {
                            // On SUCCESS, all four server attributes must be present even though
                            // only cmdUtilityServer is returned.
                            if (doc.SelectNodes("//tree")[0].Attributes["message"].Value == "SUCCESS")
                            {
                                if (doc.SelectNodes("//tree")[0].Attributes["cmdUtilityServer"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'cmdUtilityServer' tags: " + OutputLine);
                                    return null;
                                }
                                if (doc.SelectNodes("//tree")[0].Attributes["cmdUtilityServerIP"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'cmdUtilityServerIP' tags: " + OutputLine);
                                    return null;
                                }
                                if (doc.SelectNodes("//tree")[0].Attributes["webApiServer"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'webApiServer' tags: " + OutputLine);
                                    return null;
                                }
                                if (doc.SelectNodes("//tree")[0].Attributes["webApiServerIP"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain 'webApiServerIP' tags: " + OutputLine);
                                    return null;
                                }

                                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Returning success server dns");
                                // The host name from cmdUtilityServer is returned, not the IP
                                // attribute.
                                return doc.SelectNodes("//tree")[0].Attributes["cmdUtilityServer"].Value.ToString();
                            }
                            else if (doc.SelectNodes("//tree")[0].Attributes["message"].Value == "ERROR")
                            {
                                // The optional desc attribute only adds detail to the log. This
                                // branch returns null either way.
                                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_GetServerAddress is givng ERROR in return tree");
                                if (doc.SelectNodes("//tree")[0].Attributes["desc"] == null)
                                {
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress ERROR in 'message' tags but dont contain 'desc' tags: " + OutputLine);
                                    return null;
                                }
                                else
                                {
                                    string desc = doc.SelectNodes("//tree")[0].Attributes["desc"].Value.ToString();
                                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress ERROR in 'message' tags.Error desc: " + desc);
                                    return null;
                                }
                            }
                            else if (doc.SelectNodes("//tree")[0].Attributes["message"].Value.Trim() == "")
                            {
                                // Trim means a message of only spaces also lands here.
                                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_PostGetServerAddress DON'T contain blank value in 'message' node: " + OutputLine);
                                return null;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in OutputXml_GetServerAddress selectedNodes.XmlDocument: " + doc.InnerXml + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                    return null;
                }
            }
            else
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "OutputXml_GetServerAddress dont contain any tags: " + OutputLine);
                return null;
            }
            // Reached when message holds any value other than SUCCESS, ERROR or blank.
            return null;
        }

        //bytes value is in bytes format, 
        //1024 is one KB, 1048576 is one MB & 1073741824 is one GB
        public static string CalculateProperSize(double bytes, int iDecimalVal)
        {
            // The unit thresholds use strict greater-than. For example, exactly 1024 bytes is
            // shown as bytes, and 1572864 bytes with iDecimalVal 2 gives 1.50 followed by the
            // localized MB label.
            string _strSize;

            // The N format adds group separators and uses the current culture, so 1,234.50 may
            // appear as 1.234,50 elsewhere.
            if (bytes > 1073741824)
            {
                //format in GB
                _strSize = ((double)bytes / 1073741824).ToString("N" + iDecimalVal.ToString()) + " " + LocalizationResourceManager.Instance.GetLocalizedString("SIZE_GB");
            }
            else if (bytes > 1048576)
            {
                //format in MB
                _strSize = ((double)bytes / 1048576).ToString("N" + iDecimalVal.ToString()) + " " + LocalizationResourceManager.Instance.GetLocalizedString("SIZE_MB");
            }
            //else if 1024 format in KB
            else if (bytes > 1024)
            {
                // The KB and B suffixes are fixed text, unlike the localized GB and MB labels.
                _strSize = ((double)bytes / 1024).ToString("N" + iDecimalVal.ToString()) + " KB";
            }
            else if (bytes > 0)
            {
                _strSize = ((double)bytes).ToString("N" + iDecimalVal.ToString()) + " B";
            }
            else
            {
                // Zero or negative input always yields this literal, whatever iDecimalVal is.
                _strSize = "0.0 B";
            }
            return _strSize;
        }
    }
}
