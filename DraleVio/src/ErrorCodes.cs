/*
 * Result codes: Success is 0, then InvalidPath and InvalidAccess follow as 1 and 2.
 */
namespace DraleVio
{
    public enum ErrorCodes
    {
        Success = 0,
        InvalidPath,
        InvalidAccess
    }
}
