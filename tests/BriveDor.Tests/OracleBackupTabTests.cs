using System.Collections.ObjectModel;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using BriveDor.ViewModels.Utility;
using IDComponent.TCP;
using IDComponent.Utility;
using OracleLib.Models;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The Oracle backup tab (OracleServerViewModel) showing the service's progress of an Oracle
    /// backup: the dump into the local folder is the first half of the bar, the upload of the
    /// IDORACLEBkset set the second half, and the scheduled backup's end hides the progress; the
    /// restore tab (OracleServerRestoreViewModel) holds Restore Now back while that progress shows.
    /// Listing the database, saving the set and restoring read the sign-in from
    /// OracleServerLoginWindowViewModel, whose WPF field keeps it from loading under Mono.
    /// </summary>
    public class OracleBackupTabTests
    {
        private const string Dump = "13::<p OracleProgress desc=\"\" totpers=\"40\" telapse=\"00:00:05\" tleft=\"00:00:10\" completedfiles=\"1\" remainingfiles=\"1\" cumsize=\"100\" totrfsize=\"200\"/>";

        [Fact]
        public void DumpThenUploadFillTheBarAndTheEndHidesIt()
        {
            CurrentUserData.Username = "oracle-user";
            Util util = new Util();
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "ExchangeCurrBackupSetName", "IDORACLEBkset(HOST_DB)");
            OracleServerViewModel tab = new OracleServerViewModel();

            tab.Instance_MessageReceived(null, new ProgressResponse(string.Empty, Dump, OpType.ArchiveBackup, "oracle-user", string.Empty));
            Assert.True(tab.IsProgressTabVisible);
            Assert.Equal("20%", tab.OracleBackupProgressInstance.ProgressPercent);

            tab.Instance_MessageReceived(null, new ProgressResponse(string.Empty, "1::<p desc=\"\" fname=\"ORCL.bkp\" type=\"\" size=\"200\" cumsize=\"100\" totrfsize=\"200\" trfrate=\"10\" totpers=\"60\" telapse=\"00:00:20\" tleft=\"00:00:10\" backedupFilesCount=\"1\" remainingFilesCount=\"1\" bkpSetName=\"IDORACLEBkset(HOST_DB)\" username=\"oracle-user\"/>",
                OpType.Backup, "oracle-user", string.Empty));
            Assert.Equal("80%", tab.OracleBackupProgressInstance.ProgressPercent);

            tab.Instance_MessageReceived(null, new BackupRestoreResult(true, string.Empty, string.Empty, OpType.Backup.ToString(), true, false, "oracle-user", false));
            Assert.False(tab.IsProgressTabVisible);
        }

        [Fact]
        public void RestoreNowWaitsWhileAnOracleBackupRuns()
        {
            CurrentUserData.Username = "oracle-user";
            OracleServerRestoreViewModel restore = new OracleServerRestoreViewModel();
            restore.OracleServerBackupSetFolder = "/backups/OracleBackup";
            restore.OracleRestoreDatabases = new ObservableCollection<OracleRestoreDatabaseDetail> { new OracleRestoreDatabaseDetail { Name = "ORCL" } };
            restore.IsRestoreNowButtonEnabled = true;
            Assert.True(restore.OracleServerRestoreNowCommand.CanExecute(null));

            restore.OracleServerVM.Instance_MessageReceived(null, new ProgressResponse(string.Empty, Dump, OpType.ArchiveBackup, "oracle-user", string.Empty));
            Assert.False(restore.OracleServerRestoreNowCommand.CanExecute(null));
            restore.OracleServerVM.Instance_MessageReceived(null, new BackupRestoreResult(true, string.Empty, string.Empty, OpType.Backup.ToString(), true, false, "oracle-user", false));
        }
    }
}
