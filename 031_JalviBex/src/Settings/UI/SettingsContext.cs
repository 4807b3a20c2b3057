namespace JalviBex.Settings.UI
{
    using JalviBex.Api;

    /// <summary>
    /// Wrapper class that wraps Settings Api interfaces for System (<see cref="ISettings"/>) and User (<see cref="ISettings"/>) settings
    /// </summary>
    public class SettingsContext
    {
        /// <summary>
        /// Creates new instance
        /// </summary>
        /// <param name="systemSettings">Instance of <see cref="ISettings"/> for System settings</param>
        /// <param name="userSettings">Instance of <see cref="ISettings"/> for User settings</param>
        public SettingsContext(ISettings systemSettings, ISettings userSettings)
        {
            // Neither settings interface is checked for null; pages must cope with either being
            // absent.
            SystemSettings = systemSettings;
            // Both values are fixed after construction, so one context can be shared by every page
            // built from it.
            UserSettings = userSettings;
        }


        /// <summary>
        /// System ISettings
        /// </summary>
        public ISettings SystemSettings { get; private set; }

        /// <summary>
        /// User ISettings
        /// </summary>
        public ISettings UserSettings { get; private set; }
    }
}
