/*
 * Singleton bridge between the shared TCP client wrapper and the view models: every message the
 * wrapper raises is matched by its runtime type and raised again as a typed event, and outgoing
 * messages go straight to the wrapper. Progress and completion messages are split into backup and
 * restore events by their operation type. Stats computed locally can also be pushed through the
 * same enumeration events, so listeners need not know where they came from.
 */
using System;
using IDComponent.TCP;

namespace BriveDor.ViewModels.TCP
{
    /// <summary>
    /// The main application's side of the service connection: sends messages to the service and
    /// turns the service's messages into typed events for the view models.
    /// </summary>
    public class TCPClientOperations
    {
        /// <summary>
        /// Lazy creation means the constructor, and with it the single subscription to the wrapper,
        /// runs once, on first use of Instance.
        /// </summary>
        private static readonly Lazy<TCPClientOperations> instance = new Lazy<TCPClientOperations>(() => new TCPClientOperations());

        private TCPClientOperations()
        {
            // Never unsubscribed; the singleton lives, and keeps receiving, for the whole process.
            TCPClientWrapper.Instance.MessageReceived += OnMessageReceived;
        }

        public static TCPClientOperations Instance => instance.Value;

        public event EventHandler<ProgressResponse> BackupProgressResponseReceived;
        public event EventHandler<ProgressResponse> RestoreProgressResponseReceived;
        public event EventHandler<BackupRestoreResult> BackupCompletedMessageReceived;
        public event EventHandler<BackupRestoreResult> RestoreCompletedMessageReceived;
        public event EventHandler<AdvanceBackupResponse> AdvanceBackupCommandMessageReceived;
        public event EventHandler<RemoteManagBkpsetCommand> BackupSetValueReceived;
        /// <summary>True when the running job was paused, false when it was resumed.</summary>
        public event EventHandler<bool> PauseCommandReceived;
        public event EventHandler<UpdateStatsToMainUIEventArgs> EnumerationStatsReceived;
        public event EventHandler<UpdateStatsToMainUIEventArgs> BackupsetStatsReceived;
        public event EventHandler<UpdateStatsToMainUIEventArgs> BackupSetEnumOperationStatusMessageReceived;

        public void SendMessage(TCPMessage message)
        {
            TCPClientWrapper.Instance.SendMessage(message);
        }

        /// <summary>Raises the enumeration events for stats worked out on this side.</summary>
        public void RaiseEnumerationStats(UpdateStatsToMainUIEventArgs stats)
        {
            EnumerationStatsReceived?.Invoke(this, stats);
            BackupsetStatsReceived?.Invoke(this, stats);
            if (stats.IsEnumCompleted)
                BackupSetEnumOperationStatusMessageReceived?.Invoke(this, stats);
        }

        private void OnMessageReceived(object sender, TCPMessage message)
        {
            // A message of any other type falls through the switch and is dropped without an
            // event.
            switch (message)
            {
                case ProgressResponse progress:
                    (progress.OpType == OpType.RestoreBrivedor ? RestoreProgressResponseReceived : BackupProgressResponseReceived)?.Invoke(this, progress);
                    break;
                case BackupRestoreResult result:
                    (IsRestore(result.OpType) ? RestoreCompletedMessageReceived : BackupCompletedMessageReceived)?.Invoke(this, result);
                    break;
                case AdvanceBackupResponse advance:
                    AdvanceBackupCommandMessageReceived?.Invoke(this, advance);
                    break;
                case RemoteManagBkpsetCommand backupSet:
                    BackupSetValueReceived?.Invoke(this, backupSet);
                    break;
                case PauseCommand pause:
                    // Only the contents "1" mean paused; anything else, null included, is passed
                    // on as false (resumed).
                    PauseCommandReceived?.Invoke(this, pause.Contents == "1");
                    break;
            }
        }

        /// <summary>
        /// Case-insensitive substring test on the string operation type: "ScheduledRestore" or
        /// "restore" give true, while null, empty or "Backup" give false, so results without a type
        /// count as backups.
        /// </summary>
        private static bool IsRestore(string opType)
        {
            return !string.IsNullOrEmpty(opType) && opType.IndexOf("Restore", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
