/*
 * Tree node kinds; Root also types the Network node listing network drives.
 */
namespace IDUserControlLib.ViewModels.FolderSelection
{
    public enum DirectoryNodeType
    {
        Root,
        Drive,
        RemoteDrive,
        Folder,
        File
    }
}
