/*
 * A WPF user control that shows a favicon image over a coloured placeholder with text. Each public
 * dependency property has a change callback that pushes the new value into a named element from
 * the XAML, such as PlaceholderTextBlock, PlaceholderRectangle or FaviconImage. Callbacks run only
 * when a value changes, never for the registered default, so the elements keep whatever the XAML
 * gave them until a property is set.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// Interaction logic for Favicon.xaml
    /// </summary>
    public partial class Favicon : UserControl
    {
        public Favicon()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(Favicon),
                new PropertyMetadata(null, new PropertyChangedCallback(OnPlaceholderTextChanged)));

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        private static void OnPlaceholderTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The pattern match casts the sender and guards against any other owner; every
            // callback below uses the same guard.
            if (!(obj is Favicon favicon))
            {
                return;
            }

            // The new value is copied as is, so setting null clears the text block.
            favicon.PlaceholderTextBlock.Text = (string)args.NewValue;
        }

        public static readonly DependencyProperty PlaceholderColourProperty =
            DependencyProperty.Register("PlaceholderColour", typeof(string), typeof(Favicon),
                new PropertyMetadata(null, new PropertyChangedCallback(OnPlaceholderColourChanged)));

        public string PlaceholderColour
        {
            get => (string)GetValue(PlaceholderColourProperty);
            set => SetValue(PlaceholderColourProperty, value);
        }

        private static void OnPlaceholderColourChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon favicon))
            {
                return;
            }

            // A null or empty string leaves the existing fill in place instead of clearing it.
            if (args.NewValue is string colourString && !string.IsNullOrEmpty(colourString))
            {
                // ColorConverter accepts named colours or hex strings such as "#FF8800", and
                // throws on a string it cannot parse.
                favicon.PlaceholderRectangle.Fill =
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(colourString));
            }
        }

        public static readonly DependencyProperty FaviconFileProperty =
            DependencyProperty.Register("FaviconFile", typeof(string), typeof(Favicon),
                new PropertyMetadata(null, new PropertyChangedCallback(OnFaviconFileChanged)));

        public string FaviconFile
        {
            get => (string)GetValue(FaviconFileProperty);
            set => SetValue(FaviconFileProperty, value);
        }

        private static void OnFaviconFileChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon favicon))
            {
                return;
            }

            if (args.NewValue is string path && !string.IsNullOrEmpty(path))
            {
                if (!Path.IsPathRooted(path))
                {
                    path = @"pack://application:,,,/Obroria.App;component/" + path;
                }
                favicon.FaviconImage.Source = new ImageSourceConverter().ConvertFrom(path) as ImageSource;
            }
            else
            {
                // Clearing the property or setting it to an empty string removes the image, so
                // only the placeholder shows.
                favicon.FaviconImage.Source = null;
            }
        }

        public static readonly DependencyProperty OutlineThicknessProperty =
            DependencyProperty.Register("OutlineThickness", typeof(int), typeof(Favicon),
                new PropertyMetadata(0, new PropertyChangedCallback(OnOutlineThicknessChanged)));

        public int OutlineThickness
        {
            get => (int)GetValue(OutlineThicknessProperty);
            set => SetValue(OutlineThicknessProperty, value);
        }

        private static void OnOutlineThicknessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon favicon))
            {
                return;
            }

            favicon.OutlineThickness = (int) args.NewValue;
        }

        public static readonly DependencyProperty PlaceholderFontSizeProperty =
            DependencyProperty.Register("PlaceholderFontSize", typeof(int), typeof(Favicon),
                new PropertyMetadata(22, new PropertyChangedCallback(OnPlaceholderFontSizeChanged)));

        public int PlaceholderFontSize
        {
            get => (int)GetValue(PlaceholderFontSizeProperty);
            set => SetValue(PlaceholderFontSizeProperty, value);
        }

        private static void OnPlaceholderFontSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon favicon))
            {
                return;
            }

            // This check returns early on any value that is not an int.
            if (!(args.NewValue is int sizeValue))
            {
                return;
            }

            favicon.PlaceholderFontSize = sizeValue;
            // Margin is a Thickness struct, so it is copied, edited and assigned back; changing it
            // in place would not update the element.
            var margin = favicon.PlaceholderTextBlock.Margin;
            // The top offset is a tenth of the font size, so a size of 30 gives a top margin of 3.
            // The default of 22 would give 2.2, but it only applies once the size is explicitly
            // set.
            margin.Top = sizeValue * 0.1;
            favicon.PlaceholderTextBlock.Margin = margin;
        }
    }
}
