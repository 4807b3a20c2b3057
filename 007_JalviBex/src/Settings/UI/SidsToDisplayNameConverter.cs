/*
 * Converts a list of SID strings into account names for a one-way WPF binding. Convert passes each
 * entry through FindDisplayName and drops any entry that yields no name.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Settings.UI
{
    [ValueConversion(typeof(string), typeof(string))]
    class SidsToDisplayNameConverter : IValueConverter
    {
        static Logger _logger = LogManager.GetCurrentClassLogger();

        string FindDisplayName(string sidStr)
        {
            try
            {
                var sid = new SecurityIdentifier(sidStr);
                // Only account SIDs are translated; any other SID falls through to the null
                // return.
                if (sid.IsAccountSid())
                {
                    return sid.Translate(typeof(NTAccount)).Value;
                }
            }
            catch (Exception ee)
            {
                // Malformed SID strings and failed translations are logged rather than thrown, so
                // one bad entry cannot fail the whole conversion.
                _logger.Error(ee);
            }
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                List<string> displayNameValues = new List<string>();
                foreach (var sid in value as List<string>)
                {
                    string displayName = FindDisplayName(sid);
                    // Skipped entries make the result shorter than the input, so positions no
                    // longer match the input index by index.
                    if (!String.IsNullOrEmpty(displayName))
                    {
                        displayNameValues.Add(displayName);
                    }
                }
                return displayNameValues;
            }
            // A null input returns UnsetValue, so the binding uses its FallbackValue or the
            // property default.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display names are never mapped back to SIDs.
            throw new NotSupportedException();
        }
    }
}
