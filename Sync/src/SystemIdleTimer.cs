using System;
using System.Threading;

namespace Sync
{
    /// <summary>
    /// Raises OnEnterIdleState when no mouse or keyboard input came for MaxIdleTime seconds and
    /// OnExitIdleState when input comes again.
    /// </summary>
    internal class SystemIdleTimer : IDisposable
    {
        public delegate void OnEnterIdleStateEventHandler(object sender, IdleEventArgs e);
        public delegate void OnExitIdleStateEventHandler(object sender, IdleEventArgs e);

        public event OnEnterIdleStateEventHandler OnEnterIdleState;
        public event OnExitIdleStateEventHandler OnExitIdleState;

        /// <summary>
        /// Seconds without input after which the user counts as idle.
        /// </summary>
        public uint MaxIdleTime { get; set; }

        public bool IsIdle { get; private set; }

        private Timer timer;

        public void Start()
        {
            if (MaxIdleTime == 0)
                throw new InvalidOperationException("MaxIdleTime must be set before Start");
            timer = new Timer(delegate { Check(); }, null, 1000, 1000);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            IsIdle = false;
        }

        /// <summary>
        /// Compares the time since the last input with MaxIdleTime and raises the matching event
        /// on a change of state.
        /// </summary>
        internal void Check()
        {
            uint idleMs;
            try
            {
                idleMs = Win32Wrapper.GetIdle();
            }
            catch (Exception)
            {
                // no input information on this system: the user counts as active
                idleMs = 0;
            }
            bool idle = idleMs >= MaxIdleTime * 1000;
            if (idle == IsIdle)
                return;
            IsIdle = idle;
            var args = new IdleEventArgs(DateTime.Now);
            if (idle)
                OnEnterIdleState?.Invoke(this, args);
            else
                OnExitIdleState?.Invoke(this, args);
        }

        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
