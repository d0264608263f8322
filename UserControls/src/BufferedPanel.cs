using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// Panel painted double-buffered, so redraws don't flicker.
    /// </summary>
    public class BufferedPanel : Panel
    {
        public BufferedPanel()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
