using System;
using IDComponent.TCP;

namespace LorsaRel.ViewModels.TCP
{
    /// <summary>
    /// The tray's side of the service connection: sends through the shared TCP client and hands the
    /// service's messages on as typed events (progress, pause, stop, job result, server stopped).
    /// </summary>
    public class TCPTrayClientOperations
    {
        public delegate void ServerStoppedScheduleJobsEventHandler();

        private static readonly Lazy<TCPTrayClientOperations> instance = new Lazy<TCPTrayClientOperations>(() => new TCPTrayClientOperations());

        public static TCPTrayClientOperations Instance { get { return instance.Value; } }

        public event EventHandler<ProgressResponse> BackupProgressResponseReceived;
        public event EventHandler<bool> PauseCommandReceived;
        public event Action StopCommandReceived;
        public event EventHandler<BackupRestoreResult> BackupCompletedMessageReceived;
        public event ServerStoppedScheduleJobsEventHandler ServerStoppedScheduleJobsEvent;

        private TCPTrayClientOperations()
        {
            TCPClientWrapper.Instance.MessageReceived += OnMessageReceived;
            TCPClientWrapper.Instance.ServerStopped += (s, e) => ServerStoppedScheduleJobsEvent?.Invoke();
        }

        public void SendMessage(TCPMessage message)
        {
            TCPClientWrapper.Instance.SendMessage(message);
        }

        /// <summary>Routes one message of the service to the event of its kind; "1" in a pause command means paused.</summary>
        internal void OnMessageReceived(object sender, TCPMessage message)
        {
            if (message is ProgressResponse progress)
                BackupProgressResponseReceived?.Invoke(this, progress);
            else if (message is PauseCommand pause)
                PauseCommandReceived?.Invoke(this, pause.Contents == "1");
            else if (message is BkpRestStopCommand)
                StopCommandReceived?.Invoke();
            else if (message is BackupRestoreResult result)
                BackupCompletedMessageReceived?.Invoke(this, result);
        }
    }
}
