using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace BriveDorThemes
{
    /// <summary>
    /// Follows the Windows app colour setting (light or dark): puts the matching resource
    /// dictionary into the application's resources, colours windows with it, and tells
    /// listeners when the user switches.
    /// </summary>
    public class ThemeManager
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private ResourceDictionary currentDictionary;

        private ThemeManager()
        {
        }

        public delegate void ThemeChangedEventHandler(Themes currTheme);

        public static ThemeManager Instance { get; private set; }

        public event ThemeChangedEventHandler ThemeChanged;

        public Themes CurrentTheme { get; private set; }

        /// <summary>Loads the theme of the current Windows setting and starts following its changes.</summary>
        public static void Initialize()
        {
            if (Instance != null)
                return;
            Instance = new ThemeManager();
            Instance.Apply(ReadSystemTheme());
            SystemEvents.UserPreferenceChanged += (s, e) =>
            {
                if (e.Category == UserPreferenceCategory.General && ReadSystemTheme() != Instance.CurrentTheme)
                    Application.Current?.Dispatcher.Invoke(() => Instance.Apply(ReadSystemTheme()));
            };
        }

        /// <summary>Colours the window with the current theme, now and after each switch.</summary>
        public void ApplyThemeToWindow(Window window)
        {
            window.SetResourceReference(Control.BackgroundProperty, "WindowBackgroundBrush");
            window.SetResourceReference(Control.ForegroundProperty, "WindowForegroundBrush");
        }

        private void Apply(Themes theme)
        {
            CurrentTheme = theme;
            var dictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/BriveDorThemes;component/Themes/" + theme + ".xaml", UriKind.Absolute)
            };
            var resources = Application.Current?.Resources;
            if (resources != null)
            {
                if (currentDictionary != null)
                    resources.MergedDictionaries.Remove(currentDictionary);
                resources.MergedDictionaries.Add(dictionary);
            }
            currentDictionary = dictionary;
            ThemeChanged?.Invoke(theme);
        }

        /// <summary>Dark when Windows is set to dark app mode (AppsUseLightTheme = 0).</summary>
        private static Themes ReadSystemTheme()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                return key?.GetValue("AppsUseLightTheme") is int light && light == 0 ? Themes.Dark : Themes.Light;
            }
        }
    }
}
