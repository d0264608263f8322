using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace LorsaRel.Views
{
    /// <summary>Icon of a balloon message of the tray icon.</summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>The balloon call of the tray's code, on H.NotifyIcon's TaskbarIcon (its ShowNotification).</summary>
    public static class TaskbarIconBalloon
    {
        public static void ShowBalloonTip(this TaskbarIcon icon, string title, string message, BalloonIcon symbol)
        {
            icon.ShowNotification(title, message, (NotificationIcon)System.Enum.Parse(typeof(NotificationIcon), symbol.ToString()));
        }
    }
}
