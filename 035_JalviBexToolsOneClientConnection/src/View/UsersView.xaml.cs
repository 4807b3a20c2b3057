/*
 * Holds the code-behind of the users view, which only loads its XAML. It also holds a one-way
 * converter that shows a UserType through its DisplayName extension.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Tools.OneClient.ConnectionChecker.View
{
    public partial class UsersView
    {
        public UsersView()
        {
            InitializeComponent();
        }
    }

    class UserTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converts only a UserType bound to a string-compatible target; other inputs return
            // UnsetValue so the binding falls back.
            if (value is UserType userType && targetType.IsAssignableFrom(typeof(string)))
            {
                return userType.DisplayName();
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back-conversion is not supported, so bindings that use this converter must be
            // one-way.
            throw new NotImplementedException();
        }
    }
}
