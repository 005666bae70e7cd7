/*
 * Builds gradient brushes that describe edge fades for a ScrollViewer and stores them in its
 * VerticalBrush and HorizontalBrush attached properties, where templates or styles can read them.
 * Turning Enabled on hooks ScrollChanged and builds both brushes at once. After that, scroll
 * events rebuild a brush only when an edge has just been reached or left, and changing FadeAmount
 * rebuilds both while enabled. Turning it off unhooks the handler and replaces both brushes with
 * solid black. Black stops mean fully visible and transparent stops mean faded out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObroRia.App.Controls.AttachedProperties
{
    public static class ScrollFade
    {
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
            "Enabled",
            typeof(bool),
            typeof(ScrollFade),
            new PropertyMetadata(
                false,
                EnableScrollFadeCallback
            )
        );

        /// <summary>
        /// The default is an all-black two-stop gradient, so an element read before enabling sees
        /// no fade.
        /// </summary>
        public static readonly DependencyProperty VerticalBrushProperty = DependencyProperty.RegisterAttached(
            "VerticalBrush",
            typeof(GradientBrush),
            typeof(ScrollFade),
            new PropertyMetadata(
                new LinearGradientBrush(
                    Colors.Black,
                    Colors.Black,
                    new Point(0.5, 0),
                    new Point(0.5, 1)
                )
            )
        );

		public static readonly DependencyProperty HorizontalBrushProperty = DependencyProperty.RegisterAttached(
			"HorizontalBrush",
			typeof(GradientBrush),
			typeof(ScrollFade),
			new PropertyMetadata(
				new LinearGradientBrush(
					Colors.Black,
					Colors.Black,
					new Point(0, 0.5),
					new Point(1, 0.5)
				)
			)
		);

		/// <summary>
		/// The value is used directly as a gradient offset, so it is a fraction of the brush
		/// length. The default 0.1 fades the outer tenth at each edge that has hidden content.
		/// </summary>
		public static readonly DependencyProperty FadeAmountProperty = DependencyProperty.RegisterAttached(
			"FadeAmount",
			typeof(float),
			typeof(ScrollFade),
			new PropertyMetadata(
				0.1f,
				FadeAmountChangedCallback 
			)
		);

        private static void FadeAmountChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Only ScrollViewers are handled; other elements keep the value without any effect.
            if (!(obj is ScrollViewer scrollViewer))
            {
                return;
            }

            // When disabled, the brushes are not rebuilt here; the new amount takes effect the
            // next time Enabled turns on.
            if (IsEnabled(scrollViewer))
            {
                UpdateHorizontal(scrollViewer);
                UpdateVertical(scrollViewer);
            }
        }

        private static void EnableScrollFadeCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            bool enabled = (bool)args.NewValue;

            if (!(obj is ScrollViewer scrollViewer))
            {
                return;
            }

            // A property-changed callback runs only when the value actually changes, so setting
            // true twice does not attach the handler twice.
            if (enabled)
            {
                scrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
                UpdateHorizontal(scrollViewer);
                UpdateVertical(scrollViewer);
            }
            else
            {
                scrollViewer.ScrollChanged -= ScrollViewerOnScrollChanged;
                // Both brushes return to solid black, so the whole content shows without any fade.
                ResetVertical(scrollViewer);
                ResetHorizontal(scrollViewer);
            }
        }

        private static void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                // This is the largest offset the content can reach; with an extent of 500 and a
                // viewport of 200 it is 300.
                double verticalMax = args.ExtentHeight - args.ViewportHeight;
                
                // When the vertical change gets close to zero it means one of the following conditions has occurred:
                //  1. The vertical offset is 0 (we have scrolled to the top of the content)
                //  2. The vertical offset is near the max amount (we have scrolled to the bottom of the content)
                //
                // This is more for if the screen resizes becoming increases the viewport and allowing to see all the content in the scroll viewer.
                if (Math.Abs(args.VerticalOffset) < 0.1 || 
                    Math.Abs(args.VerticalOffset - verticalMax) < 0.1 ||
                    Math.Abs(args.VerticalOffset - args.VerticalChange) < 0.1 ||
                    Math.Abs(args.VerticalOffset + Math.Abs(args.VerticalChange) - verticalMax) < 0.1)
                {
                    // The four tests cover ending at the top, ending at the bottom, starting from
                    // the top and starting from the bottom, each within 0.1 units. With a max of
                    // 300, scrolling from 0 to 40 gives offset minus change = 0, so the top fade
                    // appears. Scrolling from 40 to 80 matches none of the tests and skips the
                    // rebuild, since the brush would be identical. A size change with no scroll
                    // has a change of 0, so it rebuilds only at an edge.
                    UpdateVertical(scrollViewer);
                }

                double horizontalMax = args.ExtentWidth - args.ViewportWidth;

				// When the horizontal change gets close to zero it means one of the following conditions has occurred:
				//  1. The horizontal offset is 0 (we have scrolled to the left of the content)
				//  2. The horizontal offset is near the max amount (we have scrolled to the right of the content)
				//
				// This is more for if the screen resizes becoming increases the viewport and allowing to see all the content in the scroll viewer.
				if (Math.Abs(args.HorizontalOffset) < 0.1 ||
				    Math.Abs(args.HorizontalOffset - horizontalMax) < 0.1 ||
				    Math.Abs(args.HorizontalOffset - args.HorizontalChange) < 0.1 ||
				    Math.Abs(args.HorizontalOffset + Math.Abs(args.HorizontalChange) - horizontalMax) < 0.1
                )
				{
					// The same tests run horizontally. With a max of 300, scrolling from 300 to
					// 260 gives 260 + 40 = 300, so the right fade reappears.
					UpdateHorizontal(scrollViewer);
				}
			}
        }

		/// <summary>
		/// Builds a top-to-bottom brush whose fades appear only at edges with hidden content. With
		/// fadeAmount 0.1, at the top of long content the stops are black at 0.5, black at 0.9 and
		/// transparent at 1, which fades only the bottom. Mid-scroll, the brush also gains
		/// transparent at 0 and black at 0.1, so both ends fade.
		/// </summary>
		private static void UpdateVertical(ScrollViewer scrollViewer)
        {
            float fadeAmount = GetFadeAmount(scrollViewer);

            LinearGradientBrush brush = new LinearGradientBrush
            {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)
            };

            // The middle stop guarantees at least one stop, so the brush is solid black when
            // neither fade applies.
            brush.GradientStops.Add(new GradientStop(Colors.Black, 0.5));

            if (scrollViewer.ScrollableHeight > 0 && scrollViewer.VerticalOffset > 0)
            {
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                brush.GradientStops.Add(new GradientStop(Colors.Black, fadeAmount));
            }

            // With offset 0, viewport 200 and extent 500, the sum 200 is less than 500, so the
            // bottom fades. At offset 300 the sum equals the extent and the bottom fade is
            // dropped.
            if (scrollViewer.ScrollableHeight > 0 && scrollViewer.VerticalOffset + scrollViewer.ViewportHeight < scrollViewer.ExtentHeight)
            {
                brush.GradientStops.Add(new GradientStop(Colors.Black, 1 - fadeAmount));
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
            }

            SetVerticalBrush(scrollViewer, brush);
		}

        /// <summary>
        /// Mirrors UpdateVertical along the x axis: there is a left fade once scrolled away from
        /// the left, and a right fade while content extends past the right edge.
        /// </summary>
        private static void UpdateHorizontal(ScrollViewer scrollViewer)
        {
			float fadeAmount = GetFadeAmount(scrollViewer);

			LinearGradientBrush brush = new LinearGradientBrush
			{
				StartPoint = new Point(0, 0.5),
				EndPoint = new Point(1, 0.5)
			};

			brush.GradientStops.Add(new GradientStop(Colors.Black, 0.5));

			if (scrollViewer.ScrollableWidth > 0 && scrollViewer.HorizontalOffset > 0)
			{
				brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
				brush.GradientStops.Add(new GradientStop(Colors.Black, fadeAmount));
			}

			if (scrollViewer.ScrollableWidth > 0 && scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth < scrollViewer.ExtentWidth)
			{
				brush.GradientStops.Add(new GradientStop(Colors.Black, 1 - fadeAmount));
				brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
			}

			SetHorizontalBrush(scrollViewer, brush);
		}

		/// <summary>
		/// A single black stop makes the brush uniformly black, so its direction points have no
		/// effect and it matches the unfaded state.
		/// </summary>
		private static void ResetVertical(ScrollViewer scrollViewer)
        {
            LinearGradientBrush brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5)
            };

            brush.GradientStops.Add(new GradientStop(Colors.Black, 0.5));

			SetVerticalBrush(scrollViewer, brush);
        }
		private static void ResetHorizontal(ScrollViewer scrollViewer)
        {
            LinearGradientBrush brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5)
            };

            brush.GradientStops.Add(new GradientStop(Colors.Black, 0.5));

			SetHorizontalBrush(scrollViewer, brush);
		}

        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }
        public static bool IsEnabled(UIElement element)
        {
            return (bool) element.GetValue(EnableProperty);
        }

        public static void SetVerticalBrush(UIElement element, GradientBrush brush)
        {
            element.SetValue(VerticalBrushProperty, brush);
        }
        public static GradientBrush GetVerticalBrush(UIElement element)
        {
            return (GradientBrush) element.GetValue(VerticalBrushProperty);
        }

		public static void SetHorizontalBrush(UIElement element, GradientBrush brush)
        {
	        element.SetValue(HorizontalBrushProperty, brush);
        }
        public static GradientBrush GetHorizontalBrush(UIElement element)
        {
	        return (GradientBrush) element.GetValue(HorizontalBrushProperty);
        }

		/// <summary>
		/// Setting this goes through FadeAmountChangedCallback, which rebuilds both brushes
		/// immediately when enabled.
		/// </summary>
		public static void SetFadeAmount(UIElement element, float amount)
        {
            element.SetValue(FadeAmountProperty, amount);
        }

        public static float GetFadeAmount(UIElement element)
        {
            return (float) element.GetValue(FadeAmountProperty);
        }
    }
}
