/*
 * Draws a checkbox as a toggle switch by taking over all painting. It draws a rounded track, blue
 * when checked and dark gray when not, plus a white circular knob at the right or left end. The
 * six-pixel padding set in the constructor insets both shapes.
 */
using System.Drawing; 
using System.Windows.Forms; 
using System.Drawing.Drawing2D; 

namespace UserControls.Custom
{
    public class BlueThemeCustomSwitch : CheckBox
    {
        public BlueThemeCustomSwitch()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            this.Padding = new Padding(6);

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.OnPaintBackground(e);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (var gp = new GraphicsPath())
            {
                int p = this.Padding.All;
                // With Height 30 and padding 6, d is 18, so the track's end caps are 18-pixel
                // semicircles.
                int d = this.Height - (2 * p); //diameter

                gp.AddArc(p, p, d, d, 90, 180);
                // This right cap starts at Width - d - p, so the track ends p pixels from the
                // right edge. The closed figure joins the two arcs into a pill shape.
                gp.AddArc(this.Width - d - p, p, d, d, -90, 180);
                gp.CloseFigure();

                e.Graphics.FillPath(this.Checked ? new SolidBrush(Color.FromArgb(0, 113, 188)) : Brushes.DarkGray, gp);

                // The knob is 6 pixels smaller than the track's height, leaving a 3-pixel ring.
                // With d at 18, the knob is 12 pixels across and drawn at p + 3 = 9.
                d -= 6;
                Rectangle r = this.Checked ? new Rectangle(this.Width - d - p - 3, p + 3,
                    d, d) : new Rectangle(p + 3, p + 3, d, d);
                e.Graphics.FillEllipse(Brushes.White, r);
            }

        }
    }
}
