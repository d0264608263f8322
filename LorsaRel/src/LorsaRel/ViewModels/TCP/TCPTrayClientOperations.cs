using System;
using IDComponent.TCP;

namespace LorsaRel.ViewModels.TCP
{
    /// <summary>
    /// The tray's side of the service connection: sends messages to the service and turns the
    /// service's messages into typed events for the tray helpers.
    /// </summary>
    public class TCPTrayClientOperations
    {
        public delegate void ServerStoppedScheduleJobsEventHandler();

        private static readonly Lazy<TCPTrayClientOperations> instance = new Lazy<TCPTrayClientOperations>(() => new TCPTrayClientOperations());

        private TCPTrayClientOperations()
        {
            TCPClientWrapper.Instance.MessageReceived += OnMessageReceived;
            TCPClientWrapper.Instance.ServerStopped += (s, e) => ServerStoppedScheduleJobsEvent?.Invoke();
        }

        public static TCPTrayClientOperations Instance => instance.Value;

        public event EventHandler<ProgressResponse> BackupProgressResponseReceived;
        public event EventHandler<BackupRestoreResult> BackupCompletedMessageReceived;
        /// <summary>True when the running job was paused, false when it was resumed.</summary>
        public event EventHandler<bool> PauseCommandReceived;
        /// <summary>The running backup or restore was stopped.</summary>
        public event Action StopCommandReceived;
        /// <summary>The service went away; the tray stops the scheduled jobs it started.</summary>
        public event ServerStoppedScheduleJobsEventHandler ServerStoppedScheduleJobsEvent;

        public void SendMessage(TCPMessage message)
        {
            TCPClientWrapper.Instance.SendMessage(message);
        }

        private void OnMessageReceived(object sender, TCPMessage message)
        {
            switch (message)
            {
                case ProgressResponse progress when progress.OpType != OpType.RestoreBrivedor:
                    BackupProgressResponseReceived?.Invoke(this, progress);
                    break;
                case BackupRestoreResult result when string.IsNullOrEmpty(result.OpType) || result.OpType.IndexOf("Restore", StringComparison.OrdinalIgnoreCase) < 0:
                    BackupCompletedMessageReceived?.Invoke(this, result);
                    break;
                case PauseCommand pause:
                    PauseCommandReceived?.Invoke(this, pause.Contents == "1");
                    break;
                case BkpRestStopCommand _:
                    StopCommandReceived?.Invoke();
                    break;
            }
        }
    }
}
