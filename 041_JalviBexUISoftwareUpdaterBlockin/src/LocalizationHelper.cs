namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    using System;
    using System.Windows;

    /// <summary>
    /// System controls text localization helper.
    /// </summary>
    public class LocalizationHelper
    {
        /// <summary>
        /// System control reference.
        /// </summary>
        private FrameworkElement _element;

        /// <summary>
        /// Creates a new instance of a LocalizationHelper.
        /// </summary>
        /// <param name="element">A system control.</param>
        public LocalizationHelper(FrameworkElement element)
        {
            // The message text is passed as the parameter name, since this overload takes only a
            // name.
            if (element == null)
            {
                throw new ArgumentNullException("Element is null");
            }

            _element = element;
        }

        /// <summary>
        /// Gets a string resource by key. If no resource is found, falls back to a default value.
        /// </summary>
        /// <param name="key">A key of a string resource.</param>
        /// <param name="defaultValue">A default value if no string resource is found.</param>
        /// <returns>A string resource found by key or default value if nothing was found.</returns>
        public string GetLocalization(string key, string defaultValue)
        {
            // Searches up the element tree and then application resources; a resource that is not
            // a string counts as missing.
            var r = _element.TryFindResource(key) as String;
            if (r != null)
            {
                return r;
            }

            return defaultValue;
        }
    }
}
