using ObroRia.App.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ObroRia.App.Extensions
{
	public static class FrameExtensions
	{
		/// <summary>
		/// Creates a snapshot of the old page, so it can be displayed when the page transition occurs.
		/// Ref taken from StackOverflow and slightly tailored for our usage:
		/// https://stackoverflow.com/a/14131662
		/// </summary>
		public static void SnapshotFrame(this Frame frame)
		{
			// Frames whose template has no Image named "snapshot" are left untouched.
			Image snapshot = WPFHelper.GetDescendentFromName(frame, "snapshot") as Image;
			if (snapshot is null)
			{
				return;
			}

			ContentPresenter presenter = WPFHelper.GetDescendentFromName(frame, "PART_FrameCP") as ContentPresenter;

			if (!(presenter is null))
			{
				double actualWidth = frame.ActualWidth;
				double actualHeight = frame.ActualHeight;

				// A RenderTargetBitmap needs a positive pixel size, so a frame that has not been
				// laid out yet is skipped.
				if (actualWidth <= 0 || actualHeight <= 0)
				{
					return;
				}

				// At 96 DPI one unit is one pixel, and the size is rounded, e.g. 300.4 x 200.6
				// becomes 300 x 201.
				RenderTargetBitmap rtb = new RenderTargetBitmap
				(
					(int)System.Math.Round(actualWidth),
					(int)System.Math.Round(actualHeight),
					96.0,
					96.0,
					System.Windows.Media.PixelFormats.Default
				);

				DrawingVisual dv = new DrawingVisual();

				using (DrawingContext ctx = dv.RenderOpen())
				{
					// Drawing through a VisualBrush puts the presenter at the origin, whatever its
					// offset inside the frame.
					VisualBrush vb = new VisualBrush(presenter);

					ctx.DrawRectangle(vb, null, new Rect(new Point(0, 0), new System.Windows.Size(actualWidth, actualHeight)));
				}

				rtb.Render(dv);
				snapshot.Source = rtb;
			}
		}
	}
}
