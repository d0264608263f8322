using System.Diagnostics;

namespace IDComponent.Utility
{
    // Members IDUserControlLib needs until the util owner's Util lands; the lead keeps the owner's.
    public partial class Util
    {
        public void Write_UITrace(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
