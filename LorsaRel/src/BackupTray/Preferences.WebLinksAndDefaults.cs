/*
 * Opens the account's web pages in the default browser, handles a few Preferences form events,
 * writes default INI settings, decides how the upgrade controls appear, and returns a scheduler
 * status message. Settings come through objUtil.ReadUserProfile from two places: a common INI
 * under LOCALPATH + IBCOMMON, and a per-user server INI in a subfolder named after the user. The
 * saved password is a per-user .txt file decoded with Util.DecryptPwd. CheckforAppLogin gates the
 * website and change-password actions. Whenever credentials, the server or the reply are missing,
 * the HomeLink resource is formatted with strCurLanguageCode and opened instead. Most failures are
 * traced or swallowed so that UI events never throw.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using System.Security.AccessControl;
using System.Security.Principal;
using IDComponent;
using IDComponent.Utility;
using IDComponent.Logger;
using IDComponent.Connect;
using UserControls.Utility;
using BackupTray;
using IDComponent.AppResource;
using IDComponent.Localization;

namespace BackupTray
{
    public partial class Preferences : Form
    {
        // Call BriveDor Web Links


        #region CallBriveDorWebLinks
        public void CallBriveDorWebLinks(string sType, string strUserName)
        {
            // sPassword stays empty unless a user name is found, and an empty password sends the
            // method to the HomeLink fallback below.
            string sPassword = "";
            string sReply = "";
            string sAccType = "";
            Boolean bProxyFlag = false;

            try
            {
                // A null or empty argument is replaced by the UserName key of the common INI, so
                // callers can pass nothing and still get the saved account.
                if (string.IsNullOrEmpty(strUserName)) { objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName); }
                if (strUserName != "")
                {
                    // The password file is named after the trimmed user name and sits in that
                    // user's folder, e.g. user "ann" reads ...\ann\ann.txt.
                    objUtil.Read_File(LOCALPATH + IBCOMMON + "\\" + strUserName.Trim() + "\\", strUserName.Trim() + ".txt", ref sPassword);
                    sPassword = Util.DecryptPwd(sPassword);
                }

                // Without both a name and a password the home page opens and the method returns.
                // If the HomeLink resource is empty, execution continues with blank credentials.
                if (strUserName == "" || sPassword == "")
                {
                    if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                    {
                        Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                        return;
                    }
                }

                // ACCTYPE in the per-user server INI decides both which host is contacted and
                // which page template is used below.
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref sAccType);
                string sServerName = String.Empty;
                string sIBPage = String.Empty;
                string sIBServer = String.Empty;

                // For IDRIVEAPPLICATION 1 or 2 the host comes from the TomcatServerName resource,
                // and for 3 or 4 from the account's SERVERNAME. Any other value leaves sIBServer
                // empty.
                if (IDRIVEAPPLICATION == 1 || IDRIVEAPPLICATION == 2)
                {
                    if (ResourceDictionary.Resources.GetResource("TomcatServerName").Length > 0) { sIBServer = ResourceDictionary.Resources.GetResource("TomcatServerName"); }
                }
                else if (IDRIVEAPPLICATION == 3 || IDRIVEAPPLICATION == 4)
                {
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SERVERNAME", ref sServerName);
                    if (!string.IsNullOrEmpty(sServerName))
                    {
                        // IBSYNC accounts use their stored server, except that one specific stored
                        // host is replaced by a fixed one. IBWIN accounts always use the fixed
                        // host, and any other account type leaves sIBServer empty.
                        if (!string.IsNullOrEmpty(sAccType) && sAccType == "IBSYNC")
                        {
                            if (sServerName.ToLowerInvariant() == "www.storagehost.example") { sIBServer = "www5.storagehost.example"; }
                            else { sIBServer = sServerName; }
                        }
                        else if (!string.IsNullOrEmpty(sAccType) && sAccType == "IBWIN")
                        {
                            sIBServer = "www5.storagehost.example";
                        }
                    }
                    else if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                    {
                        Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                        return;
                    }
                }

                // The page is built only when the ServerParameters resource exists, otherwise
                // sIBPage stays empty. The URL-encoded user name is appended straight after the
                // template text, followed by pwd and op_type.
                if (ResourceDictionary.Resources.GetResource("ServerParameters").Length > 0)
                {
                    // IBWIN accounts use the rsync template. Example: user "a b" and sType "home"
                    // give template + "a+b&pwd=<encoded>&op_type=home", since UrlEncode turns a
                    // space into "+".
                    if (!string.IsNullOrEmpty(sAccType) && sAccType == "IBWIN") { sIBPage = ResourceDictionary.Resources.GetResource("ServerParametersrsync") + HttpUtility.UrlEncode(strUserName) + "&pwd=" + HttpUtility.UrlEncode(sPassword) + "&op_type=" + sType; }
                    else { sIBPage = ResourceDictionary.Resources.GetResource("ServerParameters") + HttpUtility.UrlEncode(strUserName) + "&pwd=" + HttpUtility.UrlEncode(sPassword) + "&op_type=" + sType; }
                }

                // The proxy flag is read just before connecting so that ExecutePost uses the
                // current proxy setting.
                bProxyFlag = GetProxyStatus();
                HttpConnect objHttpConnect = new HttpConnect(LOCALPATH, FILEPATHNAME);

                // ExecutePost reports success through its return value and puts the response body
                // in sReply. A failed post falls to the HomeLink branch.
                if (objHttpConnect.ExecutePost(sIBServer, sIBPage, "", bProxyFlag, "POST", out sReply, "application/x-www-form-urlencoded"))
                {
                    // Leading and trailing newlines are trimmed so that line endings do not end up
                    // appended to the link built from the reply.
                    sReply = sReply.Trim(new char[] { '\n', '\r' });

                    if (sReply.Contains("SUCCESS:"))
                    {
                        // All "SUCCESS:" markers are removed and the rest becomes the token
                        // appended to the success link, e.g. "SUCCESS:abc" leaves "abc".
                        sReply = sReply.Replace("SUCCESS:", "");
                        // The account type is upper-cased here, so a lower-case "ibsync" matches
                        // in this check but not in the exact comparisons made earlier.
                        if (!string.IsNullOrEmpty(sAccType) && sAccType.ToUpper() == "IBSYNC")
                        {
                            if (ResourceDictionary.Resources.GetResource("SuccessLink").Length > 0)
                            {
                                if (IDRIVEAPPLICATION == 3 || IDRIVEAPPLICATION == 4)
                                {
                                    Process.Start("https://" + sIBServer + ResourceDictionary.Resources.GetResource("SuccessLink") + sReply);
                                }
                                else if (IDRIVEAPPLICATION == 1 || IDRIVEAPPLICATION == 2)
                                {
                                    // For 1 or 2, SuccessLink is a format string: {0} is the token
                                    // and {1} is the chosen language before its first '-', e.g.
                                    // "en-US" gives "en".
                                    Process.Start(string.Format(ResourceDictionary.Resources.GetResource("SuccessLink"), sReply, LocalizationResourceManager.Instance.UserChosenLanguage.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0]));
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(sAccType) && sAccType.ToUpper() == "IBWIN")
                        {
                            // IBWIN accounts append the token to the SuccessLinkrsync resource,
                            // and nothing opens when that resource is empty.
                            if (ResourceDictionary.Resources.GetResource("SuccessLinkrsync").Length > 0) Process.Start(ResourceDictionary.Resources.GetResource("SuccessLinkrsync") + sReply);
                        }
                    }
                    else
                    {
                        // A reply without the SUCCESS marker is treated like a failed post.
                        if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                            Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                    }
                }
                else
                {
                    if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                        Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so the user may see no browser open at all.
                objUtil.Write_Trace("Error in Preferences.CallBriveDorWebLinks: " + ex.ToString());
            }
        }
        #endregion

        private void lblChangePswd_Click(object sender, EventArgs e)
        {
            try
            {
                // Only a logged-in app gets the change-password flow, and anyone else gets the
                // home page. Any exception here is dropped silently.
                if (CheckforAppLogin()) { Click_ChangePassword(); }
                else
                {
                    if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                        Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                }
            }
            catch (Exception) { }
        }

        private void pictProxy_Click(object sender, EventArgs e)
        {
            // The tooltip text is set on click and is read from the localized tooltip messages.
            toolTip1.SetToolTip(pictProxy, TextMessages.ToolTipMessage("Preferences.pictProxy"));
        }

        private void pictProxy_MouseHover(object sender, EventArgs e)
        {
            // This sets the form's own Cursor, so the hand shows while hovering and MouseLeave
            // restores the arrow.
            Cursor = Cursors.Hand;
        }

        private void pictProxy_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        #region NullifyBallonTip
        public void NullifyBallon()
        {
            try
            {
                // Clearing strBalloonTipText drops any pending balloon message.
                strBalloonTipText = "";
            }
            catch (Exception ex) { objUtil.Write_Trace("Error in NullifyBallon, Reason: " + ex.ToString()); }
        }
        #endregion

        #region Set Default INI Keys
        /// <summary>
        /// Creates missing keys in the common INI with their defaults, which keeps values the user
        /// already chose. TempFolder, FILEVER, DECRYPT and ENCON are instead written on every call.
        /// </summary>
        private void SetDefaultINIKeys()
        {
            string sCompFiles = "";
            try
            {
                #region Compression

                // The variable is cleared before each read so that a value left from the previous
                // key cannot hide a missing key, in case the read leaves the variable unchanged.
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "COMP", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "COMP", "0");
                }
                #endregion Compression

                // INC follows the same rule: written as "0" only when absent.
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "INC", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "INC", "0");
                }

                #region Excludes
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UNCOMP", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UNCOMP", "0");
                }
                #endregion Excludes

                #region Autologon
                // AUTOCON defaults to "1", unlike the neighbouring keys, which default to "0".
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOCON", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOCON", "1");
                }
                #endregion Autologon

                #region TempFolder
                // TempFolder is overwritten every time with the IBWINTEMP folder under
                // FILEPATHNAME, so a custom value does not survive this call.
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "TempFolder", FILEPATHNAME + "\\IBWINTEMP");
                #endregion TempFolder

                #region Encryption
                // Write Default Values
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ENCON", "0");
                #endregion Encryption

                #region Shutdown
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SHUTDOWN", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SHUTDOWN", "0");
                }
                #endregion Shutdown

                #region desktopnotify

                // desktopnotify defaults to "1" when the key is absent.
                sCompFiles = "";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", "1");
                }

                #endregion desktopnotify

                #region File Version Backup
                // FILEVER and, below it, DECRYPT are forced to "0" on every call, whatever they
                // held before.
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "FILEVER", "0");
                #endregion File Version Backup


                #region File Decryption
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DECRYPT", "0");
                #endregion File Decryption

                #region EnableSYNCMirrorPath
                sCompFiles = "";
                // MIRROR lives in the per-user server INI located through the sUserName field and
                // defaults to "1".
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", ref sCompFiles);
                if (sCompFiles == "") // If not Exist, Create with Values
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "MIRROR", "1");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // One exception stops the keys that follow it from being written, and the error is
                // only traced.
                objUtil.Write_Trace("Error in SetDefaultINIKeys, Reason: " + ex.ToString());
            }
        }

        #endregion SetDefaultINIKeys

        private void pic_Close_MouseHover(object sender, EventArgs e)
        {
            // The close tooltip is looked up through the TT_CLOSE localization key each time the
            // pointer hovers.
            toolTips.SetToolTip(pic_Close, ToolTips.GetLocalizationString("TT_CLOSE"));
        }

        #region Preferences Resize
        private void Preferences_Resize(object sender, EventArgs e)
        {
            // Recalculate Control Locations ...

            pnl_TopRight.Left = this.Width - 81;
            // Controls stay pinned to the right edge by fixed offsets from the form width, e.g.
            // width 800 puts btnUpgrade at 670 and pictHelp at 758.
            btnUpgrade.Left = this.Width - 130;
            pictHelp.Left = this.Width - 42;

            // The change-password label sits 10 px left of the upgrade button when that button is
            // visible, and otherwise 10 px left of the help icon.
            if (btnUpgrade.Visible)
                lblChangePswd.Left = btnUpgrade.Left - lblChangePswd.Width - 10;
            else
                lblChangePswd.Left = pictHelp.Left - lblChangePswd.Width - 10;

            lblAppUsername.Left = this.Width - 361;
            pic_TopSeparator.Left = this.Width - 393;
            try
            {
                // The title panel is kept 2 px narrower than the form, and any exception while
                // resizing it is ignored.
                pnl_Title.Width = this.Width - 2;
            }
            catch { }

        }
        #endregion Preferences Resize

        #region Manage All Operation
        private void mnuManageAllSchJob_Click(object sender, EventArgs e)
        {
            try
            {
                // The existing frm_ManageSch is reused. When it is null nothing is shown, but
                // bFromMainUI is still reset below.
                if (frm_ManageSch != null)
                {
                    LocalizationUtility.RenderControls(frm_ManageSch);
                    // The list is emptied before ReadSchData reloads it, so reopening the form
                    // does not duplicate rows.
                    frm_ManageSch.ManageSch.Sch_list_lv.Items.Clear(); // Clear Old list ...
                    frm_ManageSch.ManageSch.ReadSchData(false, true);
                    // When the request came from the main UI, the form is centred over that
                    // window, which is found by its title.
                    if (bFromMainUI)
                    {
                        // FindWindow returns 0 when no window has that title, and in that case the
                        // form is shown without an owner.
                        int hWnd = FindWindow(null, Util.ProductName + " - Manage all scheduled jobs");
                        if (hWnd != 0)
                        {
                            HandleRef testTestHandleRef = new HandleRef(this, (IntPtr)hWnd);
                            frm_ManageSch.StartPosition = FormStartPosition.CenterParent;
                            try
                            {
                                UtilDeclare.RECT MyAppPos;
                                if (UtilDeclare.GetWindowRect(testTestHandleRef, out MyAppPos))
                                {
                                    // Centring example: a rect of left 100, right 900, top 50,
                                    // bottom 650 is 800x600, so a 400x300 form goes to (300, 200).
                                    int width = MyAppPos.Right - MyAppPos.Left;
                                    int height = MyAppPos.Bottom - MyAppPos.Top;

                                    frm_ManageSch.Location = new Point(MyAppPos.Left + width / 2 - frm_ManageSch.Width / 2,
                                        MyAppPos.Top + height / 2 - frm_ManageSch.Height / 2);
                                }
                                // The WindowWrapper makes the found window the owner. An exception
                                // here is swallowed and the form is then not shown.
                                frm_ManageSch.Show(new WindowWrapper((IntPtr)hWnd));
                            }
                            catch { }
                        }
                        else
                            frm_ManageSch.Show();
                    }
                    else
                        frm_ManageSch.Show();
                    // On every path the form is raised, its selection initialised and its handle
                    // made the foreground window.
                    frm_ManageSch.BringToFront();
                    frm_ManageSch.IntializeSelectedRecord();
                    SetForegroundWindow((int)frm_ManageSch.Handle);
                }
                // The flag is reset after each call so that the next menu click takes the normal
                // path.
                bFromMainUI = false;
            }
            catch (Exception ex) { objUtil.Write_Trace("mnuScheduler_Click: " + ex.Message); }
        }

        #endregion Manage OPeration

        #region GUI Launch Options
        private void mnuLaunchBriveDor_Click(object sender, EventArgs e)
        {
            // All launch logic lives in LaunchBriveDor.
            LaunchBriveDor();
        }
        #endregion GUI Launch Options

        #region BriveDor Website
        private void mnuBriveDorWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                // A logged-in app opens the authenticated link with op_type "home" for the
                // sUserName field, and otherwise the plain home page opens.
                if (CheckforAppLogin())
                {
                    CallBriveDorWebLinks("home", sUserName);
                }
                else
                {
                    if (ResourceDictionary.Resources.GetResource("HomeLink").Length > 0)
                        Process.Start(string.Format(ResourceDictionary.Resources.GetResource("HomeLink"), strCurLanguageCode));
                }
            }
            catch (Exception ex) { objUtil.Write_Trace("mnuBriveDorWebsite_Click: " + ex.Message); }
        }
        #endregion BriveDor Website

        /// <summary>
        /// Returns false when either saved credential is missing. Otherwise it returns true when
        /// StatusKey is "1", or when Loggedin is "1" and the GUI exe is running. The local
        /// sUserName hides the field of the same name.
        /// </summary>
        public bool CheckforAppLogin()
        {
            /*
             * status - > 1 = GUI exe is running.
             * loggedin - > 1 = user was logged in from the GUI exe
             */
            String sStatus = ""; String sLoggedIn = ""; String sUserName = ""; string sPassword = "";
            try
            {
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                objUtil.Read_File(LOCALPATH + IBCOMMON + "\\" + sUserName.Trim() + "\\", sUserName.Trim() + ".txt", ref sPassword);
                sPassword = Util.DecryptPwd(sPassword);
                // A missing user name or password returns false before the status keys are read.
                if (sUserName == "" || sPassword == "")
                {
                    return false;
                }
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref sStatus);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "Loggedin", ref sLoggedIn);
                // Truth table: status "1" gives true; status not "1" with Loggedin not "1" gives
                // false; Loggedin "1" with no GUI process gives false.
                if (sStatus == "1") return true;
                else if (sStatus != "1" && sLoggedIn != "1")
                {
                    return false;
                }
                else if (sStatus != "1" && sLoggedIn == "1" && !Util.IsExeRunning(BRIVEDOR_GUI_EXE_NAME, false))
                {
                    return false;
                }
                // Reached only when Loggedin is "1" and the GUI exe is running.
                return true;
            }
            catch (Exception ex) { objUtil.Write_Trace("CheckforAppLogin: " + ex.Message); return false; }
        }

        /// <summary>
        /// Returns a flag and also sets the upgrade button and menu visibility as a side effect.
        /// The result is true for no saved user, a Paid plan at or over quota, Unpaid, an unknown
        /// plan, or any exception.
        /// </summary>
        private bool IsShowUpgrade()
        {
            String sUserName = "", sPlanType = "", sUSpaceBytes = "", sTotalQuota = "", sSubAccCheck = "", sAccountType = string.Empty, sDatacenter = string.Empty;
            Int64 iUSpaceBytes = 0;
            Int64 iTotalQuota = 0;
            try
            {
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                // With no saved user the method returns true and leaves the controls untouched.
                if (string.IsNullOrEmpty(sUserName)) { return true; }
                sUserName = sUserName.Trim();

                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref sSubAccCheck);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref sAccountType);
                // Sub-accounts and IBWIN accounts hide the upgrade, referral and separator items.
                // The label then moves so that its right edge lines up with the button's right
                // edge.
                if (sSubAccCheck.Trim().ToLowerInvariant() == "true" || sAccountType.Trim().ToLowerInvariant() == "ibwin")
                {
                    mnuQuotaUpgrade.Visible = false;
                    mnuReferral.Visible = false;
                    toolStripMenuItem5.Visible = false;
                    btnUpgrade.Hide();
                    lblChangePswd.Left = btnUpgrade.Right - lblChangePswd.Width;
                    return false;
                }

                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref sPlanType);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref sUSpaceBytes);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTotalQuota);
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sDatacenter);

                // Missing sizes count as zero. A non-numeric value makes Convert.ToInt64 throw,
                // and the catch returns true.
                if (sUSpaceBytes == "") { sUSpaceBytes = "0"; }
                if (sTotalQuota == "") { sTotalQuota = "0"; }

                iUSpaceBytes = Convert.ToInt64(sUSpaceBytes);
                iTotalQuota = Convert.ToInt64(sTotalQuota);

                // A BUSINESS plan or PRIVATECLOUD datacenter shows the upgrade controls but
                // returns false.
                if (sPlanType.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant() || sDatacenter.ToUpper() == "PRIVATECLOUD")
                {
                    lblChangePswd.Left = btnUpgrade.Left - lblChangePswd.Width - 10;
                    mnuQuotaUpgrade.Visible = true; mnuQuotaUpgrade.Enabled = true;
                    btnUpgrade.Enabled = true; btnUpgrade.Visible = true;
                    return false;
                }

                // Personal or Paid with space left returns false with the controls shown, e.g.
                // quota 100 and used 40.
                if (sPlanType.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || sPlanType.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    if (iTotalQuota > iUSpaceBytes)
                    {
                        lblChangePswd.Left = btnUpgrade.Left - lblChangePswd.Width - 10;
                        mnuQuotaUpgrade.Enabled = true; mnuQuotaUpgrade.Visible = true;
                        btnUpgrade.Enabled = true; btnUpgrade.Visible = true;
                        return false;
                    }
                }

                // Paid at or over quota returns true, e.g. quota 100 and used 100. Personal at or
                // over quota skips this and reaches the final return true with the controls
                // unchanged.
                if (sPlanType.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant() && iTotalQuota <= iUSpaceBytes)
                {
                    lblChangePswd.Left = btnUpgrade.Left - lblChangePswd.Width - 10;
                    mnuQuotaUpgrade.Enabled = true; mnuQuotaUpgrade.Visible = true;
                    btnUpgrade.Enabled = true; btnUpgrade.Visible = true;
                    return true;
                }

                // Unpaid always returns true with the controls shown.
                if (sPlanType.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    lblChangePswd.Left = btnUpgrade.Left - lblChangePswd.Width - 10;
                    mnuQuotaUpgrade.Enabled = true; mnuQuotaUpgrade.Visible = true;
                    btnUpgrade.Enabled = true; btnUpgrade.Visible = true;
                    return true;
                }

                // Any other plan string returns true and leaves the controls as they were.
                return true;
            }
            catch (Exception) { return true; }
        }      

        private string GetSchedulejobStatus()
        {           
            try
            {
                // The ContainsKey check avoids a lookup failure when the key is absent, and only
                // the exact value "1" yields the message.
                if (IniParams.ContainsKey("DisableAllSchdulers") && IniParams["DisableAllSchdulers"] == "1")
                {
                    return LocalizationUtility.GetLocalizedMessage("MSG_DISABLEDALLSCHJOBS");
                }
                // An empty string means there is no scheduler status to show.
                return "";
            }
            catch (Exception ex) { objUtil.Write_Trace("Error in GetSchedulejobStatus, Reason: " + ex.ToString()); return ""; }
        }
    }
}
