/*
 * Opaque 28-byte native struct with sequential layout and no managed fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct FolderScannerConfig
{
}
