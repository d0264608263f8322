/*
 * Holds six independent boolean lock flags as plain auto-properties with no checks; a new instance
 * starts with every flag false until a caller sets it.
 */
namespace UserControls
{
    using IDComponent;

    public class SchLockSettings
    {
        public bool IsTimeLocked
        {
            get;
            set;
        }

        public bool IsDaysLocked
        {
            get;
            set;
        }

        public bool IsCutoffTimeLocked
        {
            get;
            set;
        }

        public bool IsEMailNotificationLocked
        {
            get;
            set;
        }

        public bool IsNotifyMeOnDesktopLocked
        {
            get;
            set;
        }

        public bool IsStartMissedSchBkpLocked
        {
            get;
            set;
        }
    }
}
