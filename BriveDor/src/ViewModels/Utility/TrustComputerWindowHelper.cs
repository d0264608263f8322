/*
 * Asks the backup service to send a one-time code for trusting this computer. SendOtp runs
 * SendOtpApi on a separate thread with a 120-second limit. SendOtpApi AES-encrypts the stored
 * username and password and posts them as JSON with the resend flag. When the JSON reply's message
 * is SUCCESS, SendOtp stores its email field in Email and returns true; every other outcome is
 * traced and returns false.
 */
using IDComponent.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;

namespace BriveDor.ViewModels.Utility
{
    public class TrustComputerWindowHelper
    {
        Util objUtil;
        /// <summary>
        /// Supplies the paths, username and password that SendOtpApi sends.
        /// </summary>
        Client.Utility.GlobalOperation m_GobalOp;
        /// <summary>
        /// Set only on a successful reply, so after a failure it keeps its previous value.
        /// </summary>
        public string Email { get; set; }

        public TrustComputerWindowHelper() {
            m_GobalOp = new Client.Utility.GlobalOperation();
            objUtil = new Util(m_GobalOp.sLogPath, m_GobalOp.sEXEPath,
                Util.StripSpecialChars(Util.GetCurrentProfilename()));
        }

        public bool SendOtp(bool isresend)
        {
            string strOutVal = string.Empty;
            try
            {
                // strOutVal is captured by the lambda and read only after RunWithTimeout reports
                // that the thread finished.
                if (RunWithTimeout(() =>
                 {
                     SendOtpApi(m_GobalOp.sAppPath, m_GobalOp.sEXEPath, m_GobalOp.sUsername, m_GobalOp.sPassword, isresend, out strOutVal);
                 }, TimeSpan.FromSeconds(120)))
                {
                    // An empty reply comes from a failed post, since SendOtpApi sets it to empty
                    // on any exception. JObject.Parse throws on non-JSON text, and the catch turns
                    // that into false.
                    if (!string.IsNullOrEmpty(strOutVal))
                    {
                        objUtil.Write_Trace("Successfully called sendOtpApi ");
                        // The reply is written to the trace only in encrypted form.
                        objUtil.Write_Trace(Util.EncryptString(strOutVal));
                        var jsonReso = JObject.Parse(strOutVal);
                        if ((string)jsonReso["message"] == "SUCCESS")
                        {
                            Email = (string)jsonReso["email"];
                            return true;
                        }
                        else
                        {
                            objUtil.Write_Trace("Error : Otp could not sent for trustdevice Reason : " + (string)jsonReso["desc"]);
                            return false;
                       }
                    }
                    else
                    {

                        objUtil.Write_Trace("sendOtpApi response is empty or null");
                        return false;
                    }
                }
                else
                {
                    objUtil.Write_Trace("Error in ScriptCall otp ");
                    return false;
                }
            }
            catch (Exception EX)
            {
                objUtil.Write_Trace("error in TrustComputerWindowHelper.SendOtp : " + EX);
            }
            return false;
        }
        private void SendOtpApi(string LOCALPATH, string FILEPATHNAME, string userName, string password, bool isresend, out string strOutVal)
        {
            try
            {
                IDComponent.Connect.HttpConnect httpConnect = new IDComponent.Connect.HttpConnect(LOCALPATH, FILEPATHNAME);
                string host = "www.backup-portal.example";
                var sAESKey = Util.GetAESKey();
                byte[] key;
                string path = "/brivedor/login/trusted/send/otp";
                // Username and password are each AES-encrypted with the same key text from
                // GetAESKey.
                string enCryptPassword = Util.AESEncrypt(Encoding.UTF8.GetBytes(userName), Encoding.UTF8.GetBytes(sAESKey), out key);
                string enCryptPwd = Util.AESEncrypt(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(sAESKey), out key);
                Dictionary<string, string> dictObjJson = new Dictionary<string, string>();
                dictObjJson.Add("username", enCryptPassword);
                dictObjJson.Add("password", enCryptPwd);
                // bool.ToString gives "True" or "False".
                dictObjJson.Add("resend", isresend.ToString());
                httpConnect.ExecutePost(host, path, JObject.FromObject(dictObjJson).ToString(), false, "POST", out strOutVal,"application/json");
            }
            catch (Exception EX)
            {
                strOutVal = "";
                objUtil.Write_Trace("error in TrustComputerWindowHelper.SendOtpApi : " + EX);
            }
        }
        /// <summary>
        /// Starts the work on a new thread and waits with Join for up to timeout. It returns true
        /// only if the thread finished in time, and any exception is traced and gives false.
        /// </summary>
        bool RunWithTimeout(ThreadStart threadStart, TimeSpan timeout)
        {
            try
            {
                Thread thread = new Thread(threadStart);
                thread.Start();

                bool completed = thread.Join(timeout);
                if (!completed)
                {
                    thread.Abort();
                }
                return completed;
            }
            catch (Exception EX)
            {
                objUtil.Write_Trace("error in TrustComputerWindowHelper.RunWithTimeout : " + EX);
                return false;
            }
        }
    }
}
