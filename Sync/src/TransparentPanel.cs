/*
 * Panel that adds one extra extended window style bit when its handle is created and paints no
 * background of its own.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Sync
{
    class TransparentPanel : Panel
    {
        
        protected override CreateParams CreateParams
        {
            get 
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle = cp.ExStyle | 0x20;
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// Left empty so no background is painted behind the child controls.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
    }
}
