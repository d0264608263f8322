/*
 * Replaces how a disabled label is drawn; an enabled label paints normally through the base class.
 * When disabled, it copies its layout, font, text and colors into a temporary Label and overrides
 * the text color with a fixed light shade. It renders that label to a bitmap the size of this
 * control and draws the bitmap in place of the default disabled look.
 */
using System.Drawing; 
using System.Windows.Forms; 

namespace UserControls.Custom 
{ 
    public class CustomLabel : Label 
    { 

        public CustomLabel() 
        { 

        }

        protected override void OnPaint(PaintEventArgs e) 
        { 
            if (!Enabled) 
            { 
                using (var labelImg = new Label()) 
                { 
                    using (Bitmap b = new Bitmap(Width, Height)) 
                    { 
                        labelImg.AutoSize = AutoSize; 
                        labelImg.FlatStyle = FlatStyle; 
                        labelImg.Font = Font; 
                        labelImg.ForeColor = ForeColor; 
                        labelImg.Location = Location; 
                        labelImg.Margin = Margin; 
                        labelImg.Name = Name; 
                        labelImg.Size = Size; 
                        labelImg.TabIndex = TabIndex; 
                        labelImg.Text = Text; 
                        labelImg.TextAlign = TextAlign; 
                        labelImg.BackColor = BackColor; 
                        // This overrides the ForeColor copied a few lines above, so the disabled
                        // text always uses this fixed color whatever ForeColor is set.
                        labelImg.ForeColor = Color.FromArgb(195, 211, 222);
                        labelImg.DrawToBitmap(b, labelImg.ClientRectangle); 
                        // The bitmap is drawn at the client origin to cover the control. The
                        // return then skips base.OnPaint, so the default disabled rendering never
                        // runs.
                        e.Graphics.DrawImage(b, Point.Empty); 
                        return; 
                    } 
                } 
            } 
            base.OnPaint(e); 
        } 
    } 
}
