/*
 * Keeps the main window's size, position, state and startup location as numbers in a settings
 * folder for each profile. The constructor fills each property through Read, which falls back to a
 * default when the stored text is missing or is not a number. Save writes the properties back
 * through Write under the same keys and section.
 */
using System;
using System.Globalization;
using System.Windows;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;

namespace BriveDor.Views.UserPreferences
{
    /// <summary>
    /// Size, place and state of the main window, kept per Windows profile in the common settings
    /// (section MainWindow); read on construction, written by Save.
    /// </summary>
    public class UserPreferences
    {
        private const string Section = "MainWindow";
        private readonly Util util = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath);

        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public WindowState WindowState { get; set; }
        public WindowStartupLocation StartUpLocation { get; set; }

        public UserPreferences()
        {
            WindowHeight = Read("WindowHeight", 700);
            WindowWidth = Read("WindowWidth", 1100);
            // The default centres the window vertically in the work area, using the height read
            // just before, and never goes below 0; a 1040-high work area and a 700-high window
            // give 170.
            WindowTop = Read("WindowTop", Math.Max(0, (SystemParameters.WorkArea.Height - WindowHeight) / 2));
            WindowLeft = Read("WindowLeft", Math.Max(0, (SystemParameters.WorkArea.Width - WindowWidth) / 2));
            // Enums are stored as integers, so the double from Read is cast to int and then to the
            // enum; a stored number that names no state still converts.
            WindowState = (WindowState)(int)Read("WindowState", (int)WindowState.Normal);
            // A minimized window would start hidden; it starts normal instead.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            StartUpLocation = (WindowStartupLocation)(int)Read("StartUpLocation", (int)WindowStartupLocation.Manual);
        }

        public void Save()
        {
            Write("WindowHeight", WindowHeight);
            Write("WindowWidth", WindowWidth);
            Write("WindowTop", WindowTop);
            Write("WindowLeft", WindowLeft);
            Write("WindowState", (int)WindowState);
            Write("StartUpLocation", (int)StartUpLocation);
        }

        private string Folder
        {
            // Built on every access from the app-data root, the common folder name and the current
            // profile name with special characters stripped, so each profile gets its own folder.
            get { return util.APPDATA_PATH + util.IBCOMMON + "\\" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + "\\"; }
        }

        private double Read(string key, double fallback)
        {
            string value = string.Empty;
            util.ReadUserProfile(Folder, util.IBWINIDRIVEINI, Section, key, ref value);
            // The invariant culture makes '1100.5' parse the same on machines that use a decimal
            // comma, and Write formats with the same culture; empty or non-numeric text returns
            // the fallback.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : fallback;
        }

        private void Write(string key, double value)
        {
            util.WriteUserProfile(Folder, util.IBWINIDRIVEINI, Section, key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
