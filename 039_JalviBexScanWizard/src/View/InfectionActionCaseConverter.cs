/*
 * One-way binding converter that turns a scan action string into localized, upper-cased display
 * text taken from application resources.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace JalviBex.ScanWizard.View
{
    public class InfectionActionCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string key = "";

                // Matching ignores case: "Quarantine" and "quarantine" both select
                // ScanWizard.ResultActionQuarantine.
                string scanResultAction = value.ToString().ToUpperInvariant();
                if (scanResultAction == "NONE")
                {
                    key = "ScanWizard.ResultActionNone";
                }
                else if (scanResultAction == "CLEAN")
                {
                    key = "ScanWizard.ResultActionClean";
                }
                else if (scanResultAction == "QUARANTINE")
                {
                    key = "ScanWizard.ResultActionQuarantine";
                }
                else if (scanResultAction == "EXCLUDE")
                {
                    key = "ScanWizard.ResultActionExclude";
                }
                else if (scanResultAction == "DELETE")
                {
                    key = "ScanWizard.ResultActionDelete";
                }

                // TryFindResource returns null for a missing key; the raw action is shown instead.
                var translatedAction = Application.Current.TryFindResource(key) as string;
                // Upper-cased with the binding's culture. For example, an action "delete" whose
                // resource is missing is shown as "DELETE".
                return (translatedAction ?? value.ToString()).ToUpper(culture);
            }
            else
            {
                // Non-string input returns this literal text rather than UnsetValue, so the text
                // appears in the bound control.
                return "Value is not string";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("InfectionActionCaseConverter can only be used for one way conversion.");
        }
    }
}
