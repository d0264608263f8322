/*
 * Reads metadata from an image file loaded once in the constructor and returns each value as a
 * display string. DateTaken and CameraMaker read property items by ID and fall back to "--" on any
 * exception. The two GPS methods look up an item by ID, turn its three unsigned rational pairs
 * into decimal degrees, and use a companion reference item to set the sign. They return "--" only
 * when the coordinate item is absent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace Sync
{
    class ImageMetaData
    {
        public Image targetImg;
        /// <summary>
        /// Every accessor reads from targetImg, so this constructor must succeed before any of them
        /// are called.
        /// </summary>
        public ImageMetaData(string strImagePath)
        {
            targetImg = Image.FromFile(strImagePath);
        }

        public string DateTaken()
        {
            try
            {
                PropertyItem propItem = targetImg.GetPropertyItem(306);
                // The byte value is decoded as UTF-8, and trailing NUL padding is removed so it
                // does not reach the output.
                string dateTaken = Encoding.UTF8.GetString(propItem.Value).Trim().Trim('\0');
                // Keeps everything from the first space onward. If there is no space, IndexOf
                // returns -1, Substring throws, and the catch returns "--".
                string strDateFirst = dateTaken.Substring(dateTaken.IndexOf(" "), dateTaken.Length - dateTaken.IndexOf(" "));
                // The first ten characters have their colons replaced with slashes, so a value
                // shaped like "YYYY:MM:DD hh:mm:ss" becomes "YYYY/MM/DD hh:mm:ss". A value shorter
                // than ten characters throws and gives "--".
                dateTaken = dateTaken.Substring(0, 10).Replace(":", "/") + strDateFirst;
                return dateTaken;
            }
            catch
            {
                return "--";
            }
        }

        public string CameraMaker()
        {
            try
            {
                PropertyItem propItem1 = targetImg.GetPropertyItem(272);
                return new System.Text.ASCIIEncoding().GetString(propItem1.Value).ToString().Trim('\0');
            }
            catch
            {
                return "--";
            }
        }

        public string GPSLatitude()
        {
            // PropertyIdList and PropertyItems share the same order, so this index selects the
            // matching item.
            int index = Array.IndexOf(targetImg.PropertyIdList, 2);

            if (index == -1) return "--";

            PropertyItem propItem = targetImg.PropertyItems[index];

            // Value holds six 32-bit unsigned integers as numerator/denominator pairs for degrees,
            // minutes and seconds.
            var degreesNumerator = BitConverter.ToUInt32(propItem.Value, 0);
            var degreesDenominator = BitConverter.ToUInt32(propItem.Value, 4);
            var minutesNumerator = BitConverter.ToUInt32(propItem.Value, 8);
            var minutesDenominator = BitConverter.ToUInt32(propItem.Value, 12);
            var secondsNumerator = BitConverter.ToUInt32(propItem.Value, 16);
            var secondsDenominator = BitConverter.ToUInt32(propItem.Value, 20);

            double latitude = 0.0;
            // A pair that is 0/0 is skipped rather than divided, which would produce NaN. For
            // example, 40/1, 30/1 and 0/1 give 40 + 0.5 = 40.5.
            if (degreesDenominator != 0 || degreesNumerator != 0)
                latitude = (double)degreesNumerator / degreesDenominator;

            if (minutesDenominator != 0 || minutesNumerator != 0)
                latitude += (double)minutesNumerator / minutesDenominator / 60;

            if (secondsDenominator != 0 || secondsNumerator != 0)
                latitude += (double)secondsNumerator / secondsDenominator / 3600;

            int refIndex = Array.IndexOf(targetImg.PropertyIdList, 1);
            // A reference value that starts with 'S' makes the result negative, so 40.5 becomes
            // -40.5.
            if (refIndex != -1 && targetImg.PropertyItems[refIndex].Value.Length > 0 && targetImg.PropertyItems[refIndex].Value[0] == (byte)'S')
                latitude = -latitude;

            // ToString follows the current culture, so the decimal separator can differ from one
            // machine to another.
            return latitude.ToString().Trim('\0');
        }

        public string GPSLongitude()
        {
            int index = Array.IndexOf(targetImg.PropertyIdList, 4);

            if (index == -1) return "--";

            PropertyItem propItem = targetImg.PropertyItems[index];

            var degreesNumerator = BitConverter.ToUInt32(propItem.Value, 0);
            var degreesDenominator = BitConverter.ToUInt32(propItem.Value, 4);
            var minutesNumerator = BitConverter.ToUInt32(propItem.Value, 8);
            var minutesDenominator = BitConverter.ToUInt32(propItem.Value, 12);
            var secondsNumerator = BitConverter.ToUInt32(propItem.Value, 16);
            var secondsDenominator = BitConverter.ToUInt32(propItem.Value, 20);

            double longitude = 0.0;
            if (degreesDenominator != 0 || degreesNumerator != 0)
                longitude = (double)degreesNumerator / degreesDenominator;

            if (minutesDenominator != 0 || minutesNumerator != 0)
                longitude += (double)minutesNumerator / minutesDenominator / 60;

            if (secondsDenominator != 0 || secondsNumerator != 0)
                longitude += (double)secondsNumerator / secondsDenominator / 3600;

            int refIndex = Array.IndexOf(targetImg.PropertyIdList, 3);
            // A reference value that starts with 'W' flips the sign, the same way 'S' does for
            // latitude.
            if (refIndex != -1 && targetImg.PropertyItems[refIndex].Value.Length > 0 && targetImg.PropertyItems[refIndex].Value[0] == (byte)'W')
                longitude = -longitude;

            return longitude.ToString().Trim('\0');
        }

    }
}
