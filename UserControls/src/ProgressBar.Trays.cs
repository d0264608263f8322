using System.Drawing;

namespace UserControls
{
    /// <summary>Designer properties the tray's progress form sets.</summary>
    public partial class ProgressBar
    {
        private bool redEnd;
        private Color barColor;

        /// <summary>Colour behind the bar.</summary>
        public Color BackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        /// <summary>A bar that ran into a limit (quota) is painted red.</summary>
        public bool RedEnd
        {
            get { return redEnd; }
            set
            {
                if (value && !redEnd) { barColor = ForeColor; ForeColor = Color.Firebrick; }
                else if (!value && redEnd) { ForeColor = barColor; }
                redEnd = value;
            }
        }
    }
}
