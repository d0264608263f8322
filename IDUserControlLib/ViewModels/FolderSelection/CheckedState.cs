/*
 * Check box states; HalfChecked marks a node with only some children marked.
 */
namespace IDUserControlLib.ViewModels.FolderSelection
{
    public enum CheckedState
    {
        UnChecked,
        Checked,
        HalfChecked
    }
}
