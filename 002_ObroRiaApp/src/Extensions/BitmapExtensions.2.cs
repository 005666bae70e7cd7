/*
 * Converts a System.Drawing bitmap to a WPF BitmapImage by saving it as PNG into a memory stream
 * and decoding that stream.
 */
using Drawing = System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace ObroRia.App.Extensions
{
	public static class BitmapExtensions
	{
		public static BitmapImage ToBitmapImage(this Drawing.Bitmap bitmap)
		{
			using (var memory = new MemoryStream())
			{
				bitmap.Save(memory, Drawing.Imaging.ImageFormat.Png);
				memory.Position = 0;

				var bitmapimage = new BitmapImage();
				bitmapimage.BeginInit();
				bitmapimage.StreamSource = memory;
				// OnLoad reads the whole stream during EndInit, so the image stays usable after
				// the stream is disposed.
				bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapimage.EndInit();

				return bitmapimage;
			}
		}
	}
}
