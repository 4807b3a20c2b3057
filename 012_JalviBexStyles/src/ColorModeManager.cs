using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using NLog;

namespace JalviBex.Styles
{
    /// <summary>
    /// Follows the colour mode of the operating system: high contrast, the dark app theme or light.
    /// </summary>
    public static class ColorModeManager
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private static ColorMode _mode;

        static ColorModeManager()
        {
            // The mode is read once, on first use; after that only system events update it.
            _mode = DetectColorMode();
            // Both event sources call Refresh. Refresh raises only on a real change, so duplicate
            // notifications do no harm.
            SystemParameters.StaticPropertyChanged += (s, e) => Refresh();
            SystemEvents.UserPreferenceChanged += (s, e) => Refresh();
        }

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static ColorMode Mode
        {
            get { return _mode; }
        }

        public static ColorMode DetectColorMode()
        {
            // High contrast takes priority over the app theme.
            if (SystemParameters.HighContrast)
            {
                return ColorMode.HighContrast;
            }

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                {
                    // Only an integer value of 0 means dark. A missing key, a missing value or
                    // another type gives Light.
                    if (key?.GetValue("AppsUseLightTheme") is int useLightTheme && useLightTheme == 0)
                    {
                        return ColorMode.Dark;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Failed to read the app theme");
            }

            return ColorMode.Light;
        }

        private static void Refresh()
        {
            var mode = DetectColorMode();
            if (mode == _mode)
            {
                return;
            }

            _mode = mode;
            // A static event named StaticPropertyChanged, raised with a null sender, lets WPF
            // bindings to the static Mode update.
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("Mode"));
        }
    }
}
