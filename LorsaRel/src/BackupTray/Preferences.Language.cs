/*
 * Lets the user switch the tray preferences UI language. It asks for a restart, saves the choice
 * to the user profile, re-renders this form and its open child forms, and sends the change over
 * TCP. The isChangeLanguageLoading flag is set around every selection the code makes in the combo
 * box, so the SelectedIndexChanged handler ignores those and reacts only to user picks.
 * ChangeApplicationLanguage updates the resource manager and thread culture before RerenderWindow,
 * so re-rendered texts use the new language. The file also centres the update panel controls and
 * holds a few menu handlers and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using IDComponent;
using IDComponent.Localization;
using IDComponent.TCP;
using IDComponent.Utility;

// ReSharper disable LocalizableElement
// ReSharper disable UnreachableSwitchCaseDueToIntegerAnalysis
namespace BackupTray
{
    public partial class Preferences : Form
    {
        #region Language Selection

        /// <summary>
        /// Binds the combo box to the language dictionary: keys are culture codes, later passed to
        /// CultureInfo, and values are display names. Setting DataSource and SelectedValue can
        /// raise SelectedIndexChanged, so the flag is held true for the whole binding.
        /// </summary>
        private void BindLanguages()
        {
            isChangeLanguageLoading = true;
            cmbChooseLanguages.DataSource = new BindingSource(LocalizationLanguages.dictLanguages, null);
            cmbChooseLanguages.DisplayMember = "Value";
            cmbChooseLanguages.ValueMember = "Key";
            cmbChooseLanguages.SelectedValue = LocalizationResourceManager.Instance.UserChosenLanguage;
            isChangeLanguageLoading = false;
        }

        private void cmbChooseLanguages_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbChooseLanguages.SelectedValue != null)
                {
                    // The cast holds because the BindingSource wraps a dictionary, so each item is
                    // a KeyValuePair of code and display name.
                    KeyValuePair<string, string> selectedLanguageObj = (KeyValuePair<string, string>)cmbChooseLanguages.SelectedItem;

                    // Ignores programmatic selections and re-selection of the language already in
                    // use, so no prompt appears then.
                    if (isChangeLanguageLoading ||
                        LocalizationResourceManager.Instance.UserChosenLanguage == cmbChooseLanguages.SelectedValue.ToString())
                        return;
                    // The thread UI culture is en-US only while the restart prompt is built and
                    // shown, then set back to the user's chosen culture.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    DialogResult result = UserControls.MessageBoxForm.Show(string.Format(UserControls.Utility.LocalizationUtility.GetLocalizationString("MSG_RESTART_APP"), selectedLanguageObj.Value, Util.ProductName), "", UserControls.MessageBoxFormButtons.YesNo);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(LocalizationResourceManager.Instance.UserChosenLanguage);
                    if (result == DialogResult.Yes)
                    {
                        // Passing false makes ChangeApplicationLanguage also send the new language
                        // over TCP before the app restarts and this instance closes.
                        ChangeApplicationLanguage(cmbChooseLanguages.SelectedValue.ToString(), false);
                        Util.RestartApp();

                        ApplicationClose();
                    }
                    else
                    {
                        // On No, the selection is put back to the current language under the flag,
                        // so this handler does not prompt again.
                        isChangeLanguageLoading = true;
                        cmbChooseLanguages.SelectedValue = LocalizationResourceManager.Instance.UserChosenLanguage;
                        isChangeLanguageLoading = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is traced and swallowed, so a failed change only leaves a log
                // entry.
                objUtil.Write_Trace("Exception in : cmbChooseLanguages_SelectedIndexChanged " + ex.ToString());
            }
        }

        /// <summary>
        /// Common fucntion to change the applcation language
        /// </summary>
        /// <param name="selectedLanguage"></param>
        private void ChangeApplicationLanguage(string selectedLanguage, bool isFromMainUI)
        {
            // Does nothing when the language is unchanged, so the profile is not rewritten and no
            // TCP message is sent.
            if (LocalizationResourceManager.Instance.UserChosenLanguage != selectedLanguage)
            {
                string language = selectedLanguage.ToString();
                // The old language is kept as the previous choice before it is overwritten.
                LocalizationResourceManager.Instance.UserChosenPrevLanguage = LocalizationResourceManager.Instance.UserChosenLanguage;
                LocalizationResourceManager.Instance.UserChosenLanguage = language;
                // Saves the code under the CurrentLanguage key in the profile file whose path is
                // built from the form's path constants.
                objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CurrentLanguage", language);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(LocalizationResourceManager.Instance.UserChosenLanguage);
                RerenderWindow();

                isChangeLanguageLoading = true;
                cmbChooseLanguages.SelectedValue = LocalizationResourceManager.Instance.UserChosenLanguage;
                isChangeLanguageLoading = false;

                // The ChangeApplicationLanuage command carrying the language code is sent only
                // when isFromMainUI is false.
                if (!isFromMainUI)
                {
                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.ChangeApplicationLanuage, language));
                }
            }
        }

        #endregion

        #region Render Window

        /// <summary>
        /// Render this window and its open child windows in the current language
        /// </summary>
        private void RerenderWindow()
        {
            // Control texts are re-rendered first and the alignment methods run after, because the
            // new texts can change control widths.
            UserControls.Utility.LocalizationUtility.RenderControls(this);
            RefreshContextMenuStrips();
            AlignControlsByApplication();
            AlignCommonControls();
            AlignUpdateControls();

            toolTips.SetToolTip(pictHelp, IDComponent.AppResource.ToolTips.GetLocalizationString("MSG_ONLINE_HELP"));

            // Each child form is updated only if it exists. Three forms get their own
            // RerenderWindow, and the notification forms only have their control texts
            // re-rendered.
            if (frm_ManageSch != null)
                frm_ManageSch.RerenderWindow();

            if (frmSendReport != null)
            {
                frmSendReport.RerenderWindow();
            }

            if (frmViewLogs != null)
            {
                frmViewLogs.RerenderWindow();
            }

            if (frmStatusNotify != null)
            {
                UserControls.Utility.LocalizationUtility.RenderControls(frmStatusNotify);
            }

            if (frmNotifyBackupStatus != null)
            {
                UserControls.Utility.LocalizationUtility.RenderControls(frmNotifyBackupStatus);
            }

            if (frmNotifyArea != null)
            {
                UserControls.Utility.LocalizationUtility.RenderControls(frmNotifyArea);
            }

            if (frmProgress != null)
            {
                frmProgress.RerenderWindow();
            }

            // Update Menu Items
            mnuLaunchBriveDor.Text = string.Format(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_START"), strPortable);

        }




        #region Respective Controls

        private void AlignUpdateControls()
        {
            // Centres controls in the flow panel with left margin = half the panel width minus
            // half the control width, e.g. a 300-wide panel and a 100-wide logo give 150 - 50 =
            // 100.
            int flowPanelCenter = updateFlowPanel.Width / 2;

            int pbxLogoCntr = pict_Logo.Width / 2;
            int lblVersionCntr = lbl_Version_Pref.Width / 2;
            int lblCheckUpdateCntr = btnCheckUpdate.Width / 2;

            pict_Logo.Margin = new Padding(flowPanelCenter - pbxLogoCntr, pict_Logo.Margin.Top,
                                    pict_Logo.Margin.Right, pict_Logo.Margin.Bottom);

            lbl_Version_Pref.Margin = new Padding(flowPanelCenter - pbxLogoCntr, lbl_Version_Pref.Margin.Top,
                                        lbl_Version_Pref.Margin.Right, lbl_Version_Pref.Margin.Bottom);

            btnCheckUpdate.Margin = new Padding(flowPanelCenter - lblCheckUpdateCntr, btnCheckUpdate.Margin.Top,
                                                btnCheckUpdate.Margin.Right, btnCheckUpdate.Margin.Bottom);
        }

        #endregion
        #endregion

        #region Menu Events

        /// <summary>
        /// Takes the clicked menu item's text as the display user name, then calls
        /// notifyIconTray_Progress with true.
        /// </summary>
        private void item_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            displayusername = item.Text;
            notifyIconTray_Progress(true);
        }

        private void toolStripMenuItem7_Click(object sender, EventArgs e)
        {
            // IsSettingsCall is true only while LaunchBriveDor runs and the OpenSettings command
            // is sent.
            IsSettingsCall = true;
            LaunchBriveDor();
            // The OpenSettings command is sent with an empty payload once LaunchBriveDor has
            // returned.
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.OpenSettings, string.Empty));
            IsSettingsCall = false;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Calls ReadExcludeItems with true.
            objUtil.ReadExcludeItems(true);
        }
        #endregion

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then always lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
