using System;
using System.Runtime.InteropServices;

namespace IDComponent.Utility
{
    /// <summary>Win32 declarations the trays use (same as util's UtilDeclare; the lead keeps one copy).</summary>
    public static partial class UtilDeclare
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);
    }
}
