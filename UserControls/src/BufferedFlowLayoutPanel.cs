using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// FlowLayoutPanel painted double-buffered, so redraws don't flicker.
    /// </summary>
    public class BufferedFlowLayoutPanel : FlowLayoutPanel
    {
        public BufferedFlowLayoutPanel()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
