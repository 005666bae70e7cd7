/*
 * Maps a bound value to Visibility by a null check only. Null gives Collapsed, and any other
 * value, even an empty string, gives Visible. The parameter "inverse" swaps the two results.
 * ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ObroRia.Setup.UI.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return (parameter?.ToString() == "inverse") ? Visibility.Visible : Visibility.Collapsed;
            }
            return (parameter?.ToString() == "inverse") ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
