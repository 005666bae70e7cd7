/*
 * Plays a numbered image sequence from application resources, formatting BasePath with the index
 * padded to LeadingZero digits. A thread-pool timer ticks at a period derived from Fps; its
 * callback turns stopwatch time into whole frames and runs NextFrame on the dispatcher, which
 * steps CurrentIndex toward EndIndex, or toward StartIndex when Reverse is set, redraws and raises
 * AnimationFrameUpdated. Reaching the bound, or failing to load a frame while playing, calls
 * EndAnimation, which runs a chained action, else one queued action, else raises AnimationEnded.
 * Both threads read the _paused flag. Unloading disposes the timer and turns public methods into
 * no-ops until Loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using ObroRia.App.Controls.Events;

namespace ObroRia.App.Controls
{
    #region custom dependency properties

    public partial class AnimationPlayer
    {
        /// <summary>
        /// BasePath is a composite format string whose {0} receives the padded index, resolved
        /// inside the Obroria.App assembly; changing it resets CurrentIndex to 1, not to
        /// StartIndex.
        /// </summary>
        public static readonly DependencyProperty BasePathProperty = DependencyProperty.Register(nameof(BasePath),
            typeof(string), typeof(AnimationPlayer), new PropertyMetadata(BasePathChange));

        public static readonly DependencyProperty StartIndexProperty = DependencyProperty.Register(nameof(StartIndex),
            typeof(int), typeof(AnimationPlayer), new PropertyMetadata(1, StartIndexChange));

        /// <summary>
        /// -1 means no upper bound: NextFrame then never ends on EndIndex, and a forward run ends
        /// only when a frame fails to load. The index callbacks keep StartIndex at or below
        /// EndIndex, so raising StartIndex above -1 lifts EndIndex to the same value, while setting
        /// EndIndex to -1 leaves StartIndex as it is.
        /// </summary>
        public static readonly DependencyProperty EndIndexProperty = DependencyProperty.Register(nameof(EndIndex),
            typeof(int), typeof(AnimationPlayer), new PropertyMetadata(-1, EndIndexChange));

        public static readonly DependencyProperty CurrentIndexProperty = DependencyProperty.Register(nameof(CurrentIndex),
            typeof(int), typeof(AnimationPlayer), new PropertyMetadata(1));

        /// <summary>
        /// Minimum digit count for the index: with LeadingZero 2, index 7 becomes "07" and 123
        /// stays "123", so "frames/f{0}.png" yields "frames/f07.png".
        /// </summary>
        public static readonly DependencyProperty LeadingZeroProperty = DependencyProperty.Register(nameof(LeadingZero),
            typeof(int), typeof(AnimationPlayer), new PropertyMetadata(2));

        public static readonly DependencyProperty FpsProperty = DependencyProperty.Register(nameof(Fps),
            typeof(float), typeof(AnimationPlayer), new PropertyMetadata(25.0f, FpsChange));

        /// <summary>
        /// Only Play is acted on: it starts playback on Loaded and after each Fps change, which
        /// pauses first; with any other value playback waits for an explicit Start.
        /// </summary>
        public static readonly DependencyProperty LoadedBehaviourProperty = DependencyProperty.Register(
            nameof(LoadedBehaviour), typeof(System.Windows.Controls.MediaState), typeof(AnimationPlayer),
            new PropertyMetadata(System.Windows.Controls.MediaState.Play));

        public static readonly DependencyProperty ReverseProperty = DependencyProperty.Register(nameof(Reverse),
            typeof(bool), typeof(AnimationPlayer), new PropertyMetadata(false));
    }

    #endregion

    #region property callbacks

    public partial class AnimationPlayer
    {
        private static void BasePathChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnimationPlayer player))
            {
                return;
            }

            player.CurrentIndex = 1;
        }

        public string BasePath
        {
            get => GetValue(BasePathProperty) as string;
            set => SetValue(BasePathProperty, value);
        }

        private static void StartIndexChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnimationPlayer player))
            {
                return;
            }

            // Assigning EndIndex runs EndIndexChange, which finds StartIndex equal rather than
            // greater, so the two callbacks stop after one round.
            if (player.EndIndex < (int)e.NewValue)
            {
                player.EndIndex = (int)e.NewValue;
            }
        }

        public int StartIndex
        {
            get => (int)GetValue(StartIndexProperty);
            set => SetValue(StartIndexProperty, value);
        }

        private static void EndIndexChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnimationPlayer player))
            {
                return;
            }

            if ((int)e.NewValue != -1 && player.StartIndex > (int)e.NewValue)
            {
                player.StartIndex = (int)e.NewValue;
            }
        }

        public int EndIndex
        {
            get => (int)GetValue(EndIndexProperty);
            set => SetValue(EndIndexProperty, value);
        }

        public int CurrentIndex
        {
            get => (int)GetValue(CurrentIndexProperty);
            set
            {
                SetValue(CurrentIndexProperty, value);
                // True only when the last assignment through this setter came while paused, so
                // Start redraws that frame; an assignment during playback clears it because
                // NextFrame draws its own frame. SetValue calls that bypass this setter, such as
                // bindings, leave the flag as it is.
                _currentIndexChanged = _paused;
            }
        }

        public int LeadingZero
        {
            get => (int)GetValue(LeadingZeroProperty);
            set => SetValue(LeadingZeroProperty, value);
        }

        private static void FpsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnimationPlayer player))
            {
                return;
            }

            player.ReloadFps();
        }

        public float Fps
        {
            get => (float)GetValue(FpsProperty);
            set
            {
                // Changes of 0.5 or less are dropped: from 25, setting 25.4 keeps 25 while setting
                // 26 stores 26.
                if (Math.Abs(value - (float)GetValue(FpsProperty)) > 0.5)
                {
                    SetValue(FpsProperty, value);
                }
            }
        }

        public System.Windows.Controls.MediaState LoadedBehaviour
        {
            get => (System.Windows.Controls.MediaState)GetValue(LoadedBehaviourProperty);
            set => SetValue(LoadedBehaviourProperty, value);
        }

        public bool Reverse
        {
            get => (bool)GetValue(ReverseProperty);
            set => SetValue(ReverseProperty, value);
        }
    }

    #endregion

    #region public methods

    public partial class AnimationPlayer
    {
        public event EventHandler AnimationEnded;

        public event EventHandler<AnimationFrameUpdateEventArgs> AnimationFrameUpdated;

        /// <summary>
        /// A frame picked while paused is drawn with singleUpdate, so a missing image keeps the old
        /// one instead of ending playback. Restarting the stopwatch discards time spent paused, so
        /// resuming does not skip frames. The chained action replaces any earlier one, and a call
        /// without it clears it.
        /// </summary>
        public void Start(Action chainAnimation = null)
        {
            if (_unloaded)
            {
                return;
            }

            if (_currentIndexChanged)
            {
                UpdateImage(CurrentIndex, true);
            }

            _stopwatch.Restart();
            _paused = false;
            _currentIndexChanged = false;
            _chainedAnimation = chainAnimation;
        }

        /// <summary>
        /// The redraw ignores a missing image because Pause has already run; the rewind also marks
        /// the index as changed, so the next Start draws this frame again.
        /// </summary>
        public void Stop()
        {
            if (_unloaded)
            {
                return;
            }

            Pause();
            CurrentIndex = StartIndex;
            UpdateImage(CurrentIndex);
        }

        public void Pause()
        {
            if (_unloaded)
            {
                return;
            }

            _stopwatch.Stop();
            _paused = true;
        }

        public void ResetPlayer()
        {
            if (_unloaded)
            {
                return;
            }

            Stop();

            // StartIndex is reset before EndIndex: in the other order StartIndexChange would see
            // EndIndex -1 below the new start of 1 and lift it to 1, losing the unbounded default.
            StartIndex = (int)StartIndexProperty.DefaultMetadata.DefaultValue;
            // Fps goes through its setter, so a value within 0.5 of 25 stays as it is.
            EndIndex = (int)EndIndexProperty.DefaultMetadata.DefaultValue;
            CurrentIndex = (int)CurrentIndexProperty.DefaultMetadata.DefaultValue;
            LeadingZero = (int)LeadingZeroProperty.DefaultMetadata.DefaultValue;
            Fps = (float)FpsProperty.DefaultMetadata.DefaultValue;
            Reverse = (bool)ReverseProperty.DefaultMetadata.DefaultValue;

            _stopwatch.Reset();
            // Clears the flag the CurrentIndex reset just set, so the next Start does not redraw
            // frame 1 and the image Stop drew stays until the first tick.
            _currentIndexChanged = false;
        }

        public bool IsAnimationPlaying()
        {
            return !_paused;
        }

        /// <summary>
        /// While paused the action runs at once on the caller's thread; while playing it waits
        /// until an EndAnimation without a chained action dequeues it, one action per ending.
        /// </summary>
        public void QueueAnimation(Action animationSequence)
        {
            if (_unloaded)
            {
                return;
            }

            if (!IsAnimationPlaying())
            {
                animationSequence.Invoke();
                return;
            }
            _animationQueue.Enqueue(animationSequence);
        }

        public void ClearAnimationQueue()
        {
            _animationQueue.Clear();
        }
    }

    #endregion

    #region private

    public partial class AnimationPlayer
    {
        /// <summary>
        /// The timer starts with a 1 ms period before Fps is applied; its callbacks return early
        /// while _paused holds, and LoadedHandler retimes it.
        /// </summary>
        public AnimationPlayer()
        {
            InitializeComponent();
            Loaded += LoadedHandler;
            Unloaded += UnloadedHandler;

            _timer = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(1));
            _stopwatch = new Stopwatch();
            _animationQueue = new Queue<Action>();
        }

        private bool _currentIndexChanged;
        private readonly Queue<Action> _animationQueue;
        private Action _chainedAnimation;
        private double _framesPerMillisecond;
        private Timer _timer;
        private Stopwatch _stopwatch;
        private bool _paused = true;
        private bool _unloaded;

        private void TimerCallback(object obj)
        {
            if (_unloaded)
            {
                return;
            }

            if (!IsAnimationPlaying())
            {
                return;
            }

            // The stopwatch is stopped so the reading stays fixed: at 25 fps, 95 ms gives 2.375
            // frames and NextFrame(2), and the restart below drops the 0.375. Under one frame the
            // stopwatch resumes and keeps accumulating.
            _stopwatch.Stop();
            var framesElapsed = _framesPerMillisecond * _stopwatch.ElapsedMilliseconds;

            if (framesElapsed < 1)
            {
                _stopwatch.Start();
                return;
            }

            // Dispatcher.Invoke blocks this thread until NextFrame has run on the UI thread, which
            // owns the dependency properties and ImagePlayer.
            Dispatcher.Invoke(() =>
            {
                NextFrame((int)framesElapsed);
            });

            // If the frame ended the animation and nothing restarted it, the stopwatch stays
            // stopped.
            if (IsAnimationPlaying())
            {
                _stopwatch.Restart();
            }
        }

        /// <summary>
        /// Load failures reported as IOException act as the end of the sequence: while playing they
        /// end the animation, and when paused or on a single redraw the previous image stays. Other
        /// exceptions propagate.
        /// </summary>
        private void UpdateImage(int index, bool singleUpdate = false)
        {
            var textFormat = string.Format(BasePath, index.ToString($"D{LeadingZero}"));
            var filePath = new Uri($"pack://application:,,,/Obroria.App;component/{textFormat}");
            var bitmap = new BitmapImage();

            try
            {
                bitmap.BeginInit();
                bitmap.UriSource = filePath;
                bitmap.EndInit();
            }
            catch (IOException)
            {
                if (!IsAnimationPlaying() || singleUpdate)
                {
                    return;
                }

                EndAnimation();
                return;
            }

            ImagePlayer.Source = bitmap;
        }

        /// <summary>
        /// Each ending takes exactly one path, in the order chained action, one queued action,
        /// AnimationEnded, so a chained action neither consumes the queue nor raises the event.
        /// </summary>
        private void EndAnimation()
        {
            Pause();

            if (_chainedAnimation != null)
            {
                // The chain is cleared before it runs, so it fires once and can install a new
                // chain by calling Start with one; if it leaves the player paused, Start resumes
                // with no chain.
                var originalAnimationEndAction = _chainedAnimation;
                _chainedAnimation = null;
                originalAnimationEndAction();

                if (!IsAnimationPlaying())
                {
                    Start();
                }

                return;
            }

            if (_animationQueue.Count > 0)
            {
                _animationQueue.Dequeue().Invoke();
                return;
            }

            AnimationEnded?.Invoke(this, EventArgs.Empty);
        }

        private void NextFrame(int frameIncrement)
        {
            if (_unloaded)
            {
                return;
            }

            if (!IsAnimationPlaying())
            {
                return;
            }

            // The end check comes before stepping, so the bound frame stays on screen for a full
            // tick before EndAnimation; a bound of -1 never ends here.
            if (!Reverse && EndIndex != -1 && CurrentIndex == EndIndex ||
                Reverse && StartIndex != -1 && CurrentIndex == StartIndex)
            {
                EndAnimation();
                return;
            }

            // An index outside the range turns the direction: forward with EndIndex 10 and
            // CurrentIndex 12 becomes reverse with StartIndex 10 and plays 12 down to 10; reverse
            // with StartIndex 5 and CurrentIndex 2 becomes forward with EndIndex 5.
            if (!Reverse && EndIndex != -1 && CurrentIndex > EndIndex)
            {
                Reverse = true;
                StartIndex = EndIndex;
            }
            else if (Reverse && StartIndex != -1 && CurrentIndex < StartIndex)
            {
                Reverse = false;
                EndIndex = StartIndex;
            }

            var previousIndex = CurrentIndex;
            // Steps are capped at the distance to the bound, so the index lands on it exactly: at
            // 8 with EndIndex 10 and an increment of 3 it moves 2. With EndIndex -1 the cap is
            // CurrentIndex + 1, so from 1 an increment of 3 becomes 2.
            if (Reverse)
            {
                CurrentIndex -= Math.Min(frameIncrement, Math.Abs(StartIndex - CurrentIndex));
            }
            else
            {
                CurrentIndex += Math.Min(frameIncrement, Math.Abs(EndIndex - CurrentIndex));
            }

            UpdateImage(CurrentIndex);

            AnimationFrameUpdated?.Invoke(this, new AnimationFrameUpdateEventArgs(StartIndex, previousIndex,
                CurrentIndex, EndIndex));
        }

        private void ReloadFps(bool pause = true)
        {
            if (_unloaded)
            {
                return;
            }

            if (pause)
            {
                Pause();
            }

            // The period is one expected frame, 1 / (Fps * 0.001) ms, which is 40 ms at 25 fps;
            // each tick advances by measured time. At Fps 0 the period is infinite and
            // TimeSpan.FromMilliseconds throws.
            _framesPerMillisecond = Fps * 0.001;
            _timer.Change(TimeSpan.FromMilliseconds(1 / _framesPerMillisecond),
                TimeSpan.FromMilliseconds(1 / _framesPerMillisecond));

            if (LoadedBehaviour.Equals(System.Windows.Controls.MediaState.Play))
            {
                Start();
            }
        }

        /// <summary>
        /// A running animation is ended before _unloaded is set, so chained or queued actions and
        /// AnimationEnded still run while the public methods work; the null timer tells
        /// LoadedHandler to rebuild.
        /// </summary>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            if (IsAnimationPlaying())
            {
                EndAnimation();
            }

            _unloaded = true;

            if (_timer == null)
            {
                return;
            }

            _timer.Dispose();
            _timer = null;
            _stopwatch.Stop();
        }

        /// <summary>
        /// On the first load the constructor's timer exists, so only ReloadFps applies Fps; after
        /// an unload the timer and stopwatch are rebuilt and the index rewinds to StartIndex
        /// through the CLR setter.
        /// </summary>
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            if (_timer == null)
            {
                _unloaded = false;
                _timer = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(1));
                _stopwatch = new Stopwatch();
                CurrentIndex = StartIndex;
            }

            ReloadFps(false);

            if (LoadedBehaviour.Equals(System.Windows.Controls.MediaState.Play))
            {
                Start();
            }
        }
    }

    #endregion
}
