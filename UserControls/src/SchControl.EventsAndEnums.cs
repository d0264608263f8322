/*
 * Declares the shared parts of the SchControl partial class: one static font name used by every
 * instance, private time-format and time-part enums, and two callback delegate types.
 */
namespace UserControls
{
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using IDComponent;
    using IDComponent.Utility;

    public partial class SchControl : UserControl
    {
        public static string strFontName = "Arial";

        private enum timeFormat
        {
            h12,
            h24
        }

        /// <summary>
        /// none is the zero value, so an unset timeSelector means that no time part is selected.
        /// </summary>
        private enum timeSelector
        {
            none,
            hour,
            minute,
            meridien
        }

        public delegate void SchDataChanged(string content, string schdata, string deleteschdata);

        public delegate void SchUpgradeAcc();
    }
}
