using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BriveDorThemes
{
    public delegate void ThemeChangedHandler(Themes currTheme);

    /// <summary>
    /// The current theme of the WPF programs: its colours stand in the application's resources
    /// (keys "ThemeBackground"/"ThemeForeground"), windows take them, and ThemeChanged tells open
    /// views to refresh.
    /// </summary>
    public class ThemeManager
    {
        public static ThemeManager Instance { get; private set; }

        public event ThemeChangedHandler ThemeChanged;

        public Themes CurrentTheme { get; private set; }

        /// <summary>Creates the manager with the light theme and puts its colours into the application's resources.</summary>
        public static void Initialize()
        {
            if (Instance == null)
                Instance = new ThemeManager();
            Instance.ApplyTheme(Themes.Light);
        }

        /// <summary>Switches the theme, updates the application's resources and raises ThemeChanged.</summary>
        public void ApplyTheme(Themes theme)
        {
            CurrentTheme = theme;
            if (Application.Current != null)
            {
                ResourceDictionary colours = new ResourceDictionary
                {
                    ["ThemeBackground"] = new SolidColorBrush(theme == Themes.Dark ? Color.FromRgb(32, 32, 32) : Colors.White),
                    ["ThemeForeground"] = new SolidColorBrush(theme == Themes.Dark ? Colors.White : Color.FromRgb(32, 32, 32))
                };
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(colours);
            }
            ThemeChanged?.Invoke(theme);
        }

        /// <summary>Gives a window the theme's background and foreground.</summary>
        public void ApplyThemeToWindow(Window window)
        {
            if (window == null || Application.Current == null)
                return;
            window.SetResourceReference(Control.BackgroundProperty, "ThemeBackground");
            window.SetResourceReference(Control.ForegroundProperty, "ThemeForeground");
        }
    }
}
