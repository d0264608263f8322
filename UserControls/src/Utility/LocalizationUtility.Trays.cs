/*
 * Recurses depth first through a menu's item tree and rewrites each item's text in place from the
 * strings table. Items whose text is not a key keep their text.
 */
using System.Windows.Forms;

namespace UserControls.Utility
{
    public static partial class LocalizationUtility
    {
        /// <summary>Replaces menu item texts that are known keys by their text, submenus included.</summary>
        public static void RenderContextMenuControls(ToolStrip menu)
        {
            if (menu != null)
                RenderItems(menu.Items);
        }

        private static void RenderItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Null or empty texts are skipped without a lookup. Texts that are not keys stay
                // unchanged.
                if (!string.IsNullOrEmpty(item.Text) && strings.Value.TryGetValue(item.Text, out string text))
                    item.Text = text;
                // Only drop-down items carry child collections, so the walk goes down one submenu
                // level per call.
                if (item is ToolStripDropDownItem dropDown)
                    RenderItems(dropDown.DropDownItems);
            }
        }
    }
}
