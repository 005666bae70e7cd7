// Stand-in for WPFMediaKit's DirectShow camera capture, which is not served here. It finds no
// capture device, so the app's QR camera page shows its no-camera message and the manual key
// entry remains; the element itself draws nothing.
using System;
using System.Windows;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>The video input devices found: none in this stand-in.</summary>
        public static DsDevice[] VideoInputDevices => new DsDevice[0];
    }

    public class VideoCaptureElement : FrameworkElement
    {
        private string _videoCaptureSource;

        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaClosed;

        /// <summary>
        /// Naming a device opens it; with no capture support here the open fails.
        /// </summary>
        public string VideoCaptureSource
        {
            get => _videoCaptureSource;
            set
            {
                _videoCaptureSource = value;
                if (!string.IsNullOrEmpty(value))
                {
                    MediaFailed?.Invoke(this, new MediaFailedEventArgs("No capture device: " + value, null));
                }
            }
        }

        public void Stop()
        {
        }

        public void Close()
        {
            if (_videoCaptureSource != null)
            {
                _videoCaptureSource = null;
                MediaClosed?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
