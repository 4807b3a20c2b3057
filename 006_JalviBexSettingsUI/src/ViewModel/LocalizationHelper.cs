/*
 * Looks up localized strings as resources reachable from one WPF element. It falls back to a
 * default when the resource is missing or is not a string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace JalviBex.Settings.UI.ViewModel
{
    public class LocalizationHelper
    {
        private FrameworkElement _element;

        public LocalizationHelper(FrameworkElement element)
        {
            _element = element;
        }

        public string GetLocalization(string key)
        {
            // The default fallback is the key prefixed with "►", e.g. "Foo" gives "►Foo" when no
            // resource is found.
            return this.GetLocalization(key, "►" + key);
        }

        [SuppressMessage("Microsoft.Design", "CA1031: DoNotCatchGeneralExceptionTypes", Justification = "Reliability is key role in settings")]
        public string GetLocalization(string key, string defaultValue)
        {
            // With no element it returns null, not the default, so callers can receive null.
            if (_element == null)
            {
                return null;
            }

            var localization = _element.TryFindResource(key) as string;
            return localization ?? defaultValue;
        }
    }
}
