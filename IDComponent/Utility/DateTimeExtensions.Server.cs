using System;
using System.Globalization;

namespace IDComponent.Utility
{
    public static partial class DateTimeExtensions
    {
        /// <summary>The date and time as "yyyy-MM-dd HH:mm:ss", which reads back in any culture.</summary>
        public static string ToFormattedString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
