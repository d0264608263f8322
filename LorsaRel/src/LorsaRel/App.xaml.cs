/*
 * Starts the tray process: it loads tray resources, prepares shared services, sets the UI culture
 * and installs global exception logging, then decides whether this launch opens the tray
 * dashboard. A per-user named mutex stops a second copy from running, and a profile check chooses
 * between opening the dashboard and showing the single-profile message before shutting down. The
 * window to show comes only from StartupUri, which WPF loads after OnStartup returns, so every
 * early return leaves the app with no window.
 */
using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using System.Windows.Threading;
using LorsaRel.ViewModels;
using System.Windows.Interop;
using BriveDorThemes;
using System.Diagnostics.Eventing;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Controls;
using H.NotifyIcon;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using IDUserControlLib.ViewModels.MessageBoxServices;





namespace LorsaRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Joined with appId and the stripped user name to build the mutex name, so changing either
        /// value changes which running copy a new launch detects.
        /// </summary>
        private static string appGuid = "80E7DE1D-E8EE-4491-8457-41E27EFB9CFD";
        public static int appId = 1;
        /// <summary>
        /// Filled only when at least one startup argument was given; with no arguments it stays
        /// null.
        /// </summary>
        public static string[] Args;
        /// <summary>
        /// Kept in a static field so the mutex acquired in OnStartup stays referenced while the app
        /// runs; a later launch with the same name gets createdNew false.
        /// </summary>
        public static Mutex mutex = null;
        /// <summary>
        /// Starts as Arial and is replaced by the system font during startup; an empty or blank
        /// result stops startup before the mutex and window steps.
        /// </summary>
        public static string strFontName = "Arial";
        
        /// <summary>
        /// Resources load first because the messages shown below read their texts through
        /// GetResource. Any exception thrown before the dashboard URI is assigned is caught and
        /// ignored, and that also leaves StartupUri unset.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                IDComponent.AppResource.ResourceDictionary.Resources.LoadResources(IDComponent.AppResource.ResourceDictionary.UiResourceTypes.TrayResource);
                IDComponent.Connect.ProcessRole tr = IDComponent.Connect.ProcessRole.Tray;
                bool alwaysRetryRegistryRead = true;
                IDComponent.Utility.Util util = new IDComponent.Utility.Util(IDComponent.Utility.Util.GetAppDataPath(), String.Empty);
                IDComponent.Connect.ApiTrustCache.Initialize(tr, alwaysRetryRegistryRead, util: util);
                ThemeManager.Initialize();
                IDComponent.NamedPipes.FileWriterPipeClient.Instance.Initialize(IDComponent.Utility.Util.GetCurrentProfilename());
                // An empty CurrentCulture falls back to en-US. Only the UI culture of the startup
                // thread is changed; the formatting culture is left as it is.
                string culture = LorsaRel.View_Models.TrayViewModelService.Instance.CurrentCulture != "" ? LorsaRel.View_Models.TrayViewModelService.Instance.CurrentCulture : "en-US";
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                // Both handlers only log. The dispatcher handler also marks the exception handled,
                // so an error on the UI thread does not end the app.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.Current.DispatcherUnhandledException += ApplicationDispatcher_ThreadException;

                strFontName = IDComponent.Utility.Util.GetSysFont();

                IDComponent.Utility.Util.SetCurrentProfileUser(IDComponent.Utility.Util.GetCurrentProfilename());

                //handling the dot net Framework installation
                if (strFontName.Trim() == "")
                    return;

                // Only the first argument is checked for the startup keywords below. It is
                // trimmed, and a missing argument becomes the empty string.
                string arg = "";

                if (e.Args.Length > 0)
                {//for checking as min if app startup
                    arg = e.Args[0].Trim();
                }

                try
                {
                    if (e.Args.Length >= 1)
                    {
                        Args = e.Args;
                    }
                    //Added mutex for preventing multiple application.
                    String appMutexGuid = "Global\\" + appGuid + appId + IDComponent.Utility.Util.StripSpecialChars(Environment.UserName);// special chars are stripped to handle spaces in the user name
                    bool createdNew;
                    // The Global\ prefix makes the name visible across sessions, and the user-name
                    // part lets two users each run a copy. A second launch by the same user finds
                    // createdNew false, shows the multiple-instance message and shuts down without
                    // reaching the profile check.
                    mutex = new Mutex(true, appMutexGuid, out createdNew);
                    if (!createdNew)
                    {
                        IDComponent.Message.MessageBoxHelper.Show(IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ERROR_TRAY_MULTIPLE_INSTANCE"));
                        Application.Current.Shutdown();
                        return;
                    }

                    GC.Collect();

                    #region Checks if BriveDor service and other client application is opened or not


                    try
                    {
                        string profile = string.Empty;
                        // The argument mininstall, in any letter case, opens the dashboard without
                        // the profile check. Otherwise CheckProfileAndStartTrayExe decides, and it
                        // may return a profile name through the ref argument for the message
                        // below.
                        if (arg.ToLowerInvariant() == "mininstall" || IDComponent.Utility.Util.CheckProfileAndStartTrayExe(ref profile))
                        {
                            StartupUri = new Uri(@"Views/TrayDashboard.xaml", UriKind.Relative);
                        }
                        else
                        {
                            // The message is shown only when a profile name came back and the
                            // argument is not exactly min. This comparison is case-sensitive,
                            // unlike the mininstall check, so Min still shows the message. The app
                            // shuts down in both cases.
                            if (!string.IsNullOrEmpty(profile) && arg != "min")
                            {
                                string message = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("MSG_SINGLE_PROFILE");

                                IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(IDComponent.Utility.Util.GetMsg(message, IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("ELMERAIDRIVE_MESSAGEBOX_TEXT"), profile, IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("ELMERAIDRIVE_MESSAGEBOX_TEXT"), IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("ELMERAIDRIVE_MESSAGEBOX_TEXT")), PopupType.Information, WindowType.Normal);
                            }
                            Application.Current.Shutdown();
                            return;
                        }

                    }
                    catch { }


                    #endregion
                }
                catch (Exception ex)
                {

                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Logs exceptions raised on the UI dispatcher and sets Handled so WPF keeps the app
        /// running. If writing the log throws, Handled is never set.
        /// </summary>
        private void ApplicationDispatcher_ThreadException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                IDComponent.TCP.TCPServer.WriteLog("Tray dispatcher unhandled thread exception " + e.Exception.ToString() + Environment.NewLine);
                e.Handled = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called for exceptions from any thread that nothing caught. It can only log them, because
        /// the runtime still ends the process after this event.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                IDComponent.TCP.TCPServer.WriteLog("Tray unhandled exception " + e.ExceptionObject.ToString() + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
