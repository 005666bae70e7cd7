/*
 * Wraps a Windows Forms Screen to give WPF code its geometry, scaling pixel values by PixelFactor,
 * the ratio of 96 to the screen's effective horizontal DPI. Static lookups find a screen from a
 * window handle or from a point. The point lookup first tests each screen's scaled bounds and
 * falls back to the nearest screen, while the legacy lookup goes straight to the nearest.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using ObroRia.App.Extensions;
using Rect = System.Windows.Rect;

namespace ObroRia.App.Util
{
    internal class WpfScreen
    {
        private Screen Screen
        {
            get;
        }

        public WpfScreen(System.Windows.Forms.Screen screen)
        {
            Screen = screen;
        }

        public Rect WorkingArea => this.GetRect(this.Screen.WorkingArea);

        public bool IsPrimary => this.Screen.Primary;

        public string DeviceName => this.Screen.DeviceName;

        /// <summary>
        /// Unlike WorkingArea, the reference edges are raw pixels and are not scaled.
        /// </summary>
        public double RefTop => this.Screen.Bounds.Top;

        public double RefLeft => this.Screen.Bounds.Left;

        /// <summary>
        /// For example, 144 DPI gives 96/144 ≈ 0.667, so a 1920-pixel width becomes 1280.
        /// </summary>
        public double PixelFactor => 96d / ScreenExtensions.GetDpi(this.Screen, ScreenExtensions.DpiType.Effective).Item1;

        public System.Drawing.Rectangle Bounds => this.Screen.Bounds;

        public static WpfScreen GetScreenFrom(Window window)
        {
            var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(window);
            var screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
            var wpfScreen = new WpfScreen(screen);

            return wpfScreen;
        }

        public static WpfScreen GetScreenFrom(Point point)
        {
            // Math.Round uses banker's rounding here, so 2.5 becomes 2 and 3.5 becomes 4.
            int x = (int)Math.Round(point.X);
            int y = (int)Math.Round(point.Y);

            // are we inside of the bounds?
            foreach (System.Windows.Forms.Screen curScreen in System.Windows.Forms.Screen.AllScreens)
            {
                var wpfScreen = new WpfScreen(curScreen);

                // Screens are tested in AllScreens order, and the first whose scaled bounds
                // contain the point wins.
                if (WpfScreen.WithinBounds(x, y, wpfScreen))
                {
                    return wpfScreen;
                }
            }

            // otherwise, get nearest
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y));
            // The fallback passes the rounded coordinates to Screen.FromPoint unscaled, as pixels.
            var nearestWpfScreen = new WpfScreen(screen);
            return nearestWpfScreen;
        }

        public static WpfScreen GetLegacyScreenFrom(Point point)
        {
            int x = (int)Math.Round(point.X);
            int y = (int)Math.Round(point.Y);

            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y));
            var nearestWpfScreen = new WpfScreen(screen);
            return nearestWpfScreen;
        }

        public static bool WithinBounds(int x, int y, WpfScreen s)
        {
            return WpfScreen.WithinHorizontalBounds(x, s) && WpfScreen.WithinVerticalBounds(y, s);
        }

        public static bool WithinHorizontalBounds(int x, WpfScreen s)
        {
            // Both edges are inclusive and scaled by this screen's own factor. With X 1920, width
            // 1920 and factor 0.5, x is accepted from 960 to 1920, so a point on a shared edge
            // matches whichever screen is tested first.
            return s.Bounds.X * s.PixelFactor <= x &&
                   x <= (s.Bounds.Width + s.Bounds.X) * s.PixelFactor;
        }

        public static bool WithinVerticalBounds(int y, WpfScreen s)
        {
            return s.Bounds.Y * s.PixelFactor <= y &&
                   y <= (s.Bounds.Height + s.Bounds.Y) * s.PixelFactor;
        }

        private Rect GetRect(System.Drawing.Rectangle value)
        {
            // value is in pixels, we need to adjust for DPI:
            return new System.Windows.Rect
            {
                X = value.X * this.PixelFactor,
                Y = value.Y * this.PixelFactor,
                Width = value.Width * this.PixelFactor,
                Height = value.Height * this.PixelFactor
            };
        }
    }
}
