/*
 * Hosts the Microsoft admin-consent sign-in page in a WPF WebBrowser and turns what the page shows
 * into a user name and tenant id for the shared view model. Construction and the view model's
 * OnLogin event both delete tenant.txt and user.txt under IBCOMMON, send an SQLInstanceList
 * message and load the consent URL. Each finished load records the page's URL, HTML and title,
 * then PerformAfterCompletionOperation injects a click listener and calls
 * PerformNavigatedOperation. That method either scrapes the user name from a login page into
 * user.txt, or saves the consent redirect into tenant.txt and raises the static completed flag.
 * When the flag is up, both files are parsed back, rewritten as bare values and copied to the view
 * model, and an Office365LoginCommand is sent.
 */
using BriveDor.ViewModels.ServerBackup.Office365;
using BriveDor.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using IDComponent.Utility;

namespace BriveDor.Views.UserControls.Tab_Popup.Office365
{
    /// <summary>
    /// Interaction logic for Office365LoginView.xaml
    /// </summary>
    public partial class Office365LoginView : UserControl
    {
        /// <summary>
        /// Static, so every instance of this view shares it. Only PerformNavigatedOperation sets
        /// it, after saving the consent redirect, and PerformAfterCompletionOperation clears it
        /// before acting on that redirect.
        /// </summary>
        private static bool completed = false;

        /// <summary>
        /// DocumentTitle, DocumentStream and Url are filled only in WebBrowser_LoadCompleted, so
        /// they describe the last fully loaded page. webBrowser_Navigating runs before the next
        /// load and therefore still sees the page being left.
        /// </summary>
        public string DocumentTitle { get; set; }

        public string DocumentStream { get; set; }

        public Uri Url { get; set; }

        public Office365LoginViewModel Office365LoginVM { get; set; }

        /// <summary>
        /// Admin-consent start page; every reset path in this class navigates back here.
        /// </summary>
        public string url = "https://login.microsoftonline.com/common/adminconsent?client_id=" + Constants.office365AppID;

        /// <summary>
        /// tenantUrl keeps the full redirect URI written to tenant.txt; userName keeps the scraped
        /// value with its surrounding JSON quotes still on.
        /// </summary>
        public string tenantUrl = string.Empty;
        public string userName = string.Empty;

        public Office365LoginView()
        {
            try
            {
                InitializeComponent();
                // The DataContext and the property point at the same singleton view model, so
                // bindings and code-behind read and write the same state.
                this.DataContext = Office365ControlViewModel.GetInstance.Office365LoginVM;
                Office365LoginVM = Office365ControlViewModel.GetInstance.Office365LoginVM;
                Office365LoginVM.OnLogin += Office365LoginVM_OnLogin;
                Office365LoginVM.AdminMessageVisible = true;
                Uri UrlPath = new Uri(url);
                webBrowser.LoadCompleted += WebBrowser_LoadCompleted;
                webBrowser.Navigate(UrlPath);
                // The object set here receives the window.external calls made by the script
                // injected in PerformAfterCompletionOperation.
                webBrowser.ObjectForScripting = new ScriptManager(webBrowser, url, Office365LoginVM);
                IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.SQLInstanceList());
                // PerformAfterCompletionOperation reads whatever these files hold, so values left
                // from an earlier sign-in are removed before the new one starts.
                Util.DeleteFileEx(CurrentUserData.AppPath + @"\IBCOMMON\" + "tenant.txt");
                Util.DeleteFileEx(CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt");
            }
            catch (Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365LoginViewModel.Office365LoginView" + ex.ToString());
            }
        }
        
        /// <summary>
        /// Brings the view back to the constructor's start state without subscribing the events
        /// again or replacing the scripting object.
        /// </summary>
        private void Office365LoginVM_OnLogin(object sender, EventArgs e)
        {
            Office365LoginVM.AdminMessageVisible = true;
            Office365LoginVM.IsOffice365LoginViewVisible = true;
            webBrowser.Navigate(new Uri(url));
            IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.SQLInstanceList());
            Util.DeleteFileEx(CurrentUserData.AppPath + @"\IBCOMMON\" + "tenant.txt");
            Util.DeleteFileEx(CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt");
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                Url = e.Uri;
                // The document is a COM object; dynamic late-binds documentElement, title and
                // readyState, and a missing member throws at run time into the catch below.
                var document = webBrowser.Document as dynamic;
                if (document != null)
                {
                    DocumentStream = document.documentElement.outerHTML;
                    DocumentTitle = document.title;

                    //Check if page was completely loaded before executing code for admin consent completion
                    var readyState = document.readyState;
                    if (readyState == "complete")
                    {
                        PerformAfterCompletionOperation();
                    }
                }

            }
            catch(Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365LoginViewModel.WebBrowser_LoadCompleted" + ex.ToString());
            }
        }
        /// <summary>
        /// Runs before the browser leaves the current page, so the fields it reads describe that
        /// page, not the one being opened.
        /// </summary>
        private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                // Nothing has finished loading yet on the very first navigation, so there is
                // nothing to scrape.
                if (DocumentTitle == null || DocumentStream == null || Url == null)
                {
                    return;
                }

                List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                var webBrowser = (WebBrowser)sender;

                // Only the common/login page is scraped here; PerformNavigatedOperation also
                // accepts common/reprocess.
                if (!DocumentTitle.Equals("") && Url.ToString().StartsWith("https://login.microsoftonline.com/common/login"))
                {
                    var rows = DocumentStream.Split(new[] { Environment.NewLine },
                        StringSplitOptions.RemoveEmptyEntries);
                    foreach (var row in rows)
                    {
                        // Example: the row "sPOST_Username":"jdoe","x":1 splits on commas into
                        // "sPOST_Username":"jdoe" and "x":1, each of which splits on the colon
                        // into a two-part key/value pair.
                        if (!String.IsNullOrWhiteSpace(row)
                            && row.IndexOf("sPOST_Username", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // break by the comma delimiter
                            var items = row.Split(',');
                            foreach (var item in items)
                            {
                                var entry = item.Split(':');
                                // Items with no colon or with more than one colon, such as a value
                                // holding a URL, give other lengths and are skipped.
                                if (entry.Length == 2)
                                {
                                    keyValuePairs.Add(new KeyValuePair<string, string>(entry[0].Trim(), entry[1].Trim()));
                                }
                            }
                        }
                    }

                    // The key is matched with its quotes kept. If no row matched, the list is
                    // empty, user[0] throws, the catch logs it and user.txt is left as it was.
                    var user = keyValuePairs.Where(kvp => kvp.Key == @"""sPOST_Username""").Select(kvp => kvp.Value).ToList();
                    userName = user[0];
                    string fileuser = CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt";
                    if (File.Exists(fileuser))
                    {
                        SecureFile.Delete(fileuser);
                    }
                    // The "User Name: " prefix and the quotes around the value are stripped again
                    // in PerformAfterCompletionOperation.
                    SecureFile.WriteAllText(fileuser, "User Name: " + userName);
                }
            }
            catch (Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365Login.webBrowser1_Navigating: " + ex.ToString());
            }
        }

        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                var webBrowser = (WebBrowser)sender;
                var document = webBrowser.Document as dynamic;
                //Check if page is refreshed or not
                if ((document != null) && (document.readyState == "complete"))
                {
                    PerformAfterCompletionOperation();
                }
            }
            catch (Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365Login.webBrowser1_Navigating: " + ex.ToString());
            }
        }

        /// <summary>
        /// Classifies the last loaded page by title and URL. A non-empty title on a login or
        /// reprocess URL means a user name is scraped. An empty title on an
        /// admin_consent=True&amp;tenant redirect means the redirect is saved. An empty title on an
        /// access_denied redirect means the query is decoded and the flow restarts.
        /// </summary>
        private void PerformNavigatedOperation()
        {
            try
            {
                // The admin message is shown by default, and each matched branch below hides it.
                Office365LoginVM.AdminMessageVisible = true;
                List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                if (!DocumentTitle.Equals(""))
                {
                    if (Url.ToString().StartsWith("https://login.microsoftonline.com/common/login") || Url.ToString().StartsWith("https://login.microsoftonline.com/common/reprocess"))
                    {
                        Office365LoginVM.AdminMessageVisible = false;
                        var rows = DocumentStream.Split(new[] { Environment.NewLine },
                            StringSplitOptions.RemoveEmptyEntries);
                        foreach (var row in rows)
                        {
                            if (!String.IsNullOrWhiteSpace(row)
                                && row.IndexOf("sPOST_Username", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // break by the comma delimiter
                                var items = row.Split(',');
                                foreach (var item in items)
                                {
                                    var entry = item.Split(':');
                                    if (entry.Length == 2)
                                    {
                                        keyValuePairs.Add(new KeyValuePair<string, string>(entry[0].Trim(), entry[1].Trim()));
                                    }
                                }
                            }
                        }
                        var user = keyValuePairs.Where(kvp => kvp.Key == @"""sPOST_Username""").Select(kvp => kvp.Value).ToList();
                        Office365LoginVM.UserName = userName = user[0];
                        string fileuser = CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt";
                        if (File.Exists(fileuser))
                        {
                            SecureFile.Delete(fileuser);
                        }
                        SecureFile.WriteAllText(fileuser, "User Name: " + userName);
                    }
                }
                else if (DocumentTitle.Equals(string.Empty) && (Url.ToString().Contains("?admin_consent=True&tenant")))
                {
                    Office365LoginVM.AdminMessageVisible = false;
                    // AbsoluteUri keeps the whole query string, which
                    // PerformAfterCompletionOperation later splits into the consent value and the
                    // tenant.
                    tenantUrl = Url.AbsoluteUri;
                    if (string.IsNullOrEmpty(tenantUrl))
                    {
                        return;
                    }
                    string file = CurrentUserData.AppPath + @"\IBCOMMON\" + "tenant.txt";
                    if (File.Exists(file))
                    {
                        SecureFile.Delete(file);
                    }
                    SecureFile.WriteAllText(file, this.tenantUrl);
                    // Handing off through this flag lets the caller,
                    // PerformAfterCompletionOperation, act on the saved file right after this
                    // method returns.
                    completed = true;
                }
                else if (DocumentTitle.Equals(string.Empty) && (Url.ToString().Contains("nativeclient?error=access_denied")))
                {
                    Office365LoginVM.AdminMessageVisible = false;
                    string querystring = Url.Query;

                    // The loop below unescapes until a pass changes nothing, so a query encoded
                    // several times ends up fully decoded.
                    string x = querystring;

                    while (x != (x = Uri.UnescapeDataString(x))) ;

                    string[] querys = x.Split('&');
                    var querysValue = querys[1]?.Split('=')[1]?.Replace("+", " ").Split('.');

                    string g = String.Empty;

                    for (int p = 0; p < querysValue.Count(); p++)
                    {
                        g = g + querysValue[p] + ".";
                    }
                    // A denied consent sends the browser back to the start page for a new attempt.
                    webBrowser.Navigate(new Uri(url));
                }
            }
            catch (Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365Login.webBrowser1_Navigated: " + ex.ToString());
            }
        }

        /// <summary>
        /// Called after each completely loaded page. The injected listener forwards every click not
        /// aimed at a BUTTON element to window.external.HandleDocumentClick, passing the event
        /// type, the client coordinates and the active element's id or an empty string.
        /// </summary>
        private void PerformAfterCompletionOperation()
        {
            try
            {
                if (webBrowser.Document != null)
                {
                    var document = webBrowser.Document as dynamic;
                    document.parentWindow.execScript(@"
                    try {
                        document.addEventListener('click', function(event) {
                            if (event.target && event.target.tagName && event.target.tagName.toUpperCase() === 'BUTTON') {
                                return;
                            }
                            window.external.HandleDocumentClick(event.type, event.clientX, event.clientY, document.activeElement ? document.activeElement.id : '');
                        });
                    } catch (e) {
                        // Handle or log the error within the script itself if possible
                    }
                ", "JavaScript");
                }
                // Must run after the script injection and before the loop, because it is what sets
                // completed for the loop to see.
                PerformNavigatedOperation();

                // Works like an if: the body clears the flag first and nothing inside sets it
                // again, so there is at most one pass per call.
                while (completed)
                {
                    Office365LoginVM.AdminMessageVisible = false;
                    completed = false;
                    string file = CurrentUserData.AppPath + @"\IBCOMMON\" + "tenant.txt";
                    string result = string.Empty;
                    // This local shadows the url field, which is why the restart below uses
                    // this.url.
                    string url = string.Empty;
                    string consentMessage = string.Empty;
                    if (File.Exists(file))
                    {
                        url = File.ReadAllText(file);
                        if (!string.IsNullOrEmpty(url))
                        {
                            // A denied consent logs, restarts from the start page and skips the
                            // rest of the processing.
                            if (url.Contains("error=access_denied"))
                            {
                                Office365LoginVM.ObjUtil.Write_UITrace("Office365Login.webBrowser1_DocumentCompleted: Operation cancelled ");
                                webBrowser.Navigate(new Uri(this.url));
                                return;
                            }
                            if (url.Contains("admin_consent=") && url.Contains("tenant="))
                            {
                                // Example: with ?admin_consent=True&tenant=abc&state=1, the
                                // substring splits into admin_consent=True, tenant=abc and
                                // state=1, which gives consentMessage "True" and url "abc".
                                string[] keyValuePairs = url.Substring(url.IndexOf("admin_consent=")).Split('&');
                                if (keyValuePairs.Length > 0)
                                {
                                    foreach (string keyValuePair in keyValuePairs)
                                    {
                                        string[] keyValuePairArray = keyValuePair.Split('=');
                                        if (keyValuePairArray[0].Trim().ToLowerInvariant().Equals("admin_consent".Trim().ToLowerInvariant()))
                                        {
                                            consentMessage = keyValuePairArray[1];
                                        }

                                        if (keyValuePairArray[0].Trim().ToLowerInvariant().Equals("tenant".Trim().ToLowerInvariant()))
                                        {
                                            url = keyValuePairArray[1];
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Without both keys the tenant is blanked, so the "Tenant is
                                // empty" check below stops processing.
                                url = "";
                            }
                        }
                    }

                    string fileuser = CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt";
                    string userName = string.Empty;
                    if (File.Exists(fileuser))
                    {
                        // Example: the stored text User Name: "jdoe" loses its prefix, then its
                        // spaces, then its quotes, which leaves jdoe.
                        userName = File.ReadAllText(fileuser);
                        userName = userName.Replace("User Name:", string.Empty).Trim();
                        userName = userName.Trim('\"');
                    }


                    //Make sure the response tenant String is not empty
                    if (consentMessage.ToLower().Equals("false"))
                    {
                        // consentMessage stays empty when the redirect had no admin_consent key,
                        // so only an explicit False (compared case-insensitively) stops here; an
                        // empty tenant is checked next.
                        Office365LoginVM.ObjUtil.Write_UITrace("Office365Login.webBrowser1_DocumentCompleted: Unable to fetch graph token Id. Reason: Admin Consent is false");
                        return;
                    }
                    else if (string.IsNullOrEmpty(url))
                    {
                        Office365LoginVM.ObjUtil.Write_UITrace("Office365Login.webBrowser1_DocumentCompleted: Unable to fetch graph token Id. Reason: Tenant is empty");
                        return;
                    }

                    // Both files are overwritten with the bare values, so tenant.txt now holds
                    // just the tenant id, for example abc, and no longer the redirect URL.
                    SecureFile.WriteAllText(CurrentUserData.AppPath + @"\IBCOMMON\" + "user.txt", userName);
                    SecureFile.WriteAllText(CurrentUserData.AppPath + @"\IBCOMMON\" + "tenant.txt", url);
                    // The restore tab signs in with the same bare values.
                    Office365LoginVM.UserName = userName;
                    Office365LoginVM.TenantId = url;

                    IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.Office365LoginCommand("", "", string.Empty));
                }
            }
            catch (Exception ex)
            {
                Office365LoginVM.ObjUtil.Write_UITrace("Error in Office365Login.webBrowser1_DocumentCompleted: " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles clicks from a Windows Forms HtmlDocument, choosing an action from the active
        /// element's id, or from its text when it has no id.
        /// </summary>
        private void HtmlDoc_Click(object sender, System.Windows.Forms.HtmlElementEventArgs e)
        {
            try
            {
                var doc = (System.Windows.Forms.HtmlDocument)sender;
                string elementActive = string.Empty;

                // With no id, only the text "Sign-in options" triggers a restart. A null InnerText
                // throws here and is swallowed by the empty catch.
                if (doc.ActiveElement.Id != null)
                {
                    elementActive = doc.ActiveElement.Id.ToString();
                }
                else if (!string.IsNullOrEmpty(doc.ActiveElement.InnerText.ToString()) && doc.ActiveElement.InnerText.ToString().Equals("Sign-in options"))
                {
                    Office365LoginVM.AdminMessageVisible = true;
                    webBrowser.Navigate(new Uri(url));
                }

                if (!string.IsNullOrEmpty(elementActive))
                {
                    string popupLinkId = elementActive;
                    // reportSuspiciousApp steps back one page; each id listed below instead
                    // restarts from the consent page with the admin message shown.
                    if (popupLinkId.Equals("reportSuspiciousApp"))
                    {
                        Office365LoginVM.AdminMessageVisible = true;
                        webBrowser.GoBack();
                    }

                    if (popupLinkId.Equals("signup") || popupLinkId.Equals("idA_PWD_ForgotPassword") || popupLinkId.Equals("cantAccessAccount") ||
                        popupLinkId.Equals("idA_IL_ForgotPassword0") || popupLinkId.Equals("idA_PWD_SignUp") || popupLinkId.Equals("iRecoveryLink")
                        || popupLinkId.Equals("sign_as_admin") || popupLinkId.Equals("return_to_app"))
                    {
                        Office365LoginVM.AdminMessageVisible = true;
                        webBrowser.Navigate(new Uri(url));
                    }
                }
            }
            catch
            {
            }
        }
    }
}
