// Stand-in for the Meta.Vlc.Wpf video player (libVLC), which is not served here. It renders no
// video: it keeps the media path and reports the player states the app waits for, on the
// dispatcher it was given, so the pages that play an animation go on as after playback.
using System;
using System.Windows.Media;
using System.Windows.Threading;
using Meta.Vlc;
using Meta.Vlc.Interop.Media;

namespace Meta.Vlc
{
    public class ObjectEventArgs<T> : EventArgs
    {
        public ObjectEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace Meta.Vlc.Interop.Media
{
    public enum MediaState
    {
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }
}

namespace Meta.Vlc.Wpf
{
    public enum EndBehavior
    {
        Nothing,
        Stop,
        Repeat,
        Loop
    }

    public enum AspectRatio
    {
        Default,
        _16_9,
        _4_3
    }

    public class VideoSourceChangedEventArgs : EventArgs
    {
        public VideoSourceChangedEventArgs(ImageSource oldVideoSource, ImageSource newVideoSource)
        {
            OldVideoSource = oldVideoSource;
            NewVideoSource = newVideoSource;
        }

        public ImageSource OldVideoSource { get; }

        public ImageSource NewVideoSource { get; }
    }

    public class VlcPlayer : IDisposable
    {
        private readonly Dispatcher _dispatcher;
        private MediaState _state = MediaState.NothingSpecial;

        public VlcPlayer(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public event EventHandler<ObjectEventArgs<MediaState>> StateChanged;

        public event EventHandler<VideoSourceChangedEventArgs> VideoSourceChanged;

        /// <summary>Non-null once Initialize has run, as the real player's native handle.</summary>
        public object VlcMediaPlayer { get; private set; }

        public ImageSource VideoSource { get; private set; }

        public EndBehavior EndBehavior { get; set; }

        public AspectRatio AspectRatio { get; set; }

        public string MediaPath { get; private set; }

        public TimeSpan Length { get; private set; } = TimeSpan.Zero;

        public TimeSpan Time { get; private set; } = TimeSpan.Zero;

        public void Initialize(string libVlcPath, params string[] options)
        {
            VlcMediaPlayer = new object();
        }

        public void LoadMedia(string path)
        {
            MediaPath = path;
            Time = TimeSpan.Zero;
            SetState(MediaState.Opening);
        }

        /// <summary>
        /// Nothing is drawn, so playback ends at once unless the player repeats.
        /// </summary>
        public void Play()
        {
            SetState(MediaState.Playing);
            if (EndBehavior != EndBehavior.Repeat && EndBehavior != EndBehavior.Loop)
            {
                SetState(MediaState.Ended);
            }
        }

        public void Pause()
        {
            if (_state == MediaState.Playing)
            {
                SetState(MediaState.Paused);
            }
        }

        public void Resume()
        {
            if (_state == MediaState.Paused)
            {
                Play();
            }
        }

        public void Stop()
        {
            SetState(MediaState.Stopped);
        }

        public void Dispose()
        {
            VlcMediaPlayer = null;
            VideoSource = null;
        }

        private void SetState(MediaState state)
        {
            _state = state;
            var handler = StateChanged;
            if (handler == null)
            {
                return;
            }

            var args = new ObjectEventArgs<MediaState>(state);
            if (_dispatcher == null)
            {
                handler(this, args);
            }
            else
            {
                _dispatcher.BeginInvoke(new Action(() => handler(this, args)));
            }
        }
    }
}
