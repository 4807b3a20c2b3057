/*
 * Maps a bound Action value to visibility for WPF bindings, one way only. Only Action.Exclude
 * gives Visible; null, other actions and non-Action values give Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.ActionOnInfectionUI
{
    internal class ActionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var action = value as Action?;
            if (action != null)
            {
                return action.Value == Action.Exclude ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack throws, so bindings that use this converter must stay one-way.
            throw new NotImplementedException();
        }
    }
}
