/*
 * Outcome of a free-space check: enough room, too little, or a path that cannot be used.
 */
namespace DraleVio
{
    public enum SpaceCheckResult
    {
        SpaceAvailable,
        NoSpaceAvailable,
        InvalidPath
    }
}
