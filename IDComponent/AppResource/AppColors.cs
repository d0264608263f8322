using System.Drawing;

namespace IDComponent.AppResource
{
    /// <summary>Colours shared by the WinForms screens.</summary>
    public static class AppColors
    {
        public static readonly Color APP_BACKGRND = Color.White;
    }
}
