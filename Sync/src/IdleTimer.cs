/*
 * Watches system-wide keyboard and mouse inactivity and, on each move into or out of idle, copies
 * the matching bandwidth value from the user's sync config file into a separate backup bandwidth
 * file. Start resolves the config path, sets a 120-second idle threshold on the SystemIdleTimer,
 * subscribes both handlers and starts the timer. Stop unsubscribes, stops and disposes the timer
 * and then nulls it, so an instance cannot be restarted. Win32Wrapper reports the milliseconds
 * since the last input by comparing the tick stored by GetLastInputInfo with the current tick
 * count.
 */
using System;
using System.Runtime.InteropServices;
namespace Sync
{
    // This class implements a system idle timer.
    // To utilize this timer, your application must call Start() when it is initialized.
    public class IdleTimeTracker
    {
        #region Variable declarations
        SystemIdleTimer idleTimeTracking = new SystemIdleTimer();
        string BriveDorUserId = "";
        string configFilePath = "";
        #endregion

        #region External methods
        public void Start(string BriveDorUserId)
        {
            // The config path is resolved once here and read by both handlers on every event, so
            // Start must run before any idle event can be handled.
            configFilePath = PathEngine.GetSyncConfigFullFilePath(BriveDorUserId);
            this.BriveDorUserId = BriveDorUserId;
            //Set the amount of idle time that has to elapse before the user is considered to be idle.
            //For example, a value of 30 sets that the user must be idle for 30 seconds. 
            //This is the only property of this object that must be set before calling the Start function.
            idleTimeTracking.MaxIdleTime = 120;

            //Attach these event handlers to respond to mouse and keyboard idle and resume events.
            idleTimeTracking.OnEnterIdleState += new SystemIdleTimer.OnEnterIdleStateEventHandler(IdleTimeTracking_OnEnterIdleState);
            // Subscribing before Start keeps the first transition from being raised with no
            // handler attached.
            idleTimeTracking.OnExitIdleState += new SystemIdleTimer.OnExitIdleStateEventHandler(IdleTimeTracking_OnExitIdleState);
            idleTimeTracking.Start();
        }

        public void Stop()
        {
            // Removal works with a fresh delegate because delegate equality compares the target
            // object and method, not the instance.
            idleTimeTracking.OnEnterIdleState -= new SystemIdleTimer.OnEnterIdleStateEventHandler(IdleTimeTracking_OnEnterIdleState);
            idleTimeTracking.OnExitIdleState -= new SystemIdleTimer.OnExitIdleStateEventHandler(IdleTimeTracking_OnExitIdleState);
            //Call this function only when the application is shutting down.
            idleTimeTracking.Stop();
            idleTimeTracking.Dispose();
            // Stop is final for this instance: Start does not recreate the timer field.
            idleTimeTracking = null;
        }
        #endregion

        #region Event Handler

        private void IdleTimeTracking_OnEnterIdleState(object sender, IdleEventArgs e)
        {
            // Overwrites the whole backup file with the idle-time bandwidth value, passing the
            // value the reader returns through unchanged.
            string bandWidthForSystemIdle = UserSettingsReaderWriter.GetConfigurationValue(configFilePath, ConfigurationKey.BandWidthForSystemIdle);
            System.IO.File.WriteAllText(PathEngine.GetBackupBandWidthFilePath(configFilePath), bandWidthForSystemIdle);
        }

        private void IdleTimeTracking_OnExitIdleState(object sender, IdleEventArgs e)
        {                
            string bandWidthForSystemInUse = UserSettingsReaderWriter.GetConfigurationValue(configFilePath, ConfigurationKey.BandWidthForSystemInUse);
            // Mirrors the idle handler with the in-use value, so the backup file always holds the
            // value for the most recent transition.
            System.IO.File.WriteAllText(PathEngine.GetBackupBandWidthFilePath(configFilePath), bandWidthForSystemInUse);
        }

        #endregion
    }

    /// <summary>
    /// Arguments passed to the 'OnEnterIdleState' and 'OnExitIdleState' events.
    /// </summary>
    class IdleEventArgs : EventArgs
    {
        /// <summary>
        /// The time when the event occurred.
        /// </summary>
        private DateTime m_EventTime;

        /// <summary>
        /// Gets the time when the event occurred.
        /// </summary>
        public DateTime EventTime { get { return m_EventTime; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeOfEvent">Time when the event occurred</param>
        public IdleEventArgs(DateTime timeOfEvent)
        {
            m_EventTime = timeOfEvent;
        }
    }

    class Win32Wrapper
    {
        [DllImport("User32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO lii);

        public static uint GetIdle()
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            // The native call requires cbSize to hold the struct size, which is 8 bytes for two
            // uint fields.
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            GetLastInputInfo(ref info);
            // The unchecked uint arithmetic stays correct across tick-count wraparound. For
            // example, a current tick of 5 after a wrap minus a dwTime of 4294967290 gives 11 ms.
            return unchecked((uint)Environment.TickCount - info.dwTime);
        }

        /// <summary>
        /// Field order matches the native LASTINPUTINFO layout, and C# structs are laid out
        /// sequentially by default for interop.
        /// </summary>
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }
    }
}
