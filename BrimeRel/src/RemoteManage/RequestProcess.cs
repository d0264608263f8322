using System;
using System.IO;
using System.Net;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Impersonation;

namespace BrimeRel.RemoteManage
{
    /// <summary>
    /// Requests the service carries out for the update and remote-management paths: reinstalling
    /// the desktop app from the setup the update server names.
    /// </summary>
    class RequestProcess
    {
        private readonly string APPPATH, EXEPATH;
        private readonly bool isSecure;
        private readonly IDComponent.Utility.Util objUtil;

        /// <param name="bSecure">WSSENABLED of the account: fetch the setup over https, else http.</param>
        public RequestProcess(string apppath, string exepath, bool bSecure)
        {
            APPPATH = apppath;
            EXEPATH = exepath;
            isSecure = bSecure;
            objUtil = new IDComponent.Utility.Util(apppath, exepath);
        }

        /// <summary>
        /// Asks the update server for the current setup of this app, downloads it into the temp
        /// folder and starts it silently in the app user's session. Returns false when the server
        /// names no setup or the download fails.
        /// </summary>
        public bool ReinstallDesktopApp(string sAppUserName, bool bAutoUpdate)
        {
            try
            {
                string sHost = ResourceDictionary.Resources.GetResource("UpdateServer");
                string sAppName = IDComponent.Utility.Util.IsCoBrandProduct ? IDComponent.Utility.Util.ProductName.Replace(" ", "")
                    : ResourceDictionary.Resources.GetResource(IDComponent.Utility.Util.IsThinClient ? "SAppNameThinClient" : "SAppName");
                string sResp;
                new HttpConnect(APPPATH, EXEPATH).ExecutePost(sHost, "/brivedor/app/getAppVersionAndSetup?", "appname=" + System.Web.HttpUtility.UrlEncode(sAppName), objUtil.GetProxyStatus(), "POST", out sResp, "application/x-www-form-urlencoded");
                string sSetupName = IDComponent.Utility.Util.GetJsonAttribValue("setupname", sResp ?? string.Empty);
                if (string.IsNullOrEmpty(sSetupName) || sSetupName != Path.GetFileName(sSetupName))
                {
                    objUtil.Write_Software_Update_Trace("ReinstallDesktopApp: no setup named by the update server.");
                    return false;
                }
                string sSetupPath = Path.Combine(Path.GetTempPath(), sSetupName);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile((isSecure ? "https://" : "http://") + sHost + "/brivedor/app/" + Uri.EscapeDataString(sSetupName), sSetupPath);
                }
                objUtil.Write_Software_Update_Trace("ReinstallDesktopApp: starting " + sSetupPath);
                ImpersonationUtil.LaunchAsUser(sAppUserName, "\"" + sSetupPath + "\" /silent" + (bAutoUpdate ? " /autoupdate" : string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                objUtil.Write_Software_Update_Trace("Error in ReinstallDesktopApp: " + ex.Message);
                return false;
            }
        }
    }
}
