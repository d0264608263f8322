/*
 * Starts the WPF client. OnStartup stops early when an uninstall flag file exists, or when another
 * instance for the same user already holds the named mutex, in which case it brings that
 * instance's window forward instead. Otherwise it loads resources, initializes shared services,
 * applies culture, theme and render settings, checks profile and tray state unless the first
 * argument is "1", and records installation values when it is. It then points StartupUri at the
 * shell and sends permission grant requests through FileWriterPipeClient for app data folders that
 * are not writable. IconHelper removes the icon from a window's title bar.
 */
using IDComponent.NamedPipes;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IDComponent.TCP;
using App = System.Windows.Application;
using Timer = System.Threading.Timer;
using IDComponent.Utility;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using IDComponent.Connect;

namespace BriveDor
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex handle stays open for the whole process lifetime.
        /// </summary>
        private static Mutex _mutex = null;
        /// <summary>
        /// Passed as the show command to ShowWindow when restoring the running instance's window.
        /// </summary>
        const int SW_NORMAL = 5;

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(int hWnd);

        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Gets or sets the command line arguments.
        /// </summary>
        /// <value>The command line arguments.</value>
        public static string[] CommandLineArgs
        {
            get;
            set;
        }

        /// <summary>
        /// Starts application.
        /// </summary>
        /// <param name="e">The <see cref="StartupEventArgs" /> instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Checked first, so during uninstall nothing is created, not even the single-instance
            // mutex.
            if (IsUninstalling())
            {
                this.Shutdown();
                return;
            }
            // Set before any window is created, so access keys in the default scope need the Alt
            // key.
            System.Windows.CoreCompatibilityPreferences.IsAltKeyRequiredInAccessKeyDefaultScope = true;

            String argsposition = "";
            // Only the first argument counts; any first argument containing "WebLaunch",
            // case-sensitive, is a web launch.
            bool isWebLaunch = e.Args.Length > 0 && e.Args[0].Contains("WebLaunch");
            if (e.Args.Length > 0)
            {
                argsposition = e.Args[0].Trim();
            }
            // The Global prefix makes the name visible across sessions, and the stripped user name
            // suffix gives each user name its own mutex.
            var mutexName = $"Global\\104ed8f7-62d4-451b-bc19-fdf5b5c4fd75{Util.StripSpecialChars(System.Environment.UserName)}";
            // initiallyOwned is true, so the first instance holds the mutex; createdNew comes back
            // false when another process already created it.
            _mutex = new Mutex(true, mutexName, out bool createdNew);
            if (e.Args.Length > 0)
            {
                argsposition = e.Args[0].Trim();
            }

            if (!createdNew)
            {
                // If any call in this block throws, the exception is dropped and execution falls
                // through to the normal setup below.
                try
                {
                    // For a web launch, the event named after the mutex plus "WebLaunch" is set,
                    // but only when it already exists.
                    if (!createdNew & isWebLaunch)
                    {
                        System.Threading.EventWaitHandle eventWaitHandle = null;
                        if (System.Threading.EventWaitHandle.TryOpenExisting(mutexName + "WebLaunch", out eventWaitHandle) && eventWaitHandle != null)
                            eventWaitHandle.Set();
                    }
                    // Shutdown is requested first; the method then returns right after activating
                    // the existing window, so none of the setup below runs for a second instance.
                    Current.Shutdown();
                    Mutex.OpenExisting(mutexName);
                    int main = 0;
                    // The running window is found by exact title: the product name alone for
                    // co-brand builds, otherwise with a ® suffix.
                    if (Util.IsCoBrandProduct)
                        main = FindWindow(null, Util.ProductName);
                    else
                        main = FindWindow(null, Util.ProductName + "®");
                    ShowWindow((IntPtr)main, SW_NORMAL);
                    SetForegroundWindow(main);
                    return;
                }
                catch (Exception)
                {

                }
            }
            CommandLineArgs = e.Args;

            IDComponent.AppResource.ResourceDictionary.Resources.LoadResources();

            ApiTrustCache.Initialize(
                ProcessRole.UI,
                true,
                null,
                new IDComponent.Utility.Util(IDComponent.Utility.Util.GetAppDataPath(), string.Empty));
            IDComponent.NamedPipes.FileWriterPipeClient.Instance.Initialize(Util.GetCurrentProfilename());
            string appcurrentcultue = ViewModels.ViewModelServices.ViewModelService.Instance.CurrentCulture;
            // An empty stored culture falls back to "en-Us"; culture names are case-insensitive,
            // so this is English (United States).
            appcurrentcultue = string.IsNullOrEmpty(appcurrentcultue) ? "en-Us" : appcurrentcultue;
            BriveDorThemes.ThemeManager.Initialize();

            // Only the startup thread's UI culture is set here.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(appcurrentcultue);
            string profilename = string.Empty;

            // With first argument "1" this check is skipped. Otherwise a failed check ends
            // startup: with a profile name returned, it shows the single-profile error and exits
            // the process at once; without one, it shuts down.
            if (argsposition != "1")
            {
                if (!Util.CheckProfileAndStartTrayExe(ref profilename))
                {
                    if (!string.IsNullOrEmpty(profilename))
                    {
                        try
                        {
                            IDUserControlLib.ViewModels.MessageBoxServices.BriveDorMessageBoxForm.Show(Util.GetMsg(IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("MSG_SINGLE_PROFILE"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), profilename, IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE")), IDUserControlLib.ViewModels.MessageBoxServices.PopupType.ErrorMessageBox, IDUserControlLib.ViewModels.MessageBoxServices.WindowType.MainWindow);
                            Environment.Exit(0);
                        }
                        catch (Exception ex)
                        {
                            IDComponent.Utility.IDLogger.WriteTrace("Exception in Program.cs " + ex.ToString() + System.Environment.NewLine);
                        }
                    }
                    this.Shutdown();
                    return;
                }
            }

            // Stores the UI thread's SynchronizationContext on the shared view model service; it
            // has to be read here, on the startup thread.
            ViewModels.ViewModelServices.ViewModelService.Instance.MainThread = SynchronizationContext.Current;

            // Four path providers are registered with AiAssistantPathScanner before any window is
            // created.
            AiAssistantPathScanner.RegisterProvider(new ClaudePathProvider());
            AiAssistantPathScanner.RegisterProvider(new CursorPathProvider());
            AiAssistantPathScanner.RegisterProvider(new ClinePathProvider());
            AiAssistantPathScanner.RegisterProvider(new CodexPathProvider());

            // Both handlers are attached before base.OnStartup and before the shell is opened.
            this.DispatcherUnhandledException += ApplicationDispatcher_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Client.Utility.GlobalOperation GlobalVariables = new Client.Utility.GlobalOperation();

            IDComponent.Utility.Util util;
            util = new IDComponent.Utility.Util(GlobalVariables.sAppPath, GlobalVariables.sEXEPath, IDComponent.Utility.Util.StripSpecialChars(GlobalVariables.sprofilename));
            string ibcommon = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            string ibwindowsini = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            string ibacktutype = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            string ibprofileswrendermode = string.Empty;
            // SWRENDERMODE is read from the ini named by the IBWINIDRIVEINI resource in the common
            // folder. Only the exact value "1" switches the whole process to software rendering,
            // and that value is written back.
            util.ReadUserProfile(GlobalVariables.sAppPath + ibcommon + "\\", ibwindowsini, ibacktutype, "SWRENDERMODE", ref ibprofileswrendermode);
            if (!string.IsNullOrEmpty(ibprofileswrendermode) && ibprofileswrendermode == "1")
            {
                util.WriteUserProfile(GlobalVariables.sAppPath + ibcommon + "\\", ibwindowsini, ibacktutype, "SWRENDERMODE", "1");
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }
            // Raises the Startup event after all the setup above.
            base.OnStartup(e);
            if (!string.IsNullOrEmpty(argsposition) && argsposition == "1")
            {
                // First argument "1" marks an installation run: it sets bIsInstallation, writes
                // the demo, install profile and date entries, clears the two disk image entries
                // under the log path, and turns on the visual cues.
                ViewModels.ViewModelServices.ViewModelService.Instance.bIsInstallation = true;
                util.WriteUserProfile(GlobalVariables.sAppPath + ibcommon + "\\", ibwindowsini, ibacktutype, "ShowLocalBkpDemo", "1");
                util.WriteUserProfile(GlobalVariables.sAppPath + ibcommon + "\\", ibwindowsini, ibacktutype, "Install", IDComponent.Utility.Util.StripSpecialChars(GlobalVariables.sprofilename));
                util.WriteUserProfile(GlobalVariables.sAppPath + ibcommon + "\\", ibwindowsini, ibacktutype, "INSTALLEDDATE", util.FormatDate());
                util.WriteUserProfile(GlobalVariables.sLogPath + ibcommon + "\\", ibwindowsini, ibacktutype, "DiskImageOpType", string.Empty);
                util.WriteUserProfile(GlobalVariables.sLogPath + ibcommon + "\\", ibwindowsini, ibacktutype, "DiskImageRestoreImagePath", string.Empty);
                ViewModels.ViewModelServices.ViewModelService.Instance.IsVisualCueVisibilityAllowed = true;
                ViewModels.ViewModelServices.ViewModelService.Instance.IsBackUpVisualCueVisible = true;
                ViewModels.ViewModelServices.ViewModelService.Instance.IsRestoreVisualCueVisible = true;
            }
            // Because StartupUri is set before this method returns, WPF opens the shell
            // afterwards; the early returns above leave it unset, so no shell opens on those
            // paths.
            this.StartupUri = new System.Uri("Views/Shell.xaml", System.UriKind.Relative);

            CheckWritePermissions(util);

            // The first argument is compared lowercased, so "Settings" and "settings" take the
            // same branch; "login" sets IsDisconnect.
            if (CommandLineArgs != null && CommandLineArgs.Length > 0)
            {
                if (!string.IsNullOrEmpty(CommandLineArgs[0].ToString()) && CommandLineArgs[0].ToString().ToLowerInvariant().Equals("settings"))
                {
                    ViewModels.ViewModelServices.ViewModelService.Instance.IsSettingsLaunchedFromTray = true;
                }
                else if (!string.IsNullOrEmpty(CommandLineArgs[0].ToString()) && CommandLineArgs[0].ToString().ToLowerInvariant().Equals("scheduler"))
                {
                    ViewModels.ViewModelServices.ViewModelService.Instance.IsSchedulerLaunchedFromTray = true;
                }
                else if (!string.IsNullOrEmpty(CommandLineArgs[0].ToString()) && CommandLineArgs[0].ToString().ToLowerInvariant().Equals("login"))
                {
                    ViewModels.ViewModelServices.ViewModelService.Instance.IsDisconnect = true;
                }
                else if (!string.IsNullOrEmpty(CommandLineArgs[0].ToString()) && CommandLineArgs[0].ToString().ToLowerInvariant().StartsWith("activitylog"))
                {
                    ViewModels.ViewModelServices.ViewModelService.Instance.IsSchedulerLaunchedFromTray = true;
                    // The rest of the original argument becomes the backup set name:
                    // "ActivityLogDaily" gives "Daily", and a bare "activitylog" gives an empty
                    // name.
                    ViewModels.ViewModelServices.ViewModelService.Instance.ActivityLogsSelectedBackupsetName = CommandLineArgs[0].ToString().Substring("activitylog".Length);
                }
            }
        }

        /// <summary>
        /// Applications the dispatcher_ thread exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Threading.DispatcherUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        void ApplicationDispatcher_ThreadException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Setting Handled after logging keeps the dispatcher running instead of ending the
                // application; a failing log write is ignored.
                IDComponent.TCP.TCPServer.WriteLog("Main_UI dispatcher unhandled thread exception " + e.Exception.ToString() + Environment.NewLine);
                e.Handled = true;
            }
            catch { }
        }

        /// <summary>
        /// For each listed app data subfolder without write permission, it sends a priority grant
        /// request and traces the folder, then does the same for AutoPause.ini under the common
        /// folder. When the profile name equals Environment.UserName, that folder is checked twice.
        /// Any exception is logged and stops the remaining checks.
        /// </summary>
        private void CheckWritePermissions(IDComponent.Utility.Util util)
        {
            try
            {
                string profilename = Util.GetCurrentProfilename();
                if (string.IsNullOrEmpty(profilename))
                {
                    util.WriteTrace("User profile name is empty, using Environment.UserName");
                    // An empty profile name falls back to the user name, so the profile folder and
                    // its Session path are still checked.
                    profilename = Environment.UserName;
                }

                string[] foldersToCheck = new[]
                {
                    profilename,
                    Environment.UserName,
                    "IDLOGTEMP",
                    "LOGTEMP",
                    "evs_temp",
                    "SER",
                    "Local",
                    "BackupTemp_Sch",
                    "IDTEMP",
                    "EFSTEMP",
                    "EFSTEMP_RESTORE",
                    "EFSTEMP_ContextMenu",
                    Path.Combine(util.IBCOMMON, profilename, "Session")
                };

                foreach (var folder in foldersToCheck)
                {
                    if (!IDComponent.Utility.Util.HasWritePermission(Path.Combine(IDComponent.Utility.Util.GetAppDataPath(), folder)))
                    {
                        FileWriterPipeClient.Instance.PrioritySend(new FileWriterMessage { FolderPath = Path.Combine(IDComponent.Utility.Util.GetAppDataPath(), folder), Command = FileWriterCommand.GrantPermissionForCustomerFolder });
                        util.Write_Trace("Checked permissions to " + folder);
                    }
                }
                string autoPausePath = Path.Combine(IDComponent.Utility.Util.GetAppDataPath(), util.IBCOMMON, "AutoPause.ini");
                if (!IDComponent.Utility.Util.HasWritePermissionToFile(autoPausePath))
                {
                    FileWriterPipeClient.Instance.PrioritySend(new FileWriterMessage { FilePath = autoPausePath, Command = FileWriterCommand.GrantPermissionForCustomerFolder });
                    util.Write_Trace("Checked permissions to " + autoPausePath);
                }
            }
            catch (Exception ex)
            {
                util.WriteTrace("Exception while granting permission: " + ex.ToString());
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // This handler only logs; it does not prevent the process from terminating.
                IDComponent.TCP.TCPServer.WriteLog("Main_UI unhandled exception " + e.ExceptionObject.ToString() + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>
        /// Startup stops when this flag file exists in the common application data folder.
        /// </summary>
        private static bool IsUninstalling()
        {
            string flagPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "BriveDor",
                "BriveDor_Uninstalling.flag");
            return File.Exists(flagPath);
        }
    }
    /// <summary>
    /// Adding WS_EX_DLGMODALFRAME to the extended style and then calling SetWindowPos with
    /// SWP_FRAMECHANGED makes Windows redraw the frame without the title-bar icon; the other flags
    /// keep size, position and z-order.
    /// </summary>
    public static class IconHelper
    {
        const int GWL_EXSTYLE = -20;
        const int WS_EX_DLGMODALFRAME = 1;

        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_FRAMECHANGED = 0x0020;

        const uint WM_SETICON = 0x0080;

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
            int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hwnd, uint msg,
            IntPtr wParam, IntPtr lParam);

        public static void RemoveIcon(Window window)
        {
            // The handle is zero until the window's source is created, so call this after
            // SourceInitialized or later.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // Existing extended style bits are kept by OR-ing in the new flag.
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_DLGMODALFRAME);

            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
