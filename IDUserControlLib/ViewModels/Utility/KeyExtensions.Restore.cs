using System.Windows.Input;

namespace IDUserControlLib.ViewModels.Utility
{
    /// <summary>Keyboard helpers for type-to-find in lists and trees.</summary>
    public static partial class KeyExtensions
    {
        /// <summary>The character a letter or digit key types ("a", "7"); empty for any other key.</summary>
        public static string ToCharString(this Key key)
        {
            if (key >= Key.A && key <= Key.Z)
                return ((char)('a' + (key - Key.A))).ToString();
            if (key >= Key.D0 && key <= Key.D9)
                return ((char)('0' + (key - Key.D0))).ToString();
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return ((char)('0' + (key - Key.NumPad0))).ToString();
            return string.Empty;
        }
    }
}
