namespace BriveDor.ViewModels.AElmeRas
{
    /// <summary>
    /// The AI assistants whose data the AI backup screens back up and restore; picks the inner
    /// screen shown in AElmeRaMainControl.
    /// </summary>
    public enum AElmeRaControlType
    {
        Claude,
        Cursor,
        Cline,
        Codex
    }
}
