/*
 * Turns an IsCornerCtrlCorner into a WPF CornerRadius for a binding, using two radii packed into
 * the ConverterParameter string: the low byte, and the value above it. Corners flagged true get
 * the low-byte radius, and the rest get the other one. The conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BriveDor.Views.CustomControls.TimerControl
{
    [ValueConversion(typeof(IsCornerCtrlCorner), typeof(CornerRadius))]
    public class IsCornerCtrlCornerToRadiusConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                throw (new ArgumentNullException());
            }

            if (!(value is IsCornerCtrlCorner))
            {
                throw (new ArgumentException());
            }

            string radiusString = (string)parameter;
            int radius;

            // The parameter is read as decimal first, then as hexadecimal after a 0x or 0X prefix;
            // "0x0A04" and "2564" give the same value.
            if (!int.TryParse(radiusString, out radius))
            {
                if ((radiusString[0] != '0') || (!(radiusString[1].Equals('x') || radiusString[1].Equals('X'))))
                {
                    throw (new ArgumentException());
                }

                if (!int.TryParse(radiusString.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out radius))
                {
                    throw (new ArgumentException());
                }
            }

            // For 2564 (0x0A04), topRadius is 10 and bottomRadius is 4. A plain "8" gives 0 and 8,
            // so only the flagged corners are rounded.
            int topRadius = radius >> 8;
            int bottomRadius = radius & 0xFF;

            // CornerRadius takes its arguments in the same clockwise order as the struct's flags.
            return (new CornerRadius(((IsCornerCtrlCorner)value).TopLeft ? bottomRadius : topRadius,
                ((IsCornerCtrlCorner)value).TopRight ? bottomRadius : topRadius,
                ((IsCornerCtrlCorner)value).BottomRight ? bottomRadius : topRadius,
                ((IsCornerCtrlCorner)value).BottomLeft ? bottomRadius : topRadius));

        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target bindings can use this converter.
            throw (new NotSupportedException("Not Implemented."));
        }
    }
}
