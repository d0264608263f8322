/*
 * Holds the colors a custom button uses in each state (normal, click, selection, hover, borders)
 * plus a flag, two extra colors and two float end points, and shows them as an expandable object
 * in the property grid; a static class supplies default colors for some of those states.
 */
using System.ComponentModel;
using System.Drawing;

namespace Sync
{
    /// <summary>
    /// Colors a CustomButton paints with in each state.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CustomButtonStyle
    {
        public Color NormalColor { get; set; }
        public Color ClickColor { get; set; }
        public Color SelectionColor { get; set; }
        public Color MouseHoverColor { get; set; }
        public Color MouseHoverBorderColor { get; set; }
        public Color BorderColor { get; set; }
        public Color ClickBorderColor { get; set; }
        public bool HasMultiColor { get; set; }
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public float EndPoint1 { get; set; }
        public float EndPoint2 { get; set; }
    }

    /// <summary>
    /// Default colors of a CustomButton.
    /// </summary>
    public static class CustomButtonColor
    {
        /// <summary>
        /// Defaults exist only for normal, click, hover border, selection and hover fill; the
        /// border, click border and the multi-color fields have none here.
        /// </summary>
        public static readonly Color Default_Normal = Color.White;
        public static readonly Color Default_Click = Color.FromArgb(169, 214, 244);
        public static readonly Color Default_MouseHoverBorder = Color.FromArgb(0, 73, 122);
        public static readonly Color Default_Selection = Color.White;
        public static readonly Color Default_MouseHoverColor = Color.FromArgb(220, 241, 255);
    }
}
