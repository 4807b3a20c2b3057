/*
 * Two one-way WPF value converters turn an action name string into a brush and into a description
 * text for display. Both compare the invariant upper-cased value, so matching ignores case, and a
 * value that is not a string or not a listed name gets a fixed fallback; converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Sorts action names into three brush groups: CLEAN and RENAME share one colour, QUARANTINE,
    /// EXCLUDE and DISINFECT another, and DELETE a third.
    /// </summary>
    public class InfectionActionColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string value, such as an enum, skips every match and gets the fallback
            // brush.
            if (value is string)
            {
                if (value.ToString().ToUpperInvariant() == "CLEAN" || value.ToString().ToUpperInvariant() == "RENAME")
                {
                    // A new brush is built on every call, so no brush instance is shared between
                    // bound elements.
                    return new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 190, 95));
                }
                if (value.ToString().ToUpperInvariant() == "QUARANTINE" || value.ToString().ToUpperInvariant() == "EXCLUDE" || value.ToString().ToUpperInvariant() == "DISINFECT")
                {
                    return new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 186, 255));
                }
                if (value.ToString().ToUpperInvariant() == "DELETE")
                {
                    return new SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 54, 54));
                }
            }
            // Fallback for unlisted names, e.g. "none" upper-cases to "NONE", matches nothing here
            // and gets grey (119,119,119).
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 119, 119));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since a two-way binding would
            // throw here when the target changes.
            throw new NotSupportedException("InfectionActionConverter can only be used for one way conversion.");
        }
    }

    /// <summary>
    /// Looks up the description text for each action name in the application resources.
    /// </summary>
    public class InfectionActionDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (value.ToString().ToUpperInvariant() == "CLEAN")
                {
                    // TryFindResource gives null for a missing key, and the cast gives null for a
                    // non-string resource, so the bound text can be null instead of the fallback
                    // message.
                    return Application.Current.TryFindResource("ScanWizard.ExpandedClean") as string;
                }
                else if (value.ToString().ToUpperInvariant() == "RENAME")
                {
                    // RENAME, like DISINFECT below, gives an empty description rather than the
                    // fallback message.
                    return "";
                }
                else if (value.ToString().ToUpperInvariant() == "QUARANTINE")
                {
                    return Application.Current.TryFindResource("ScanWizard.ExpandedQuarantine") as string;
                }
                else if (value.ToString().ToUpperInvariant() == "EXCLUDE")
                {
                    return Application.Current.TryFindResource("ScanWizard.ExpandedExclude") as string;
                }
                else if (value.ToString().ToUpperInvariant() == "DISINFECT")
                {
                    return "";
                }
                else if (value.ToString().ToUpperInvariant() == "DELETE")
                {
                    return Application.Current.TryFindResource("ScanWizard.ExpandedDelete") as string;
                }
                else if (value.ToString().ToUpperInvariant() == "NONE")
                {
                    return Application.Current.TryFindResource("ScanWizard.ExpandedNone") as string;
                }
            }
            // Reached for non-string values and unlisted names; unlike the others, this text is
            // fixed English and not a resource.
            return "Action description could not be found.";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("InfectionActionDescriptionConverter can only be used for one way conversion.");
        }
    }
}
