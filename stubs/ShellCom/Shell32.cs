// Stand-in for the Shell32 COM interop types that the callers cast the "Shell.Application"
// namespace objects to. Without the shell the ProgID is not registered, so no instance is made.
using System.Collections;

namespace Shell32
{
    public interface FolderItem
    {
        string Path { get; }
        void InvokeVerb(object vVerb);
    }

    public interface FolderItems : IEnumerable
    {
        int Count { get; }
    }

    public interface Folder2
    {
        FolderItem Self { get; }
        FolderItems Items();
    }
}
