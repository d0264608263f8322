// Stand-in for GongSolutions.Shell.Interop.SHCONTF: which children a shell folder enumeration returns.
using System;

namespace GongSolutions.Shell.Interop
{
    [Flags]
    public enum SHCONTF
    {
        FOLDERS = 0x20,
        NONFOLDERS = 0x40,
        INCLUDEHIDDEN = 0x80
    }
}
