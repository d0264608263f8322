/*
 * Converts between the comma-separated text form and IsCornerCtrlCorner so the struct can be given
 * as a string, for example as a XAML attribute. String is the only type accepted as source or
 * destination. ConvertFrom parses four booleans in corner order and ConvertTo writes them in the
 * same order, so the output of either feeds the other.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace BriveDor.Views.CustomControls.TimerControl
{
    public class IsCornerCtrlCornerConverter : TypeConverter
    {
        public IsCornerCtrlCornerConverter()
        {

        }

        public override bool CanConvertFrom(ITypeDescriptorContext typeDescriptorContext,
            Type sourceType)
        {
            return (sourceType == Type.GetType("System.String")); 
                
        }

        public override bool CanConvertTo(ITypeDescriptorContext typeDescriptorContext, Type destinationType)
        {
            return (destinationType == Type.GetType("System.String"));
        }


        public override object ConvertFrom(ITypeDescriptorContext typeDescriptorContext,
            CultureInfo cultureInfo, object source)
        {
            if (source == null)
            {
                throw (new ArgumentNullException());
            }

            // A source that is not a string fails at this cast. "True,False,False,True" splits
            // into four parts and sets top-left and bottom-left.
            string[] stringList = ((string)source).Split(',');

            // Exactly four parts are required: "True,False", or a trailing comma that makes five
            // parts, throws ArgumentException.
            if (stringList.Count() != 4)
            {
                throw (new ArgumentException());
            }

            bool[] boolList = new bool[4];
            for (int i = 0; i < stringList.Count(); i++)
            {
                // Any part that is not a boolean throws; bool.TryParse ignores letter case, so
                // "true" and "TRUE" both parse.
                if (!bool.TryParse(stringList[i], out boolList[i]))
                {
                    throw (new ArgumentException());
                }
            }

            return (new IsCornerCtrlCorner(boolList[0], boolList[1], boolList[2], boolList[3]));
                
        }

        public override object ConvertTo(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo,
            object value, Type destinationType)
        {
            if (value == null)
            {
                throw (new ArgumentNullException());
            }

            // destinationType is not checked here; the result is always the four-part string.
            if(!(value is IsCornerCtrlCorner))
            {
                throw (new ArgumentException());
            }

            IsCornerCtrlCorner ctrlCorner = ((IsCornerCtrlCorner)value);

            return (ctrlCorner.TopLeft.ToString() + "," + ctrlCorner.TopRight.ToString() + "," +
                ctrlCorner.BottomRight.ToString() + "," + ctrlCorner.BottomLeft.ToString());
        }
    }
}
