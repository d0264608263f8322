/*
 * Virtual disk formats: a fixed-size VHD, a dynamically growing VHD and a dynamically growing
 * VHDX.
 */
namespace DraleVio
{
    public enum DiskFormat
    {
        VhdFixed,
        VhdDynamic,
        VhdxDynamic
    }
}
