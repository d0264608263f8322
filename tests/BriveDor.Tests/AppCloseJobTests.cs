/*
 * Simulates closing the main window during this profile's backup by calling the app's internal
 * ApplicationClose through reflection. A listener on the service's TCP server records every
 * TCPCommand as its command and contents. ApplicationExit must allow the close, and
 * ApplicationCloseFunc must then send a tray notification about the running backup plus a resource
 * release for the main UI. A profile marker written beforehand must still be present afterwards.
 * The finally block unhooks the listener and clears the backup-running flags.
 */
extern alias app;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Xunit;
using AppService = app::BriveDor.ViewModels.ViewModelServices.ViewModelService;

namespace BriveDor.Tests
{
    /// <summary>
    /// Closing the main window while this profile's backup runs (Shell.MainShell_Closing:
    /// ApplicationClose.ApplicationExit, then ApplicationCloseFunc; the class is internal to the
    /// app). The backup runs in the service: the close asks nothing, leaves it running and tells
    /// the tray through the service; the app's settings stay.
    /// </summary>
    public class AppCloseJobTests
    {
        [Fact]
        public void ClosingWhileABackupRunsTellsTheTrayAndKeepsTheSettings()
        {
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            var atService = new List<string>();
            // The listener runs on the TCP side, so the list is locked both when a message is
            // added and when the test reads it.
            MessageReceivedEventHandler listen = (s, m) => { if (m is TCPCommand c) lock (atService) atService.Add(c.Command + " " + c.Contents); };
            TCPIP.Instance.MessageReceived += listen;
            // Marks a backup as running for the current profile, the state in which the close
            // hands the job to the service.
            AppService.Instance.IsBackupInProgress = true;
            AppService.Instance.Bckuprunningforprofile = Util.GetCurrentProfilename();
            Util util = new Util();
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "CloseMarker", "kept");
            try
            {
                Type close = AIBackupJobTests.App.GetType("BriveDor.ViewModels.Utility.ApplicationClose");
                object closing = Activator.CreateInstance(close);
                Assert.True((bool)close.GetMethod("ApplicationExit").Invoke(closing, null));
                close.GetMethod("ApplicationCloseFunc").Invoke(closing, null);
                // Waits up to 100 × 50 ms, about 5 seconds, until at least two messages arrive.
                // Any extra messages are still searched by Contains.
                for (int i = 0; i < 100 && atService.Count < 2; i++)
                    Thread.Sleep(50);

                lock (atService)
                {
                    Assert.Contains(Commands.CLOSE_UI_NOTIFICATIONS + " MSG_BCKUPRESTRUNNING:" + LocalizationUtility.GetLocalizedMessage("MSG_BKP"), atService);
                    Assert.Contains(Commands.RELEASE_RESOURCE + " MAINUI", atService);
                }
                string kept = string.Empty;
                util.ReadUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "CloseMarker", ref kept);
                Assert.Equal("kept", kept);
            }
            finally
            {
                TCPIP.Instance.MessageReceived -= listen;
                AppService.Instance.IsBackupInProgress = false;
                AppService.Instance.Bckuprunningforprofile = string.Empty;
            }
        }
    }
}
