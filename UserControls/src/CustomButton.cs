/*
 * Paints the inherited button, then draws a border in CustomStyle's border color and, when
 * enabled, an image over it; setting ButtonColor writes CustomStyle.NormalColor and repaints.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// Sync.CustomButton with per-corner radius, border thickness and an optional image.
    /// </summary>
    public partial class CustomButton : Sync.CustomButton
    {
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class Corners
        {
            public int All { get; set; }
            public int TopLeft { get; set; }
            public int TopRight { get; set; }
            public int BottomLeft { get; set; }
            public int BottomRight { get; set; }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class ButtonImageStyle
        {
            public bool ShowImage { get; set; }
            public Size ImageSize { get; set; }
            public Padding Padding { get; set; }
        }

        /// <summary>
        /// Content serialization makes the designer save the nested values of this get-only object
        /// instead of replacing it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Corners CornerRadius { get; } = new Corners();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ButtonImageStyle ImageStyle { get; } = new ButtonImageStyle();

        public int BorderThicknes { get; set; } = 1;

        /// <summary>
        /// Fill color of the button in its normal state.
        /// </summary>
        public Color ButtonColor
        {
            get { return CustomStyle.NormalColor; }
            set
            {
                CustomStyle.NormalColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            // No border is drawn when the thickness is 0 or less or the border color is
            // Color.Empty.
            if (BorderThicknes > 0 && CustomStyle != null && CustomStyle.BorderColor != Color.Empty)
            {
                // The pen straddles the rectangle's edge, so it is inset by half the thickness:
                // thickness 3 and width 100 give x = 1 and a width of 97.
                using (var pen = new Pen(CustomStyle.BorderColor, BorderThicknes))
                    pevent.Graphics.DrawRectangle(pen, BorderThicknes / 2, BorderThicknes / 2, Width - BorderThicknes, Height - BorderThicknes);
            }
            if (ImageStyle.ShowImage && Image != null)
            {
                // An empty ImageSize falls back to the image's own size; height 40 and image
                // height 24 give y = 8, with x taken from Padding.Left.
                Size size = ImageStyle.ImageSize.IsEmpty ? Image.Size : ImageStyle.ImageSize;
                pevent.Graphics.DrawImage(Image, ImageStyle.Padding.Left, (Height - size.Height) / 2, size.Width, size.Height);
            }
        }
    }
}
