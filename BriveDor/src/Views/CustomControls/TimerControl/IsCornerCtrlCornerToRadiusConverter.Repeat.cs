/*
 * Turns a four-flag corner selection into a WPF CornerRadius for bindings, and converts that
 * selection to and from comma-separated text. The value converter takes the flags as the bound
 * value and a packed pair of radii as the converter parameter. Corners whose flag is true get the
 * radius from the low byte, and the rest get the radius from the higher bits. The type converter
 * reads and writes the flags as text such as "True,False,True,False".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel.Design.Serialization;

namespace BriveDor.Views.CustomControls.TimerControl
{
    [ValueConversion(typeof(IsCornerCtrlCorner), typeof(CornerRadius))]
    public class IsCornerCtrlCornerToRadiusConverter : IValueConverter
    {
        /// <summary>
        /// Works one way only. The parameter must be a string holding an int, written in decimal or
        /// in hex with a 0x or 0X prefix. A value of another type, or text that cannot be parsed,
        /// throws ArgumentException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is IsCornerCtrlCorner))
                throw new ArgumentException();

            string radiusString = (string)parameter;
            IsCornerCtrlCorner isCorner = (IsCornerCtrlCorner)value;
            int radius;
            if (!int.TryParse(radiusString, out radius))
            {
                // Hex is tried only after decimal parsing fails, so "0x0A04" reaches this branch
                // and parses to 2564.
                if (radiusString[0] != '0' || (radiusString[1] != 'x' && radiusString[1] != 'X'))
                    throw new ArgumentException();
                if (!int.TryParse(radiusString.Substring(2), NumberStyles.HexNumber, null, out radius))
                    throw new ArgumentException();
            }
            // Splits the number into two radii. For 2564, mostRadius is 2564 >> 8 = 10 and
            // leastRadius is 2564 & 0xFF = 4, so corners flagged true get 4 and the others get 10.
            int mostRadius = radius >> 8;
            int leastRadius = radius & 0xFF;
            return new CornerRadius(
                isCorner.TopLeft ? leastRadius : mostRadius,
                isCorner.TopRight ? leastRadius : mostRadius,
                isCorner.BottomRight ? leastRadius : mostRadius,
                isCorner.BottomLeft ? leastRadius : mostRadius);
        }


        /// <summary>
        /// Every call throws, so a binding that uses this converter cannot write back to its
        /// source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not Implemented.");
        }

    }

    public class IsCornerCtrlCornerConverter : TypeConverter
    {
        public IsCornerCtrlCornerConverter() { }

        public override bool CanConvertFrom(ITypeDescriptorContext typeDescriptorContext, Type sourceType)
        {
            return sourceType == Type.GetType("System.String");
        }

        public override bool CanConvertTo(ITypeDescriptorContext typeDescriptorContext, Type destinationType)
        {
            return destinationType == Type.GetType("System.String");
        }

        public override object ConvertFrom(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object source)
        {
            if (source == null)
                throw new ArgumentNullException();

            // Needs exactly four comma-separated parts, and each part must pass bool.TryParse,
            // which accepts True or False in any letter case. Anything else throws
            // ArgumentException.
            string[] stringArray = ((string)source).Split(new char[] { ',' });
            if (stringArray.Count() != 4)
                throw new ArgumentException();

            bool[] boolArray = new bool[4];
            for (int i = 0; i < stringArray.Count(); i++)
            {
                if (!bool.TryParse(stringArray[i], out boolArray[i]))
                    throw new ArgumentException();
            }

            // The four parsed flags go to the constructor in the order they appear in the text.
            return new IsCornerCtrlCorner(boolArray[0], boolArray[1], boolArray[2], boolArray[3]);
        }

        public override object ConvertTo(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object value, Type destinationType)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is IsCornerCtrlCorner))
                throw new ArgumentException();

            IsCornerCtrlCorner isCorner = (IsCornerCtrlCorner)value;
            // Writes TopLeft, TopRight, BottomRight and BottomLeft as True or False joined by
            // commas, which is the four-part shape that ConvertFrom parses.
            return isCorner.TopLeft + "," + isCorner.TopRight + "," + isCorner.BottomRight + "," + isCorner.BottomLeft;
        }
    }
}
