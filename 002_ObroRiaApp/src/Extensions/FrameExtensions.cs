/*
 * Captures a Frame's content presenter as a still bitmap in the frame's Image named snapshot; it
 * does nothing unless both named parts exist and the frame has a positive size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ObroRia.App.Util;

namespace ObroRia.App.Extensions
{
    public static class FrameExtensions
    {
        public static void SnapshotFrame(this Frame frame)
        {
            if (WPFHelper.GetDescendentFromName(frame, "snapshot") is Image img)
            {
                if (WPFHelper.GetDescendentFromName(frame, "PART_FrameCP") is ContentPresenter content)
                {
                    var width = frame.ActualWidth;
                    var height = frame.ActualHeight;

                    if (width <= 0 || height <= 0)
                        return;

                    // Rounding sets the pixel size: an 799.6 by 600 frame gives an 800 by 600
                    // bitmap, and at 96 DPI one layout unit is one pixel.
                    var renderTargetBitmap = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 96d, 96d, PixelFormats.Default);
                    var drawingVisual = new DrawingVisual();

                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // A brush-filled rectangle at the origin paints the presenter scaled to
                        // the frame's full size.
                        var visualBrush = new VisualBrush(content);
                        drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Size(width, height)));
                    }

                    renderTargetBitmap.Render(drawingVisual);
                    img.Source = renderTargetBitmap;
                }
            }
        }
    }
}
