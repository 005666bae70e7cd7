/*
 * Gives a ScrollViewer a writable horizontal offset, so a binding or a storyboard can drive the
 * scroll position. Each change to the property is passed on to ScrollToHorizontalOffset.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Controls
{
    public class AnimatingScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The property is registered with RegisterAttached, so any DependencyObject can hold it,
        /// but the callback scrolls only an AnimatingScrollViewer.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalScrollOffset",
                                                typeof(double),
                                                typeof(AnimatingScrollViewer),
                                                new PropertyMetadata(HorizontalScrollOffsetPropertyChanged));

        public double HorizontalScrollOffset
        {
            get => (double) GetValue(HorizontalScrollOffsetProperty);
            set => SetValue(HorizontalScrollOffsetProperty, value);
        }

        private static void HorizontalScrollOffsetPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // On other objects the value is stored and nothing scrolls.
            if (obj is AnimatingScrollViewer viewer)
            {
                viewer.ScrollToHorizontalOffset((double) e.NewValue);
            }
        }
    }
}
