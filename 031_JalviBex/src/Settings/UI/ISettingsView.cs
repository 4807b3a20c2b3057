namespace JalviBex.Settings.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Description of settings plugins required objects and properties
    /// </summary>
    public interface ISettingsView
    {
        /// <summary>
        /// Is visible plugin or not.
        /// Based on this property, plugin will be available or hidden
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Icon image, which will be visible in Title list
        /// </summary>
        FrameworkElement Icon { get; }

        /// <summary>
        /// Actual view for the plugin
        /// </summary>
        UserControl View { get; }

        /// <summary>
        /// Text, which will be visible in Title list of Settings UI
        /// </summary>
        string Title { get; }

        /// <summary>
        /// It is not actually required for plugin instance, but it has to conform to complete interface
        /// </summary>
        object Parameters { get; set; }
    }
}
