using ObroRia.App.Win32Helpers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;


namespace ObroRia.App.Extensions
{
	internal static class WindowExtensions
	{
		/// <summary>
		/// Moves the cursor to the center of the specified <see cref="Window"/>, and performs an mouse down / up event.
		/// When a previous window is opened while the user is typing, and this window loses focus but is a topmost window, focus
		/// is proper (see https://stackoverflow.com/a/28539082), but the safest way to ensure focus on the newly opened Window
		/// is to perform this action.
		/// </summary>
		public static void ClickInWindow(this Window window)
		{
			// Offsets are added to the window's top-left corner from GetWindowRect, so (0, 0)
			// clicks at that corner.
			ClickInWindow(window, 0, 0);
		}

		/// <summary>
		/// Moves the cursor to the center of the specified <see cref="Window"/>, and performs an mouse down / up event at the specified offset
		/// For more information, see <see cref="ClickInWindow(Window)"/>.
		/// </summary>
		public static void ClickInWindow(this Window window, int x, int y)
		{
			// The cursor position is saved first so it can be restored after the synthetic click.
			User32.GetCursorPos(out User32.POINT originalCursorLocation);
			User32.GetWindowRect(new WindowInteropHelper(window).Handle, out User32.RECT windowLocation);

			// The down and up events go in one SendInput call, so they are inserted together
			// without other input between them.
			User32.INPUT[] mouseDownUp = new[] { User32.CreateLeftMouseDownInput(), User32.CreateLeftMouseUpInput() };
			User32.SetCursorPos(windowLocation.Left + x, windowLocation.Top + y);

			// The size argument must be the marshalled size of INPUT, or SendInput rejects the
			// array.
			User32.SendInput((uint)mouseDownUp.Length, mouseDownUp, Marshal.SizeOf(typeof(User32.INPUT)));

			// Return the mouse back to the location
			User32.SetCursorPos(originalCursorLocation.X, originalCursorLocation.Y);
		}
	}
}
