using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObroRia.App.ValueConverters
{
    /// <summary>
    /// A set date (such as a trash date) shows the element; null or the default date collapses it.
    /// </summary>
    public class DateTimeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTime date when date != default(DateTime):
                case DateTimeOffset offset when offset != default(DateTimeOffset):
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
