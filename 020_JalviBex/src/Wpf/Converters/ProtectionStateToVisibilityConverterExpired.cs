using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Wpf.Converters
{
    /// <summary>
    /// Visible while the protection state (the product status string, e.g. "ExpiredAndDisabled")
    /// tells that protection is expired; otherwise Collapsed.
    /// </summary>
    public class ProtectionStateToVisibilityConverterExpired : IValueConverter
    {
        private readonly string[] _visibleStates;

        public ProtectionStateToVisibilityConverterExpired() : this("Expired", "ExpiredAndDisabled")
        {
        }

        /// <summary>
        /// Derived converters pass their own state names. Matching is exact and case-sensitive, so
        /// "expired" or " Expired" stays Collapsed.
        /// </summary>
        protected ProtectionStateToVisibilityConverterExpired(params string[] visibleStates)
        {
            _visibleStates = visibleStates;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value, such as an enum, is always Collapsed.
            return value is string state && _visibleStates.Contains(state) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
