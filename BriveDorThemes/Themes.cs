namespace BriveDorThemes
{
    /// <summary>Colour schemes of the applications.</summary>
    public enum Themes
    {
        Light,
        Dark
    }
}
