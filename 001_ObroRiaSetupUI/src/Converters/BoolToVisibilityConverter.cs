/*
 * Converts a bound bool to Visibility for WPF bindings. True gives Visible, and anything else,
 * including null or a non-bool value, gives Collapsed. The converter parameter "inverse" swaps the
 * two results. ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ObroRia.Setup.UI.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value)
            {
                return (parameter?.ToString() == "inverse") ? Visibility.Collapsed : Visibility.Visible;
            }
            return (parameter?.ToString() == "inverse") ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
