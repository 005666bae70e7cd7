/*
 * Clears the system clipboard 90 seconds after the app writes text to it in answer to an
 * UpdateClipboardMessage, unless other content replaces it first. The message handler writes the
 * text and records in _modifiedByObroRia whether a timeout was asked for. The ClipboardMonitor
 * change event consumes that flag: it restarts the timer for the app's own write and cancels it
 * for any other change. The timer, cancellation and Dispose all share one CancellationTokenSource
 * field.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Messages;

namespace ObroRia.App.Util
{
    public class ClipboardHelper : IDisposable
    {
        private CancellationTokenSource _cancellationTokenSource;
        private bool _disposed;
        /// <summary>
        /// Set just before the app writes the clipboard and reset by the next change event, so only
        /// the change from that write starts a timer.
        /// </summary>
        private bool _modifiedByObroRia;

        private ClipboardMonitor ClipboardMonitor { get; set; }

        public ClipboardHelper()
        {
            ClipboardMonitor = new ClipboardMonitor();
            ClipboardMonitor.OnClipboardContentChanged += UpdateClipboardTimer;
            Messenger.Default.Register<UpdateClipboardMessage>(this, HandleClipboardUpdateMessage);
        }

        private void HandleClipboardUpdateMessage(UpdateClipboardMessage m)
        {
            SetText(m.Text, m.ClearAfterTimeout);
        }

        private void SetText(string text, bool clearAfterTimeout)
        {
            // Null or empty text leaves both the clipboard and the flag unchanged.
            if (string.IsNullOrEmpty(text))
                return;
            // Set before SetDataObject so the change event that follows the write can read it.
            // When clearAfterTimeout is false, that change cancels any running timer.
            _modifiedByObroRia = clearAfterTimeout;
            Clipboard.SetDataObject(text);
        }

        private void UpdateClipboardTimer(object sender, EventArgs e)
        {
            if (_modifiedByObroRia)
            {
                _modifiedByObroRia = false;
                ResetClipboardTimer();
            }
            else
            {
                CancelClipboardTimer();
            }
        }

        private void ResetClipboardTimer()
        {
            // Cancelling first leaves the field null, so StartClipboardTimer creates a new token
            // source.
            CancelClipboardTimer();
            StartClipboardTimer();
        }

        private void StartClipboardTimer()
        {
            _cancellationTokenSource = _cancellationTokenSource ?? new CancellationTokenSource();
            // The continuation runs only if the full delay completes, and a cancelled delay skips
            // it. The clear is invoked on the application's dispatcher.
            Task.Delay(90 * 1000, _cancellationTokenSource.Token).ContinueWith(t =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.Clear();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void CancelClipboardTimer()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (_disposed) return;
            if (disposing)
            {
                ClipboardMonitor.OnClipboardContentChanged -= UpdateClipboardTimer;
                ClipboardMonitor.Dispose();
                Messenger.Default.Unregister<UpdateClipboardMessage>(this);
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }

            _disposed = true;
        }

    }
}
