/*
 * Saves and restores a window's position, size and maximised state as a JSON object in user
 * settings. RestoreState centres the window when nothing usable is stored, when the virtual screen
 * size differs from the saved one, or when the saved corner lies above or left of the virtual
 * screen. Otherwise it reapplies the saved geometry and shrinks the height to fit the work area.
 * SaveState records the current geometry together with the virtual screen size that RestoreState
 * later compares.
 */
using JalviBex.Api;
using JalviBex.Tools;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace JalviBex.Settings.UI
{
    internal static class WindowStateManager
    {
        #region Private Classes

        /// <summary>
        /// Opt-in serialisation stores only the marked properties, under the snake_case names
        /// given.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private class WindowState
        {
            [JsonProperty("left")]
            public double Left { get; set; }
            [JsonProperty("top")]
            public double Top { get; set; }
            [JsonProperty("width")]
            public double Width { get; set; }
            [JsonProperty("height")]
            public double Height { get; set; }
            [JsonProperty("is_maximized")]
            public bool IsMaximized { get; set; }
            [JsonProperty("virtual_screen_width")]
            public double VirtualScreenWidth { get; set; }
            [JsonProperty("virtual_screen_height")]
            public double VirtualScreenHeight { get; set; }
        }

        #endregion Private Classes

        #region Public Static Methods

        public static void RestoreState(Window window, ISettings userSettings, string settingName)
        {
            // A default state has all sizes zero; if nothing is read it remains, and its zero
            // screen size makes the check below centre the window.
            WindowState state = new WindowState();

            if (userSettings is not null)
            {
                try
                {
                    // Restore window state from cosmos
                    state = userSettings.GetValue<WindowState>(settingName);
                }
                catch (SettingNotFoundException)
                {
                    // Read errors never stop the window from opening; they are logged and the
                    // default state is kept.
                    _logger.Info("Failed to read state from Cosmos, this is OK upon first launch");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            // The comparison is exact, so any change in total screen width or height, such as a
            // monitor added or removed, discards the saved position.
            if (state.VirtualScreenWidth != SystemParameters.VirtualScreenWidth ||
                    state.VirtualScreenHeight != SystemParameters.VirtualScreenHeight)
            {
                // Virtual screen size has changed since the window was last opened by the user
                _logger.Info("Virtual screen size has changed, resetting window positioning");
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (state.Top < SystemParameters.VirtualScreenTop || state.Left < SystemParameters.VirtualScreenLeft)
            {
                // The restored position is outside of the virtual top left corner (i.e. there was a
                // change in screen resolutions and/or the taskbar was moved etc)
                // In this case, position the window using the default location so that it is visible
                _logger.Info("Saved window position outside of virtual top left corner, resetting window positioning");
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Restore the previous position.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = state.Left;
                window.Top = state.Top;
                window.Width = state.Width;

                // Make sure that the window will never be bigger than the available desktop area without the taskbar
                if (state.Top < SystemParameters.WorkArea.Height &&
                        state.Height + state.Top > SystemParameters.WorkArea.Height)
                {
                    // Example: with a work area height of 1040, a saved Top of 800 and a saved
                    // Height of 400 reach 1200, past the bottom, so the height becomes 240, or
                    // MinHeight if that is larger; a window whose top is at or below the work area
                    // height keeps its saved height.
                    double maxHeight = SystemParameters.WorkArea.Height - state.Top;
                    window.Height = maxHeight < window.MinHeight ? window.MinHeight : maxHeight;
                }
                else
                {
                    window.Height = state.Height;
                }
            }

            // The maximised flag is applied in every branch, including after centring.
            if (state.IsMaximized)
            {
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                window.WindowState = System.Windows.WindowState.Normal;
            }
        }

        public static void SaveState(Window window, ISettings userSettings, string settingName)
        {
            var state = new WindowState
            {
                Left = window.Left,
                Top = window.Top,
                Width = window.Width,
                Height = window.Height,
                IsMaximized = window.WindowState == System.Windows.WindowState.Maximized,
                VirtualScreenWidth = SystemParameters.VirtualScreenWidth,
                VirtualScreenHeight = SystemParameters.VirtualScreenHeight
            };

            // Any exception from the store reaches the caller; MainWindow catches and logs it.
            userSettings.SetValue(settingName, state);
        }

        #endregion Methods
        #region Private Static Fields

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Private Static Fields
    }
}
