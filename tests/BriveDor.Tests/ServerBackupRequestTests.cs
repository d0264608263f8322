/*
 * Checks what each server tab's Backup Now sends to the service by capturing the
 * ApplicationCommand at the TCP server instead of running it. Capture installs a processor that
 * stores the command and answers with a BackupRestoreResult. It then polls until the command
 * arrives and always removes the processor. The tests parse the command line with
 * CommandBuilder.Parse and check the set name, local flag and destination, and the contents of the
 * set file it names.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using BriveDor.ViewModels.ServerBackup.System_State;
using IDComponent;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    public class ServerBackupRequestTests
    {
        /// <summary>The command sendRequest makes reach the service's TCP server (on a free port, as the TCP tests start it).</summary>
        internal static ApplicationCommand Capture(Func<bool> sendRequest)
        {
            // Ensures the TCP server started by TCPClientOperationsTests is running before the
            // processor is set.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            ApplicationCommand atService = null;
            TCPIP.Instance.ApplicationCommandProcessor = (profile, command) =>
            {
                atService = command;
                // Each captured command is answered with a result carrying that command's own user
                // name.
                return new BackupRestoreResult(false, string.Empty, string.Empty, "Backup", false, false, command.UserName, false);
            };
            try
            {
                Assert.True(sendRequest());
                // Polls up to 100 times at 50 ms, about five seconds, because the command arrives
                // on the server's thread.
                for (int i = 0; i < 100 && atService == null; i++)
                    Thread.Sleep(50);
                Assert.NotNull(atService);
                return atService;
            }
            finally
            {
                // Cleared in finally so a failed send leaves no capturing processor on the shared
                // TCPIP instance.
                TCPIP.Instance.ApplicationCommandProcessor = null;
            }
        }

        [Fact]
        public void SystemStateBackupReachesServiceWithItsSet()
        {
            ApplicationCommand command = Capture(() => SystemStateViewModel.Instance.BackupNow());

            Assert.Equal(ApplicationCommands.StartBackupSet, command.Command);
            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            Assert.Equal("SystemState", sp.sBksetName);
            Assert.False(sp.bIsLocalBackup);
            // The set file named in the command line is read from disk and must mention the set.
            Assert.Contains("SystemState", File.ReadAllText(Util.FixPath(sp.sBksetFile)));
            // The set's type is also looked up through Util for the command's user.
            Assert.Equal(BackupSetType.SystemState, new Util().GetBackupsetType("SystemState", sp.sUsername));
        }

        [Fact]
        public void Office365TabListsTheServicesMailboxesAndSendsTheTickedOne()
        {
            var office = new BriveDor.ViewModels.ServerBackup.Office365.Office365BackupViewModel();
            // Feeds a mailbox-list answer from the service straight into the handler, listing two
            // mailboxes.
            office.OnServiceMessage(null, new AdvanceBackupResponse(AdvanceCommands.GetOffice365MailBoxList, true, new System.Collections.Generic.List<string> { "a@contoso.test", "b@contoso.test" }));
            Assert.Equal(2, office.Office365MailBoxes.Count);
            // With no mailbox ticked, BackupNow refuses, so nothing is captured.
            Assert.False(office.BackupNow());

            office.Office365MailBoxes[1].IsSelected = true;
            GlobalType.StructParams sp = CommandBuilder.Parse(Capture(() => office.BackupNow()).CommandLine);
            Assert.Equal(Constants.OFFICE365_BKPSET, sp.sBksetName);
            Assert.Equal(BackupSetType.Office365, new Util().GetBackupsetType(sp.sBksetName, sp.sUsername));
            // Only the ticked second mailbox needs to appear in the set file.
            Assert.Contains("b@contoso.test", File.ReadAllText(Util.FixPath(sp.sBksetFile)));
        }

        [Fact]
        public void EntireMachineLocalBackupNeedsADriveAndGoesToIt()
        {
            var selection = new OnlineLocalCloudDriveSelectionViewModel(null);
            var machine = new EntireMCBackupViewModel(selection);
            // Connects the selection's events to the machine tab, so the property changes below
            // reach it.
            selection.LocalCloudDriveChecked += machine.ConfigureLocalCloudDriveControls;
            selection.BackupLocationChanged += machine.BackupLocationChanged;

            selection.IsLocalCloudBackup = true;
            // A local backup with no destination yet is refused.
            Assert.False(machine.BackupNow());

            selection.LocalBackupDestination = @"E:\";
            ApplicationCommand command = Capture(() => machine.BackupNow());

            GlobalType.StructParams sp = CommandBuilder.Parse(command.CommandLine);
            Assert.Equal("MachineBackup", sp.sBksetName);
            Assert.Equal(@"E:\", sp.sDestination);
            Assert.True(sp.bIsLocalBackup);
            // Besides the parsed line, the command carries the set name in its own property.
            Assert.Equal("MachineBackup", command.BackupSetName);
        }
    }
}
