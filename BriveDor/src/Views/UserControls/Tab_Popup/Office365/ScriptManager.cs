/*
 * Marked COM-visible so script in a hosted page can report clicks to it. On each click it reads
 * the focused element of the WebBrowser's document. If that element's id is one of a fixed set of
 * sign-in page link ids, or its text is exactly "Sign-in options", it sends the browser back to
 * the URL given at construction. Failures go to the login view model's UI trace.
 */
using BriveDor.ViewModels.ServerBackup.Office365;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptManager
    {
        /// <summary>
        /// The browser, restart URL and view model are set once in the constructor and shared by
        /// every click.
        /// </summary>
        private readonly WebBrowser webBrowser;
        private readonly string Url;
        private Office365LoginViewModel loginViewModel;
        public ScriptManager(WebBrowser browser, string url,Office365LoginViewModel office365LoginVM)
        {
            webBrowser = browser;
            Url = url;
            loginViewModel = office365LoginVM;
        }

        public void HandleDocumentClick(string eventType, string clientX, string clientY, string activeElementId)
        {
            try
            {
                // The document is dynamic, so members are resolved at runtime and any lookup
                // failure falls to the catch.
                dynamic document = webBrowser.Document;
                var elementAtCursor = document.ActiveElement.InnerText;
                var activeElement = document.activeElement;

                if (activeElement != null && !string.IsNullOrEmpty(activeElement.Id))
                {
                    string id = activeElement.Id;

                    if (!string.IsNullOrEmpty(id))
                    {
                        if (id.Equals("signup") || id.Equals("idA_PWD_ForgotPassword") ||
                            id.Equals("cantAccessAccount") || id.Equals("idA_IL_ForgotPassword0") ||
                            id.Equals("idA_PWD_SignUp") || id.Equals("iRecoveryLink") || id.Equals("sign_as_admin")
                            || id.Equals("return_to_app") || id.Equals("reportSuspiciousApp"))
                        {
                            webBrowser.Navigate(new Uri(Url));
                            // Returning here stops the text check below from navigating a second
                            // time.
                            return;
                        }
                    }
                }

                // The comparison is exact and case-sensitive, so "sign-in options" does not match.
                if (elementAtCursor != null && elementAtCursor.Equals("Sign-in options"))
                {
                    webBrowser.Navigate(new Uri(Url));
                }
            }
            catch (Exception ex)
            {
                loginViewModel.ObjUtil.Write_UITrace("Error in ScriptManager.HandleDocumentClick" + ex);
            }
        }
    }
}
