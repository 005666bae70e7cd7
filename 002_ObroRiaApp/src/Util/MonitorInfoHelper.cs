/*
 * Reads the working-area size and the reference offsets of the screen that holds a given window or
 * point, by way of WpfScreen.
 */
using System.Windows;

namespace ObroRia.App.Util
{
    public static class MonitorInfoHelper
    {
        public static double GetHeight(Window window)
        {
            return WpfScreen.GetScreenFrom(window).WorkingArea.Height;
        }

        public static double GetWidth(Window window)
        {
            return WpfScreen.GetScreenFrom(window).WorkingArea.Width;
        }


        /// <returns>In pixels</returns>
        public static double RefTop(Window window)
        {
            // Scales the screen's RefTop by its PixelFactor to get pixels. For example, RefTop 100
            // with PixelFactor 1.5 gives 150.
            WpfScreen screen = WpfScreen.GetScreenFrom(window);
            return screen.RefTop * screen.PixelFactor;
        }

        /// <returns>In pixels</returns>
        public static double RefTop(Point point)
        {
            // The Point overloads find the screen with GetLegacyScreenFrom instead of
            // GetScreenFrom.
            WpfScreen screen = WpfScreen.GetLegacyScreenFrom(point);
            return screen.RefTop *  screen.PixelFactor;
        }

        /// <returns>In pixels</returns>
        public static double RefLeft(Window window)
        {
            WpfScreen screen = WpfScreen.GetScreenFrom(window);
            return screen.RefLeft * screen.PixelFactor;
        }

        /// <returns>In pixels</returns>
        public static double RefLeft(Point point)
        {
            WpfScreen screen = WpfScreen.GetLegacyScreenFrom(point);
            return screen.RefLeft * screen.PixelFactor;
        }
    }


}
