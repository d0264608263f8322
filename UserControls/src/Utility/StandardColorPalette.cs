using System.Drawing;

namespace UserControls.Utility
{
    /// <summary>
    /// Colors shared by the controls' buttons.
    /// </summary>
    public static class StandardColorPalette
    {
        public static readonly Color DefaultButtonColor = Color.White;
        public static readonly Color TileHoverColor = Color.FromArgb(220, 241, 255);
    }
}
