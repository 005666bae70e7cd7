/*
 * Notifies subscribers when the clipboard changes. A zero-sized HwndSource with
 * User32.HWND_MESSAGE as parent is registered as a clipboard format listener, and a hook on it
 * raises OnClipboardContentChanged for message 0x31D. Dispose removes the listener and the hook
 * before destroying the window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ObroRia.App.Win32Helpers;

namespace ObroRia.App.Util
{
    public class ClipboardMonitor : IDisposable
    {
        /// <summary>
        /// The field initializer builds this before the constructor body runs, so the handle
        /// already exists when it is registered.
        /// </summary>
        private readonly HwndSource _hwndSource = new HwndSource(0,0,0,0,0,0,0,null, User32.HWND_MESSAGE);
        public event EventHandler OnClipboardContentChanged;

        private bool _disposed;

        public ClipboardMonitor()
        {
            _hwndSource.AddHook(WndProc);
            User32.AddClipboardFormatListener(_hwndSource.Handle);
        }
        
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == 0x31D)
                OnClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            // Returning zero without setting handled lets every message, 0x31D included, continue
            // to default processing.
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unregistering must come before _hwndSource.Dispose, because it needs the handle
                // that Dispose releases.
                User32.RemoveClipboardFormatListener(_hwndSource.Handle);
                _hwndSource.RemoveHook(WndProc);
                _hwndSource.Dispose();
            }

            _disposed = true;
        }
    }
}
