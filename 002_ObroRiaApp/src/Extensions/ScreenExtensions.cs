using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace ObroRia.App.Extensions
{
	public static class ScreenExtensions
	{
		//
		// Summary:
		//     Specifies the type of device capability information to retrieve.
		public enum DeviceCap
		{
			/// Logical pixels inch in X
			LOGPIXELSX = 88,
			/// Logical pixels inch in Y
			LOGPIXELSY = 90,
		}

		/// <summary>
		/// These values are passed unchanged to GetDpiForMonitor, so they must keep their native
		/// numbers.
		/// </summary>
		public enum DpiType
		{
			Effective = 0,
			Angular = 1,
			Raw = 2,
		}


		[DllImport("User32.dll")]
		private static extern IntPtr MonitorFromPoint([In]System.Drawing.Point pt, [In]uint dwFlags);

		/// <summary>
		/// Ref https://msdn.microsoft.com/en-us/library/windows/desktop/mt548089(v=vs.85).aspx
		/// </summary>
		/// <param name="hmonitor">Monitor pointer</param>
		/// <param name="dpiType">Enum describing the type of DPI to recive</param>
		/// <param name="dpiX">Horizontal DPI as unint value</param>
		/// <param name="dpiY">Vertical DPI as unint value</param>
		/// <returns>A HRESULT, S_OK or E_INVALIDARG</returns>
		[DllImport("Shcore.dll")]
		private static extern int GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

		public enum HRESULT
		{
			S_FALSE = 1,
			S_OK = 0,
			E_INVALIDARG = -2147024809,
		}

		/// <summary>
		/// Value 2 selects the nearest monitor, so MonitorFromPoint returns a handle even for a
		/// point outside every screen.
		/// </summary>
		const Int32 MONITOR_DEFAULTTONEAREST = 2;

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(
			IntPtr hDC, // handle to DC
			int nIndex // index of capability
		);

		/// <summary>
		/// Retrieves the DPI for the specified screen, falling back to GDI when the monitor DPI is not available.
		/// </summary>
		/// <param name="screen">The screen to retrieve the DPI for.</param>
		/// <param name="dpiType">The type of DPI to retrieve.</param>
		public static (uint x, uint y) GetDpi(this Screen screen, DpiType dpiType)
		{
			// The point sits one pixel inside the screen's top-left corner so it falls on this
			// screen rather than on a neighbouring one.
			IntPtr monitor = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), MONITOR_DEFAULTTONEAREST);
			// A missing Shcore.dll or export raises DllNotFoundException or
			// EntryPointNotFoundException, both subclasses of TypeLoadException, and the method
			// falls back to GDI.
			try
			{
				uint dpiX;
				uint dpiY;
				// Any result other than S_OK, including E_INVALIDARG, falls through to the GDI
				// path.
				if (GetDpiForMonitor(monitor, dpiType, out dpiX, out dpiY) == (int)HRESULT.S_OK)
				{
					return (dpiX, dpiY);
				}
			}
			catch (TypeLoadException)
			{
				// That's fine, will use the fallback below.
			}

			// Fallback to GDI, method from https://stackoverflow.com/a/14931407
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				// The GDI path reads the desktop's system-wide DPI, so every screen gets the same
				// value, e.g. 96 at 100% scaling.
				IntPtr desktop = g.GetHdc();
				int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
				int LogicalScreenWidth = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
				// The HDC is released before the Graphics is disposed.
				g.ReleaseHdc();

				// The tuple is (x, y), so LOGPIXELSX goes first even though it is read second.
				return (Convert.ToUInt32(LogicalScreenWidth), Convert.ToUInt32(LogicalScreenHeight));
			}
		}
	}
}
