namespace BriveDorThemes
{
    /// <summary>The application's colour themes.</summary>
    public enum Themes
    {
        Light,
        Dark
    }
}
