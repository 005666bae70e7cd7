/*
 * Binding converter that inverts a bool value in both directions and passes any non-bool value
 * through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObroRia.App.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool) value;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so Convert serves for both directions.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
