/*
 * Tests the backup tray end to end over loopback TCP. A shared fixture starts the service's TCP
 * server on a free port, then builds the tray form on its own STA thread with a message loop, so
 * the tray's client connects to that server. Tests call the tray's private handlers by reflection
 * on the UI thread, then check what reaches the server through TCPIP.Instance.MessageReceived or
 * what the tray left in its cached settings, forms and profile files. The quota tests do not use
 * the fixture; each builds its own temporary folder and environment variables.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BackupTray;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;
using static Poll;

namespace BackupTray.Tests
{
    /// <summary>
    /// The service's TCP server on a free port of this machine, and the tray form built and run on
    /// its own UI thread (as Program.Main runs it), so the tray's TCP client connects to the server.
    /// Started as "mini": hidden, with the window of all scheduled jobs open.
    /// </summary>
    public class TrayFixture : IDisposable
    {
        /// <summary>
        /// Assigned on the UI thread; the constructor returns only after the ready event fires, so
        /// tests never see it null.
        /// </summary>
        public Preferences Tray;
        private readonly Thread ui;

        public TrayFixture()
        {
            // The port is set before Start so that the server started next listens on this free
            // port.
            TCPServer.Port = Loopback.FreePort();
            TCPIP.Instance.Start();
            ManualResetEvent ready = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Tray = new Preferences("mini", new Mutex(true));
                // Reading Handle forces the window handle to be created; Control.Invoke and
                // BeginInvoke from the test thread need it.
                IntPtr handle = Tray.Handle;
                // Signalled only after the handle exists, so the constructor returns once Tray can
                // accept Invoke.
                ready.Set();
                // Runs without a main form, so hiding the tray does not end the loop; only
                // ExitThread in Dispose does.
                Application.Run();
            });
            // WinForms controls need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the test process alive if the loop is still running.
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
        }

        /// <summary>
        /// Runs f synchronously on the UI thread and casts its result; an exception thrown by f
        /// surfaces in the caller.
        /// </summary>
        public T Ui<T>(Func<T> f) { return (T)Tray.Invoke(f); }

        public object Field(object owner, string name)
        {
            // Reads an instance field of the runtime type on the calling thread; for an unknown
            // name GetField returns null and the GetValue call throws.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        public void Call(object owner, string name, params object[] args)
        {
            // Only non-public instance methods are searched; the call runs on the UI thread and
            // its return value is dropped.
            Ui<object>(() => owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args));
        }

        public void Dispose()
        {
            // ExitThread must run on the UI thread to end its loop, and BeginInvoke queues it
            // there without blocking Dispose.
            Tray.BeginInvoke(new MethodInvoker(Application.ExitThread));
        }
    }

    public class TrayTests : IClassFixture<TrayFixture>
    {
        private readonly TrayFixture fx;

        public TrayTests(TrayFixture fx) { this.fx = fx; }

        /// <summary>
        /// The handler is attached before act runs, so a reply sent during act is not missed. It
        /// keeps the latest matching message, and Await polls until one arrives or gives up with
        /// null. The finally block detaches it so handlers do not pile up across tests.
        /// </summary>
        private T Received<T>(Action act, Func<T, bool> match) where T : TCPMessage
        {
            T received = null;
            MessageReceivedEventHandler handler = (s, m) => { if (m is T t && match(t)) received = t; };
            TCPIP.Instance.MessageReceived += handler;
            try
            {
                act();
                return Await(() => received);
            }
            finally
            {
                TCPIP.Instance.MessageReceived -= handler;
            }
        }

        [Fact]
        public void TrayMenuDisablesThenEnablesTheSchedulersAtTheService()
        {
            // Until the tray's client is connected, a click has nowhere to send its command.
            Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
            TCPCommand first = Received<TCPCommand>(() => fx.Call(fx.Tray, "mnuDisableBackupSch_Click", null, EventArgs.Empty), c => c.Command == Commands.SCHEDULER_DEACTIVATION);
            Assert.NotNull(first);
            // The menu item toggles: a second click sends another deactivation command, and its
            // Contents must differ from the first.
            TCPCommand second = Received<TCPCommand>(() => fx.Call(fx.Tray, "mnuDisableBackupSch_Click", null, EventArgs.Empty), c => c.Command == Commands.SCHEDULER_DEACTIVATION);
            Assert.NotNull(second);
            Assert.NotEqual(first.Contents, second.Contents);
            Assert.False(second.IsProfileSpecific);
            var cached = (System.Collections.Generic.Dictionary<string, string>)fx.Field(fx.Tray, "IniParams");
            // The cached DisableAllSchdulers value must equal what the last click sent.
            Assert.Equal(second.Contents, cached["DisableAllSchdulers"]);
        }

        [Fact]
        public void MiniStartOpensTheSchedulerWindowWhichSettles()
        {
            ManageScheduler window = (ManageScheduler)fx.Field(fx.Tray, "frm_ManageSch");
            Assert.True(fx.Ui(() => window.Visible));
            int resizes = 0;
            // The counter is incremented on the UI thread and read back through Ui, so each access
            // stays on one thread.
            fx.Ui(() => { window.ManageSch.Resize += (s, e) => resizes++; return 0; });
            // Any Resize event within this half second counts as the window not having settled.
            Thread.Sleep(500);
            Assert.Equal(0, fx.Ui(() => resizes));
        }

        [Fact]
        public void ProgressFromTheServiceShowsInTheProgressFormWhichPausesTheJob()
        {
            Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
            // The tray announces itself to the server; the sleep gives the server time to handle
            // this before progress is sent.
            TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.TrayCommand, "TRAY"));
            Thread.Sleep(300);
            frmbkpProgress progress = (frmbkpProgress)fx.Field(fx.Tray, "frmProgress");
            UserControls.ProgressBar bar = (UserControls.ProgressBar)fx.Field(progress, "progressBarBkp");
            // The tray should show the totpers value of 40 as the bar value and "40%". The pause
            // command checked below should carry the "1" before "::" as its Contents and "bob" as
            // its UserName.
            TCPIP.Instance.SendMessage(new ProgressResponse("", "1::<item desc=\"Backup\" fname=\"a.txt\" size=\"5\" totpers=\"40\" telapse=\"00:00:05\" tleft=\"00:00:10\" cumsize=\"2\" totrfsize=\"5\" trfrate=\"1 KB/s\"/>", OpType.BkpScheduled, "bob", ""));
            // Polled because the message arrives asynchronously and the bar is updated on the UI
            // thread.
            Assert.NotNull(Await(() => fx.Ui(() => bar.Value) == 40 ? "shown" : null));
            Assert.Equal("40%", fx.Ui(() => ((Label)fx.Field(progress, "lblProgPerc")).Text));

            PauseCommand pause = Received<PauseCommand>(() => fx.Call(progress, "pictBkpPauseRes_Click", null, EventArgs.Empty), p => p.Pausetype == PauseType.PC_Bkp_Rest_Pause);
            Assert.NotNull(pause);
            Assert.Equal("1", pause.Contents);
            Assert.Equal("bob", pause.UserName);
        }

        [Fact]
        public void ScheduledJobOfTheServiceEndsTheTraysProgress()
        {
            // The folder name is unique for each run. appPath ends with a separator because paths
            // are built onto it by concatenation.
            string root = Path.Combine(Path.GetTempPath(), "tray-sch-" + Guid.NewGuid().ToString("N")), appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            string userDir = Path.Combine(appPath, "IBCOMMON", "schuser");
            Directory.CreateDirectory(userDir);
            File.WriteAllText(Path.Combine(userDir, "schuser.txt"), "secret", System.Text.Encoding.Unicode);
            File.WriteAllText(Path.Combine(root, "a.txt"), "one");
            // Daily.txt holds the path of a.txt, under the set name Daily that is scheduled below.
            File.WriteAllText(Path.Combine(userDir, "Daily.txt"), Path.Combine(root, "a.txt"));
            IDComponent.Scheduler.SchBackup sch = new IDComponent.Scheduler.SchBackup(appPath, AppDomain.CurrentDomain.BaseDirectory);
            // An IMMEDIATE schedule is due at once, which is why LoadSchData must return true.
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = "Daily", ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE }, "schuser", false, false, false);
            GlobalType.Scheduledval due = new GlobalType.Scheduledval();
            int status = 0;
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));
            Assert.NotNull(Await(() => TCPClientWrapper.Instance.IsConnected ? "up" : null));
            frmbkpProgress progress = (frmbkpProgress)fx.Field(fx.Tray, "frmProgress");
            // The progress form is shown first, so the test can see the job's end hide it.
            fx.Call(fx.Tray, "ShowSchProgress");

            sch.ExecuteSchBackup("Service", "", "backup", 100, false);
            var cached = (System.Collections.Generic.Dictionary<string, string>)fx.Field(fx.Tray, "IniParams");
            // Both conditions must hold together: the progress form is hidden and SCHJOBSTARTED is
            // back to "0".
            Assert.NotNull(Await(() => !fx.Ui(() => progress.Visible) && cached["SCHJOBSTARTED"] == "0" ? "ended" : null));
            // the job's end record brings its summary notice, not the tray's one-day timer
            DesktopNotify notice = (DesktopNotify)fx.Field(fx.Tray, "frmNotifyBackupStatus");
            Assert.NotNull(Await(() => fx.Ui(() => notice.Visible) ? "shown" : null));
            // An IOException is ignored so that a file still locked does not fail a test that
            // passed.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void ProxyPanelSavesAManualProxy()
        {
            Util util = new Util(Util.GetLocalPath(), string.Empty);
            // The test reads back the same ini path that the tray builds from its own fields.
            string localPath = (string)fx.Field(fx.Tray, "LOCALPATH"), common = (string)fx.Field(fx.Tray, "IBCOMMON"), ini = (string)fx.Field(fx.Tray, "IBWINIDRIVEINI");
            fx.Ui(() =>
            {
                ((RadioButton)fx.Field(fx.Tray, "rbManual")).Checked = true;
                ((TextBox)fx.Field(fx.Tray, "txtProxyServer")).Text = "proxy.test";
                ((TextBox)fx.Field(fx.Tray, "txtProxyPort")).Text = "3128";
                // Ui needs a Func, so the lambda returns a dummy 0.
                return 0;
            });
            fx.Call(fx.Tray, "btnProxyOk_Click", null, EventArgs.Empty);
            string type = "", name = "", port = "";
            util.ReadUserProfile(localPath + common + "\\", ini, "Proxy", "ProxyType", ref type);
            util.ReadUserProfile(localPath + common + "\\", ini, "Proxy", "ProxyName", ref name);
            util.ReadUserProfile(localPath + common + "\\", ini, "Proxy", "ProxyPort", ref port);
            // The three values are read back from the Proxy section after the OK click saved the
            // manual settings.
            Assert.Equal(new[] { "Manual", "proxy.test", "3128" }, new[] { type, name, port });
            // the tray's settings live in the user's app data: back to no proxy
            fx.Ui(() => { ((RadioButton)fx.Field(fx.Tray, "rbNoProxy")).Checked = true; return 0; });
            fx.Call(fx.Tray, "btnProxyOk_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void ProxyPortRefusesLettersAsTyped()
        {
            KeyPressEventArgs letter = new KeyPressEventArgs('x'), digit = new KeyPressEventArgs('8');
            // The handler is called directly; Handled set to true means the keystroke is dropped.
            fx.Call(fx.Tray, "txtProxyPort_KeyPress", null, letter);
            fx.Call(fx.Tray, "txtProxyPort_KeyPress", null, digit);
            Assert.True(letter.Handled);
            Assert.False(digit.Handled);
        }
    }

    /// <summary>The quota through the engine stand-in, on an account of a test folder.</summary>
    public class QuotaTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "tray-quota-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void QuotaRefreshedTwiceIsWhatTheEngineReportsForTheAccount()
        {
            string appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
            string exePath = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            Environment.SetEnvironmentVariable("IDEVSUTIL_TOTAL_QUOTA", "5000");
            Directory.CreateDirectory(Path.Combine(root, "account", "quser", "data", "docs"));
            File.WriteAllText(Path.Combine(root, "account", "quser", "data", "docs", "a.txt"), "1234567");
            Util util = new Util(appPath, exePath);
            // The user's password is stored encrypted in a UTF-8 file under IBCOMMON\quser.
            util.WriteintoUTF8file(appPath + "IBCOMMON\\quser\\", "quser.txt", Util.EncryptPwd("secret"), true);

            // the first refresh asks the engine's quota file, the next within 5 minutes (but not
            // within the same second, which counts as no stamp) its quota
            new BackupTray.Forms.EVSGetTrayQuota("quser", appPath, exePath).cont_GetQuota(true);
            Thread.Sleep(1100);
            new BackupTray.Forms.EVSGetTrayQuota("quser", appPath, exePath).cont_GetQuota(true);

            string used = "", total = "";
            // USPACEBYTES should be "7", the byte length of "1234567" in a.txt, and TQUOTA "5000".
            // Both are read from the server ini in the section named by the ELMERAIDRIVE resource.
            util.ReadUserProfile(appPath + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\quser", IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "USPACEBYTES", ref used);
            util.ReadUserProfile(appPath + IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\quser", IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI"), IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE"), "TQUOTA", ref total);
            Assert.Equal(new[] { "7", "5000" }, new[] { used, total });
        }
    }
}
