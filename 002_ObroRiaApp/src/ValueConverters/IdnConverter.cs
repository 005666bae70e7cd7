using System;
using System.Globalization;
using System.Windows.Data;

namespace ObroRia.App.ValueConverters
{
    /// <summary>
    /// Shows an internationalised host name in Unicode: "http://xn--bcher-kva.example/a" becomes
    /// "http://bücher.example/a". Text that is not such a URL or host is returned unchanged.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class IdnConverter : IValueConverter
    {
        private readonly IdnMapping _mapping = new IdnMapping();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text) || string.IsNullOrEmpty(text))
            {
                return value;
            }

            try
            {
                if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
                {
                    var unicodeHost = _mapping.GetUnicode(uri.Host);
                    return ReplaceHost(text, uri.Host, unicodeHost);
                }

                return _mapping.GetUnicode(text);
            }
            catch (ArgumentException)
            {
                return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text) || string.IsNullOrEmpty(text))
            {
                return value;
            }

            try
            {
                return _mapping.GetAscii(text);
            }
            catch (ArgumentException)
            {
                return text;
            }
        }

        private static string ReplaceHost(string text, string asciiHost, string unicodeHost)
        {
            var index = text.IndexOf(asciiHost, StringComparison.OrdinalIgnoreCase);
            return index < 0 ? text : text.Substring(0, index) + unicodeHost + text.Substring(index + asciiHost.Length);
        }
    }
}
