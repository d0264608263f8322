/*
 * Holds one on/off flag per corner of a rectangle. The order is always top-left, top-right,
 * bottom-right, bottom-left, and both constructors, ToString and the comparison operators keep it.
 * The TypeConverter attribute lets text such as "True,False,True,False" become this struct through
 * IsCornerCtrlCornerConverter, and ToString writes the same form back.
 * IsCornerCtrlCornerToRadiusConverter reads the four flags to choose one of two radii for each
 * corner.
 */
using System;

namespace BriveDor.Views.CustomControls.TimerControl
{
    [System.ComponentModel.TypeConverter(typeof(IsCornerCtrlCornerConverter))]
    public struct IsCornerCtrlCorner : IEquatable<IsCornerCtrlCorner>
    {
        private bool topLeft;
        private bool topRight;
        private bool bottomRight;
        private bool bottomLeft;

        /// <summary>
        /// Sets all four corners to one flag; the default struct value has all four false.
        /// </summary>
        public IsCornerCtrlCorner(bool uniformCtrlCorner)
        {
            topLeft = topRight = bottomRight = bottomLeft = uniformCtrlCorner;
        }

        public IsCornerCtrlCorner(bool topLeft, bool topRight, bool bottomRight, bool bottomLeft)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomRight = bottomRight;
            this.bottomLeft = bottomLeft;
        }

        public bool BottomLeft
        {
            get { return (bottomLeft); }
            set { bottomLeft = value; }
        }

        public bool BottomRight
        {
            get { return (bottomRight); }
            set { bottomRight = value; }
        }

        public bool TopLeft
        {
            get { return (topLeft); }
            set { topLeft = value; }
        }

        public bool TopRight
        {
            get { return (topRight); }
            set { topRight = value; }
        }

        /// <summary>
        /// Compares field by field as the exact negation of ==, so the two operators always agree.
        /// </summary>
        public static bool operator !=(IsCornerCtrlCorner ccc1, IsCornerCtrlCorner ccc2)
        {
            return ((ccc1.topLeft != ccc2.topLeft) || (ccc1.topRight != ccc2.topRight) ||
                (ccc1.bottomRight != ccc2.bottomRight) || (ccc1.bottomLeft != ccc2.bottomLeft));
        }

        public static bool operator ==(IsCornerCtrlCorner ccc1, IsCornerCtrlCorner ccc2)
        {
            return ((ccc1.topLeft == ccc2.topLeft) && (ccc1.topRight == ccc2.topRight) &&
                (ccc1.bottomRight == ccc2.bottomRight) && (ccc1.bottomLeft == ccc2.bottomLeft));
        }

        public bool Equals(IsCornerCtrlCorner cornerCtrlCorner)
        {
            return (this == (IsCornerCtrlCorner)cornerCtrlCorner);
        }

        public override bool Equals(object obj)
        {
            // The type test runs first, so null or an object of any other type yields false before
            // the cast is reached.
            return ((obj is IsCornerCtrlCorner) && ((this == (IsCornerCtrlCorner)obj)));
        }

        public override int GetHashCode()
        {
            // Each flag sets its own bit (12, 8, 4, 0), so all 16 combinations hash differently;
            // all four true gives 0x1111, which is 4369.
            return ((topLeft == true ? 1 << 12 : 0x0) | (topRight == true ? 1 << 8 : 0x0) |
                (bottomRight == true ? 1 << 4 : 0x0) | (bottomLeft == true ? 1 << 0 : 0x0));
        }

        public override string ToString()
        {
            // bool.ToString yields True or False, which bool.TryParse in the converter accepts, so
            // this output parses back to an equal value.
            return (topLeft.ToString() + "," + topRight.ToString() + "," +
                bottomRight.ToString() + "," + bottomLeft.ToString());
        }
    }
}
