/*
 * Holds an icon image together with a coloured placeholder rectangle and placeholder text. Each
 * dependency property has a change callback that copies its new value into a named element from
 * the XAML: text into PlaceholderTextBlock, a parsed colour into PlaceholderRectangle, an image
 * source into FaviconImage and a font-size-based margin onto the text. WPF runs these callbacks
 * only when a value changes, so defaults never reach the elements and the markup's own values hold
 * until a property is set.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace ObroRia.App.Controls
{
    #region custom dependency properties

    public partial class Favicon
    {
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(nameof(PlaceholderText),
            typeof(string), typeof(Favicon), new PropertyMetadata(null, OnPlaceholderTextChanged));

        public static readonly DependencyProperty PlaceholderColourProperty =
            DependencyProperty.Register(nameof(PlaceholderColour), typeof(string), typeof(Favicon),
                new PropertyMetadata(null, OnPlaceholderColourChanged));

        public static readonly DependencyProperty FaviconFileProperty = DependencyProperty.Register(nameof(FaviconFile),
            typeof(string), typeof(Favicon), new PropertyMetadata(null, OnFaviconFileChanged));

        public static readonly DependencyProperty OutlineThicknessProperty =
            DependencyProperty.Register(nameof(OutlineThickness), typeof(int), typeof(Favicon),
                new PropertyMetadata(0, OnOutlineThicknessChanged));

        /// <summary>
        /// Default 22; the margin callback does not run for this default, only after a change.
        /// </summary>
        public static readonly DependencyProperty PlaceholderFontSizeProperty =
            DependencyProperty.Register(nameof(PlaceholderFontSize), typeof(int), typeof(Favicon),
                new PropertyMetadata(22, OnPlaceholderFontSizeChanged));
    }

    #endregion

    #region properties

    public partial class Favicon
    {
        public Favicon()
        {
            InitializeComponent();
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        private static void
            OnPlaceholderTextChanged(DependencyObject obj,
                DependencyPropertyChangedEventArgs args)
        {
            if (obj is Favicon control)
            {
                control.PlaceholderTextBlock.Text = (string)args.NewValue;
            }
        }

        public string PlaceholderColour
        {
            get => (string)GetValue(PlaceholderColourProperty);
            set => SetValue(PlaceholderColourProperty, value);
        }

        private static void OnPlaceholderColourChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon control))
            {
                return;
            }

            // A null or empty colour leaves the current fill. Any other string goes through
            // ColorConverter, so names such as "Red" and forms such as "#FF336699" work, while a
            // string it cannot parse throws.
            if (args.NewValue is string colour && !string.IsNullOrEmpty(colour))
            {
                control.PlaceholderRectangle.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colour));
            }
        }

        public string FaviconFile
        {
            get => (string)GetValue(FaviconFileProperty);
            set => SetValue(FaviconFileProperty, value);
        }

        private static void OnFaviconFileChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon control))
            {
                return;
            }

            var link = args.NewValue as string;
            var source = link;
            if (link != null && !string.IsNullOrEmpty(source))
            {
                // Rooted paths load from disk as given. Relative ones resolve as resources of the
                // Obroria.App assembly.
                if (!Path.IsPathRooted(source))
                {
                    source = $"pack://application:,,,/Obroria.App;component/{source}";
                }

                // ImageSourceConverter turns the path or pack URI into an image; a result that is
                // not an ImageSource leaves Source null.
                control.FaviconImage.Source = new ImageSourceConverter().ConvertFrom(source) as ImageSource;
                return;
            }

            // A null or empty FaviconFile clears the image.
            control.FaviconImage.Source = null;
        }

        public int OutlineThickness
        {
            get => (int)GetValue(OutlineThicknessProperty);
            set => SetValue(OutlineThicknessProperty, value);
        }

        private static void OnOutlineThicknessChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon control))
            {
                return;
            }

            control.OutlineThickness = (int)args.NewValue;
        }

        public int PlaceholderFontSize
        {
            get => (int)GetValue(PlaceholderFontSizeProperty);
            set => SetValue(PlaceholderFontSizeProperty, value);
        }

        private static void OnPlaceholderFontSizeChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Favicon control))
            {
                return;
            }

            if (args.NewValue is int placeholderSize)
            {
                control.PlaceholderFontSize = placeholderSize;
                // The top margin is one tenth of the font size, so 22 gives 2.2. Margin is a
                // Thickness struct, so it is copied, changed and assigned back, keeping the other
                // three sides.
                var transform = control.PlaceholderTextBlock.Margin;
                transform.Top = placeholderSize * 0.1;
                control.PlaceholderTextBlock.Margin = transform;
            }
        }
    }

    #endregion
}
