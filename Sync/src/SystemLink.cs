/*
 * Links, unlinks and checks the link status of this computer for a user account through
 * ScriptHandler calls, judging each reply by whether it contains "SUCCESS". LinkComputer refreshes
 * the favourites shortcut after every attempt, whether or not linking succeeded. The two
 * GetLinkStatus overloads differ in what they parse. The first parses only replies containing
 * SUCCESS. The second passes everything except a bare "ERROR" to its parser, and also returns the
 * raw reply and the desc attribute. Both report linked only for a SUCCESS tree whose device_status
 * is "Y", and RetryRequired tells the caller whether asking again could help.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Sync.Classes;
namespace Sync
{
    public class SystemLink
    {
        #region Public methods

        public bool LinkComputer(string BriveDorUserId, string ConfigPath)
        {
            string BriveDorPassword = EVSAPI.GetBriveDorPassword(BriveDorUserId);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling Link computer");
            ScriptHandler scriptHandler = new ScriptHandler();
            bool result = true;

            // The substring test counts any reply that mentions SUCCESS anywhere as a success.
            if (scriptHandler.CallScriptForLink(BriveDorUserId, BriveDorPassword, ConfigPath).Contains("SUCCESS"))
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling Link computer success");
                result = true;
            }
            else
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Calling Link computer failed");
                result = false;
            }
            //Update Favorites toolbar
            CreateFavouriteShortcut oCSS = new CreateFavouriteShortcut();
            // This runs on both outcomes, so the shortcut is refreshed even after a failed link.
            oCSS.CreateQuick(BriveDorUserId);

            return result;
        }

        public bool UnLinkComputer(string BriveDorUserId, string ConfigPath)
        {
            string BriveDorPassword = EVSAPI.GetBriveDorPassword(BriveDorUserId);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling UnLink computer");
            ScriptHandler scriptHandler = new ScriptHandler();
            // Unlike GetLinkStatus, this has no try, so exceptions from the password lookup or the
            // script call reach the caller.
            if (scriptHandler.CallScriptForUnLink(BriveDorUserId, BriveDorPassword, ConfigPath).Contains("SUCCESS"))
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling UnLink computer success");
                return true;
            }
            TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Calling UnLink computer failed");
            return false;
        }

        public bool GetLinkStatus(string IDriveuserId, out bool RetryRequired, string ConfigPath)
        {
            try
            {
                string BriveDorPassword = EVSAPI.GetBriveDorPassword(IDriveuserId);
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling GetLinkStatus computer");
                ScriptHandler scriptHandler = new ScriptHandler();
                string output = scriptHandler.CallScriptForGetComputerStatus(IDriveuserId, BriveDorPassword, ConfigPath).Trim();
                if (output.Contains("SUCCESS"))
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Suceess output in GetLinkStatus: " + output);
                    return ParseXMLOutputForLinkStatus(output, out RetryRequired);
                }
                // A reply without SUCCESS is treated as transient, so the caller is told to retry.
                RetryRequired = true;
                return false;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception while GetLinkStatus: " + ex.Message + Environment.NewLine + ex.StackTrace);
                // Any exception, including a null reply failing at Trim, is reported as not linked
                // but retryable.
                RetryRequired = true;
                return false;
            }
        }

        public bool GetLinkStatus(string IDriveuserId, out bool RetryRequired, string ConfigPath, out string ApiOutput, out string description)
        {
            ApiOutput = "";
            description = "";
            // The out values are set first so that the ERROR and exception paths return empty text
            // and a retryable status.
            RetryRequired = true;
            
            try
            {
                string BriveDorPassword = EVSAPI.GetBriveDorPassword(IDriveuserId);
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Calling GetLinkStatus computer");
                ScriptHandler scriptHandler = new ScriptHandler();
                string output = scriptHandler.CallScriptForGetComputerStatus(IDriveuserId, BriveDorPassword, ConfigPath).Trim();
                ApiOutput = output;
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "output in GetLinkStatus: " + output);
                // A bare "ERROR" reply returns not linked while RetryRequired stays true.
                if(output == "ERROR")
                {
                    return false;
                }
                // Every other reply, with or without SUCCESS, is parsed. The parser alone decides
                // the status and whether a retry is needed.
                return ParseXMLOutputForLinkStatus(output, out RetryRequired, out description);
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception while GetLinkStatus: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }
        #endregion

        #region Helper methods

        private bool ParseXMLOutputForLinkStatus(string Output, out bool RetryRequired)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(Output);
                if (doc.SelectNodes("//tree").Count > 0)
                {
                    if (doc.SelectNodes("//tree")[0].Attributes["message"] != null)
                    {
                        string message = doc.SelectNodes("//tree")[0].Attributes["message"].Value;
                        if (message == "SUCCESS")
                        {
                            // A missing device_status throws here, before RetryRequired is
                            // cleared, so the catch below reports a retryable failure.
                            string device_status = doc.SelectNodes("//tree")[0].Attributes["device_status"].Value;
                            RetryRequired = false; //don't retry
                            if (device_status == "Y")
                            {
                                return true;
                            }
                            else
                            {
                                // Any device_status other than "Y", including lowercase "y", means
                                // not linked, with no retry.
                                return false;
                            }

                        }
                    }
                    else
                    {
                        // A message present but not SUCCESS falls through to the retryable result
                        // at the end.
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Error: message missing in tree");
                    }
                }
                else
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Error: TreeMissing");
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception caught in ParseXMLOutputForLinkStatus: " + ex.Message + Environment.NewLine + ex.StackTrace);
                //Most likely xml exception, can retry
                RetryRequired = true;
                return false;
            }
            // This covers a missing tree, a missing message and any non-SUCCESS message.
            RetryRequired = true;
            return false;
        }

        /// <summary>
        /// Unlike the other overload, this requires a desc attribute as well as message, so a
        /// SUCCESS tree without desc is still retryable.
        /// </summary>
        private bool ParseXMLOutputForLinkStatus(string Output, out bool RetryRequired, out string description)
        {
            RetryRequired =  true;
            description = "";
            XmlDocument doc = new XmlDocument();
            // Every path that does not set this returns not linked.
            bool linkStatus = false; //safer to assume computer is not linked
            try
            {
                doc.LoadXml(Output);
                if (doc.SelectNodes("//tree").Count > 0)
                {
                    if (doc.SelectNodes("//tree")[0].Attributes["message"] != null)
                    {
                        if (doc.SelectNodes("//tree")[0].Attributes["desc"] != null)
                        {
                            description = doc.SelectNodes("//tree")[0].Attributes["desc"].Value;
                            string message = doc.SelectNodes("//tree")[0].Attributes["message"].Value;
                            if (message == "SUCCESS")
                            {
                                // A missing device_status throws after description is filled, so
                                // the caller gets the text while RetryRequired stays true.
                                string device_status = doc.SelectNodes("//tree")[0].Attributes["device_status"].Value;
                                RetryRequired = false; //don't retry
                                if (device_status == "Y")
                                {
                                    linkStatus = true;
                                }
                            }
                            else if (message == "ERROR")
                            {
                                // An ERROR tree carrying a desc is treated as final: not linked,
                                // and retrying will not help.
                                RetryRequired = false;
                            }
                        }
                        else
                        {
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Error: desc missing in tree");
                        }
                    }
                    else
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Error: message missing in tree");
                    }
                }
                else
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Error: TreeMissing");
                }
            
            }
            catch (Exception ex)
            {
                // RetryRequired keeps its initial true here, so parse failures are retryable.
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception caught in ParseXMLOutputForLinkStatus: " + ex.Message + Environment.NewLine + ex.StackTrace);
                //Most likely xml exception, can retry
                return false;
            }
            // RetryRequired is false only for a SUCCESS or ERROR message that came with a desc
            // attribute.
            return linkStatus;
        }
        #endregion
    }
}
