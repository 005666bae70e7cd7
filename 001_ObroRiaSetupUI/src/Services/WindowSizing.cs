using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObroRia.App.Services
{
    /// <summary>
    /// The windows draw their own title bar and buttons. This keeps such a window, once maximised,
    /// inside the work area of the monitor it is on, so it does not cover the taskbar.
    /// One file for both parts: the installer UI (001) builds it and the app (002) links it.
    /// </summary>
    public static class WindowSizing
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Call from SourceInitialized, the first point at which the window has a native handle.
        /// </summary>
        public static void WindowInitialized(Window window)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)?.AddHook(WindowProc);
        }

        /// <summary>
        /// Leaves the message unhandled, so WPF still applies MinWidth/MaxWidth to the track sizes.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var monitorInfo = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
                IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref monitorInfo))
                {
                    var info = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                    RECT work = monitorInfo.rcWork;
                    RECT whole = monitorInfo.rcMonitor;
                    // The maximised position is relative to the monitor, the size is the work area's.
                    info.ptMaxPosition.X = work.Left - whole.Left;
                    info.ptMaxPosition.Y = work.Top - whole.Top;
                    info.ptMaxSize.X = work.Right - work.Left;
                    info.ptMaxSize.Y = work.Bottom - work.Top;
                    Marshal.StructureToPtr(info, lParam, true);
                }
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
    }
}
