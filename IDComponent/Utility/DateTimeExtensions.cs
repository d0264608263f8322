using System;
using System.Globalization;

namespace IDComponent.Utility
{
    /// <summary>Date text in the one form the INI files keep and DateTime.TryParse reads back.</summary>
    public static class DateTimeExtensions
    {
        public static string ToFormattedString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
