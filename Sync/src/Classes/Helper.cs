using Sync.Properties;
using System.Linq;
using System.Management;
using System.Xml.XPath;
using System.Web.Security;
using System.Drawing;

namespace Sync.Classes
{
    class Helper
    {
        /// <summary>
        /// Adjusts font size of a System.Windows.Forms.Label so that text fits within its bounds.
        /// </summary>
        /// <param name="lbl">the Label instance</param>
        public static void AdjustLabelFont(System.Windows.Forms.Label lbl)
        {
            //no text, nothing to adjust
            if (string.IsNullOrEmpty(lbl.Text))
            {
                return;
            }

            //start with maximum font size to be used
            float maxFontSize = 9;
            float minFontSize = 6;
            System.Drawing.Size szMeasure;
            string fontName = "Arial";

            // Tries 9, 8 and 7 points in the label's own family and style, stopping at the first
            // size whose measured text fits both the label's width and height.
            using (System.Drawing.Graphics g = lbl.CreateGraphics())
            {
                // iterate over font sizes, starting from max, until measurement fits in label bounds
                do
                {
                    using (System.Drawing.Font font = new System.Drawing.Font(lbl.Font.FontFamily, maxFontSize, lbl.Font.Style))
                    {
                        szMeasure = g.MeasureString(lbl.Text, font).ToSize();
                    }

                    if (szMeasure.Width <= lbl.Width && szMeasure.Height <= lbl.Height)
                    {
                        break;
                    }

                    maxFontSize--;
                } while (maxFontSize > minFontSize);
            }

            // Applied even when no size fit: once 7 fails, the loop ends at 6 without measuring
            // it, so the font never drops below 6 points.
            lbl.Font = new System.Drawing.Font(fontName, maxFontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        }
    }
}
