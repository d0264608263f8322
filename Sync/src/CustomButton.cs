/*
 * Draws a flat button whose look follows the most recent input state. Each mouse, keyboard, focus
 * and enabled-state override stores an EventType in enmEventType. OnPaint reads that value to
 * choose a fill brush and a border pen, decides whether to add a dotted focus frame, and then
 * draws the text. normalColor carries the resting fill colour from one paint to the next:
 * selection sets it, losing focus resets it, and the normal and enter states reuse it. Most
 * colours come from CustomStyle; the enabled and disabled states use fixed colours instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sync
{
    public class CustomButton : Button
    {
        #region Declarations...

        /// <summary>
        /// Input states recorded by the event overrides. Normal is also the field's value before
        /// any event arrives, and OnPaint has no case for it, so its default branch handles Normal.
        /// </summary>
        private enum EventType
        {
            Normal,
            Hover,
            Enter,
            Leave,
            Click,
            Disable,
            Enable,
            Select
        };

        /// <summary>
        /// Last state set by an event override. Only OnPaint reads it, so a change becomes visible
        /// on the next paint.
        /// </summary>
        private EventType enmEventType;
        /// <summary>
        /// Pen and brush for the current paint only. OnPaint creates them, then disposes them and
        /// sets them to null at the end.
        /// </summary>
        Pen myPen;
        Brush brush;
        /// <summary>
        /// Resting fill colour kept across paints. default(Color) means it has not been set yet,
        /// and OnPaint replaces that with CustomStyle.NormalColor on first use. Select overwrites
        /// it with SelectionColor, and Leave restores NormalColor.
        /// </summary>
        private Color normalColor;
        private CustomButtonStyle customStyle;
        #endregion Declarations...

        #region Constructor...

        /// <summary>
        /// Sets the base flat rendering to a zero border with transparent hover and press colours,
        /// and makes the background transparent, so only OnPaint's own drawing shows. Double
        /// buffering keeps the layered fills from flickering. The default style is assembled from
        /// CustomButtonColor defaults.
        /// </summary>
        public CustomButton()
        {
            try
            {
                DoubleBuffered = true;
                AutoSize = false;
                BackColor = System.Drawing.Color.Transparent;
                ForeColor = System.Drawing.Color.White;
                FlatAppearance.BorderSize = 0;
                FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
                FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
                FlatStyle = FlatStyle.Flat;
                CustomStyle = new CustomButtonStyle() { NormalColor = CustomButtonColor.Default_Normal, ClickColor = CustomButtonColor.Default_Click, MouseHoverBorderColor = CustomButtonColor.Default_MouseHoverBorder, SelectionColor = CustomButtonColor.Default_Selection, MouseHoverColor = CustomButtonColor.Default_MouseHoverColor };
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Constructor...

        #region Property...

        /// <summary>
        /// Shows in the designer property grid as an expandable object. It is serialized by
        /// content, so the designer writes out each colour rather than replacing the object.
        /// </summary>
        [System.ComponentModel.Browsable (true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public CustomButtonStyle CustomStyle { get; set; }
	    #endregion Property...

        #region Draw...

        /// <summary>
        /// Builds a closed path along the four edges of Bounds and fills it with
        /// CustomStyle.MouseHoverBorderColor; the path is filled, not stroked. OnPaint then paints
        /// the inner fill over all of it except an outer ring about one pixel wide, and that ring
        /// is the visible border.
        /// </summary>
        private void DrawRoundedRectangle(Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor )
        {
            try
            {
                int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
                DrawPen.StartCap = DrawPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
                gp.AddLine(Bounds.X, Bounds.Y, Bounds.X + Bounds.Width, Bounds.Y);
                gp.AddLine(Bounds.X + Bounds.Width, Bounds.Y, Bounds.X + Bounds.Width, Bounds.Y + Bounds.Height);
                gp.AddLine(Bounds.X + Bounds.Width, Bounds.Y + Bounds.Height, Bounds.X, Bounds.Y + Bounds.Height);
                gp.AddLine(Bounds.X, Bounds.Y + Bounds.Height, Bounds.X, Bounds.Y);
                gp.CloseAllFigures();
                gfx.FillPath(new SolidBrush(CustomStyle.MouseHoverBorderColor), gp);            
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls the base Button first so that everything drawn below covers the base rendering.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                base.OnPaint(pe);
                // Worked example for a 100x30 button: rectBorder is (1,1,98,28) and adjRect is
                // (2,2,96,26). The border path is therefore one pixel larger than the inner fill
                // on every side.
                Rectangle adjRect = new Rectangle(2, 2, this.Width -4, this.Height - 4);
                Rectangle rectBorder = new Rectangle(1, 1, this.Width - 2, this.Height - 2);
                // Default border pen; the Enter, Disable and Enable branches replace it.
                myPen = new Pen(CustomStyle.BorderColor);
                switch (enmEventType)
                {
                    case EventType.Hover:
                        brush = new SolidBrush(CustomStyle.MouseHoverColor);
                        break;
                    case EventType.Enter:
                        // Enter keeps whatever resting colour was last stored, so a button that
                        // was selected through focus still fills with SelectionColor here.
                        if (normalColor == default(Color)) normalColor = CustomStyle.NormalColor;
                        brush = new SolidBrush(normalColor);
                        myPen = new Pen(CustomStyle.MouseHoverBorderColor);
                        break;
                    case EventType.Select:
                        // Focus makes the selection colour the new resting colour. It stays that
                        // way until LostFocus sets Leave.
                        normalColor = CustomStyle.SelectionColor;
                        brush = new SolidBrush(normalColor);
                        break;
                    case EventType.Click:
                        brush = new SolidBrush(CustomStyle.ClickColor);
                        break;
                    case EventType.Disable:
                        // The disabled and enabled states use fixed colours and also assign
                        // ForeColor. That change outlasts this paint, and it is the colour the
                        // text below is drawn in.
                        brush = new SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255));
                        myPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(115, 177, 218));
                        this.ForeColor = System.Drawing.Color.FromArgb(128, 171, 213);
                        break;
                    case EventType.Enable:
                        brush = new SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255));
                        myPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0, 113, 188));
                        this.ForeColor = System.Drawing.Color.FromArgb(0, 113, 188);
                        break;
                    case EventType.Leave:
                        // Losing focus puts the resting colour back to CustomStyle.NormalColor.
                        normalColor = CustomStyle.NormalColor;
                        brush = new SolidBrush(normalColor);
                        break;
                    default:
                        // Handles Normal and any other state. Trace: GotFocus sets Select, which
                        // stores SelectionColor; MouseLeave then sets Normal, and this branch
                        // still paints SelectionColor because normalColor was not reset.
                        if (normalColor == default(Color)) normalColor = CustomStyle.NormalColor;
                        brush = new SolidBrush(normalColor);
                        break;
                }
                // The border is drawn first and the inner fill second. In the opposite order the
                // border fill would cover the whole button.
                DrawRoundedRectangle(pe.Graphics, rectBorder, 4, myPen, Color.Transparent);
                pe.Graphics.FillRectangle(brush, adjRect);
                // Click and Enter add a dotted frame along the edge of the inner fill. The pen is
                // created for this paint and disposed immediately.
                if (enmEventType == EventType.Click || enmEventType == EventType.Enter)
                {
                    Pen penFocus = new Pen(System.Drawing.Color.FromArgb(80, 122, 134));
                    penFocus.DashStyle = DashStyle.Dot;
                    pe.Graphics.DrawRectangle(penFocus, adjRect);
                    penFocus.Dispose();
                    penFocus = null;
                }                
                // Text is centred horizontally and vertically, wraps at word boundaries, and is
                // laid out over the whole client area on top of the fill.
                TextFormatFlags flags = TextFormatFlags.HorizontalCenter | 
                                                      TextFormatFlags.VerticalCenter |
                                                      TextFormatFlags.WordBreak;
                TextRenderer.DrawText(pe.Graphics,
                                      this.Text,
                                      this.Font,
                                      ClientRectangle,
                                      ForeColor, flags);
                
                // Releases this paint's GDI objects. The fields are set to null so nothing holds
                // them between paints.
                myPen.Dispose();
                brush.Dispose();
                myPen = null;
                brush = null;
            }
            catch
            {
            }

        }

        #endregion Draw...

        #region Event

        /// <summary>
        /// Switches to the hover fill. Nothing is invalidated here, so the change appears on the
        /// next repaint.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            try
            {
                base.OnMouseEnter(e);
                enmEventType = EventType.Hover;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns to Normal, which paints the resting colour currently stored in normalColor.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            try
            {
                base.OnMouseLeave(e);
                enmEventType = EventType.Normal;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pressing a mouse button gives the ClickColor fill and the dotted focus frame.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            try
            {
                base.OnMouseDown(mevent);
                enmEventType = EventType.Click;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns to Normal and forces a repaint, so the pressed look clears even if nothing else
        /// invalidates the control.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            try
            {
                base.OnMouseUp(mevent);
                enmEventType = EventType.Normal;
                Invalidate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// WinForms raises Enter before GotFocus, so OnGotFocus normally replaces this state with
        /// Select right afterwards.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            try
            {
                base.OnEnter(e);
                enmEventType = EventType.Enter;
            }
            catch
            {
            }
        }

        /// <summary>
        /// OnLostFocus follows Leave and sets the Leave state, which also resets normalColor.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            try
            {
                base.OnLeave(e);
                enmEventType = EventType.Normal;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the disabled or enabled look and invalidates at once. DoEvents lets the queued
        /// paint run before this method returns.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            try
            {
                base.OnEnabledChanged(e);
                if (!this.Enabled)
                {
                    enmEventType = EventType.Disable;
                }
                else
                {
                    enmEventType = EventType.Enable;
                }
                Invalidate();
                Application.DoEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Focus selects the button, and the next paint stores SelectionColor as its resting
        /// colour.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            enmEventType = EventType.Select;
        }

        /// <summary>
        /// Releasing a key returns to Normal, which keeps the stored resting colour.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            base.OnKeyUp(kevent);
            enmEventType = EventType.Normal;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            enmEventType = EventType.Leave;
        }

        /// <summary>
        /// A key press shows the pressed look until the next key release.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            enmEventType = EventType.Click;
        }
	#endregion Event
    }
}
