// Stand-in for the Meta.Vlc.Wpf video player (libVLC), which is not served here. It renders no
// video: it keeps the media path and reports the player states the app waits for, on the
// dispatcher it was given, so the pages that play an animation go on as after playback. Every
// medium plays for a nominal length, as no frames are read.
using System;
using System.Threading.Tasks;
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
        private static readonly TimeSpan NominalLength = TimeSpan.FromSeconds(1);
        private MediaState _state = MediaState.NothingSpecial;
        private TimeSpan _played;
        private DateTime _playingSince;
        private int _run;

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

        public TimeSpan Time => _state == MediaState.Playing ? _played + (DateTime.UtcNow - _playingSince) : _played;

        public void Initialize(string libVlcPath, params string[] options)
        {
            VlcMediaPlayer = new object();
        }

        public void LoadMedia(string path)
        {
            MediaPath = path;
            Length = NominalLength;
            _played = TimeSpan.Zero;
            _run++;
            SetState(MediaState.Opening);
        }

        /// <summary>
        /// Nothing is drawn; playback ends when the rest of the length has passed, unless the
        /// player repeats.
        /// </summary>
        public void Play()
        {
            _playingSince = DateTime.UtcNow;
            SetState(MediaState.Playing);
            if (EndBehavior != EndBehavior.Repeat && EndBehavior != EndBehavior.Loop)
            {
                var run = ++_run;
                Task.Delay(Length > _played ? Length - _played : TimeSpan.Zero).ContinueWith(t =>
                {
                    if (run == _run && _state == MediaState.Playing)
                    {
                        _played = Length;
                        SetState(MediaState.Ended);
                    }
                });
            }
        }

        public void Pause()
        {
            if (_state == MediaState.Playing)
            {
                _played = Time;
                _run++;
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
            _run++;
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
