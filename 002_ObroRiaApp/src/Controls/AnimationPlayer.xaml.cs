/*
 * Plays a frame-by-frame animation by loading numbered images from application resources into
 * ImagePlayer, one frame per tick of a DispatcherTimer whose interval comes from Fps. Each tick
 * moves CurrentIndex one step toward EndIndex, or toward StartIndex when Reverse is set, until it
 * reaches the bound or a frame fails to load. EndAnimation then passes control on: first to the
 * chained action given to Start, then to the next action queued by QueueAnimation, and only when
 * both are empty does it raise AnimationEnded. The Loaded handler hooks the timer and sets its
 * interval, and every public player call except ClearAnimationQueue does nothing until the control
 * is loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ObroRia.App.Controls.Events;

namespace ObroRia.App.Controls
{
    public partial class AnimationPlayer : UserControl
    {
        public static readonly DependencyProperty BasePathProperty =
            DependencyProperty.Register("BasePath", typeof(string), typeof(AnimationPlayer), new PropertyMetadata(BasePathChange));

        /// <summary>
        /// Rewinds to frame 1, not StartIndex, through the CLR setter, so a new path set while
        /// paused is drawn on the next Start.
        /// </summary>
        private static void BasePathChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationPlayer o = d as AnimationPlayer;
            if (o == null)
                return;
            o.CurrentIndex = 1;
        }

        public string BasePath
        {
            get => GetValue(BasePathProperty) as string;
            set => SetValue(BasePathProperty, value);
        }

        public static readonly DependencyProperty StartIndexProperty =
            DependencyProperty.Register("StartIndex", typeof(int), typeof(AnimationPlayer), new PropertyMetadata(1, StartIndexChange));

        /// <summary>
        /// Raises EndIndex to match when StartIndex passes it, and EndIndexChange lowers StartIndex
        /// in the same way, so the range never inverts. An EndIndex of -1, the open bound, leaves
        /// StartIndex as it is.
        /// </summary>
        private static void StartIndexChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationPlayer o = d as AnimationPlayer;
            if (o == null)
                return;
            if (o.EndIndex < (int) e.NewValue)
                o.EndIndex = (int) e.NewValue;
        }

        public int StartIndex
        {
            get => (int) GetValue(StartIndexProperty);
            set => SetValue(StartIndexProperty, value);
        }

        /// <summary>
        /// With the default of -1 the forward end is open, and forward playback runs until a frame
        /// fails to load.
        /// </summary>
        public static readonly DependencyProperty EndIndexProperty =
            DependencyProperty.Register("EndIndex", typeof(int), typeof(AnimationPlayer), new PropertyMetadata(-1, EndIndexChange));

        private static void EndIndexChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationPlayer o = d as AnimationPlayer;
            if (o == null)
                return;
            if ((int) e.NewValue != -1 && o.StartIndex > (int) e.NewValue)
                o.StartIndex = (int) e.NewValue;
        }

        public int EndIndex
        {
            get => (int) GetValue(EndIndexProperty);
            set => SetValue(EndIndexProperty, value);
        }

        public static readonly DependencyProperty CurrentIndexProperty =
            DependencyProperty.Register("CurrentIndex", typeof(int), typeof(AnimationPlayer), new PropertyMetadata(1));

        /// <summary>
        /// Only assignments through this setter mark a change; a binding or a direct SetValue
        /// changes the value without setting the flag. While paused, the flag makes the next Start
        /// draw this frame at once instead of waiting for a tick.
        /// </summary>
        public int CurrentIndex
        {
            get => (int) GetValue(CurrentIndexProperty);
            set
            {
                SetValue(CurrentIndexProperty, value);
                _currentIndexChanged = Paused;
            }
        }

        public static readonly DependencyProperty LeadingZeroProperty =
            DependencyProperty.Register("LeadingZero", typeof(int), typeof(AnimationPlayer), new PropertyMetadata(2));

        public int LeadingZero
        {
            get => (int) GetValue(LeadingZeroProperty);
            set => SetValue(LeadingZeroProperty, value);
        }

        public static readonly DependencyProperty FpsProperty =
            DependencyProperty.Register("Fps", typeof(float), typeof(AnimationPlayer), new PropertyMetadata(25f, FpsChange));

        private static void FpsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationPlayer o = d as AnimationPlayer;
            o?.ReloadFps();
        }

        public float Fps
        {
            get => (float) GetValue(FpsProperty);
            set
            {
                // Changes of 0.5 or less are dropped: going from 25 to 25.4 keeps 25, and
                // FpsChange does not restart the timer.
                if (Math.Abs(value - (float) GetValue(FpsProperty)) > 0.5f)
                    SetValue(FpsProperty, value);
            }
        }

        /// <summary>
        /// With the default Play, the Loaded handler starts playback by itself; any other value
        /// leaves the player paused after load.
        /// </summary>
        public static readonly DependencyProperty LoadedBehaviourProperty =
            DependencyProperty.Register("LoadedBehaviour", typeof(MediaState), typeof(AnimationPlayer),
                new PropertyMetadata(MediaState.Play));

        public MediaState LoadedBehaviour
        {
            get => (MediaState) GetValue(LoadedBehaviourProperty);
            set => SetValue(LoadedBehaviourProperty, value);
        }

        public static readonly DependencyProperty ReverseProperty =
            DependencyProperty.Register("Reverse", typeof(bool), typeof(AnimationPlayer), new PropertyMetadata(false));

        public bool Reverse
        {
            get => (bool) GetValue(ReverseProperty);
            set => SetValue(ReverseProperty, value);
        }


        public event EventHandler AnimationEnded;
        public event EventHandler<AnimationFrameUpdateEventArgs> AnimationFrameUpdated;
        private Queue<Action> AnimationQueue { get; }
        private Action ChainedAnimation { get; set; }
        private bool _currentIndexChanged;
        private TimeSpan FrameLength { get; set; }
        private DispatcherTimer AnimationTimer { get; }
        /// <summary>
        /// Starts true, so the timer stays off until Start; its inverse gates ticks, queueing and
        /// what a failed frame load does.
        /// </summary>
        private bool Paused { get; set; }

        public AnimationPlayer()
        {
            InitializeComponent();

            Loaded += LoadedHandler;
            Unloaded += UnloadedHandler;
            AnimationTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher) {IsEnabled = false};
            AnimationQueue = new Queue<Action>();
            Paused = true;
        }

        #region Player functions

        /// <summary>
        /// Replaces any earlier chained action, so calling Start() with no argument drops a pending
        /// chain. The frame at CurrentIndex is drawn at once only if it changed while paused;
        /// singleUpdate keeps a failed load there from ending anything.
        /// </summary>
        public void Start(Action chainAnimation = null)
        {
            if (!IsLoaded)
                return;

            if (_currentIndexChanged)
                UpdateImage(CurrentIndex, true);

            AnimationTimer.IsEnabled = true;
            Paused = false;
            _currentIndexChanged = false;
            ChainedAnimation = chainAnimation;
        }
        public void Stop()
        {
            if (!IsLoaded)
                return;

            Pause();
            CurrentIndex = StartIndex;
            UpdateImage(CurrentIndex);
        }
        public void Pause()
        {
            if (!IsLoaded)
                return;

            AnimationTimer.IsEnabled = false;
            Paused = true;
        }
        public void ResetPlayer()
        {
            if (!IsLoaded)
                return;

            Stop();
            // Setting StartIndex to 1 may first raise EndIndex through StartIndexChange. The next
            // line then sets EndIndex to -1, which EndIndexChange ignores.
            StartIndex = (int) StartIndexProperty.DefaultMetadata.DefaultValue;
            EndIndex = (int) EndIndexProperty.DefaultMetadata.DefaultValue;
            CurrentIndex = (int) CurrentIndexProperty.DefaultMetadata.DefaultValue;
            LeadingZero = (int) LeadingZeroProperty.DefaultMetadata.DefaultValue;
            Fps = (float) FpsProperty.DefaultMetadata.DefaultValue;
            Reverse = (bool) ReverseProperty.DefaultMetadata.DefaultValue;
            // The CurrentIndex setter has just marked a change because the player is paused;
            // clearing it keeps the next Start from forcing a redraw.
            _currentIndexChanged = false;
        }
        public bool IsAnimationPlaying()
        {
            return !Paused;
        }
        /// <summary>
        /// While paused, the sequence runs at once. While playing, it waits, and EndAnimation takes
        /// one queued sequence each time an animation ends.
        /// </summary>
        public void QueueAnimation(Action animationSequence)
        {
            if (!IsLoaded)
                return;

            if (!IsAnimationPlaying())
                animationSequence();
            else
                AnimationQueue.Enqueue(animationSequence);
        }
        public void ClearAnimationQueue()
        {
            AnimationQueue.Clear();
        }

        #endregion

        #region Private functions

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (!IsLoaded)
                return;
            if (!IsAnimationPlaying())
                return;

            NextFrame(1);
        }
        private void UpdateImage(int index, bool singleUpdate = false)
        {
            // With LeadingZero 2, index 7 becomes "07", which replaces {0} in the BasePath format
            // string to give a resource path in this assembly.
            string formatString = $"D{LeadingZero}";
            string indexString = index.ToString(formatString);
            string frameFilePath = string.Format(BasePath, indexString);

            Uri resourceLocator = new Uri("pack://application:,,,/Obroria.App;component/" + frameFilePath);

            System.Windows.Media.Imaging.BitmapImage newSource = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                newSource.BeginInit();
                newSource.UriSource = resourceLocator;
                newSource.EndInit();
            }
            catch (System.IO.IOException)
            {
                // A failed load while paused, or on a single update, keeps the current image.
                // During playback it counts as the last frame and ends the animation.
                if (!IsAnimationPlaying() | singleUpdate)
                    return;

                EndAnimation();
                return;
            }

            ImagePlayer.Source = newSource;
        }
        private void EndAnimation()
        {
            Pause();

            // The chain is cleared before it runs, so a chain that calls Start with its own next
            // action keeps that action. If the chain did not restart playback, Start resumes from
            // the current frame with no chain.
            if (ChainedAnimation != null)
            {
                Action animation = ChainedAnimation;
                ChainedAnimation = null;
                animation();

                if (!IsAnimationPlaying())
                    Start();
            }

            else if (AnimationQueue.Count > 0)
                AnimationQueue.Dequeue()();
            else
                AnimationEnded?.Invoke(this, EventArgs.Empty);
        }
        private void NextFrame(int frameIncrement)
        {
            if (!IsLoaded)
                return;
            if (!IsAnimationPlaying())
                return;

            // Reaching the bound in the playing direction ends the animation instead of stepping;
            // a bound of -1 on that side turns this check off.
            if (!Reverse && EndIndex != -1 && CurrentIndex == EndIndex ||
                Reverse && StartIndex != -1 && CurrentIndex == StartIndex)
            {
                EndAnimation();
                return;
            }

            // If CurrentIndex was set past the bound, the direction flips and the range collapses
            // onto that bound. For example, CurrentIndex 12 with EndIndex 10 sets StartIndex to
            // 10, then steps to 11 and to 10, and the next tick ends there.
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

            int oldIndex = CurrentIndex;
            // The step is capped at the distance to the bound, so CurrentIndex lands on the bound
            // exactly. With EndIndex -1 the distance is CurrentIndex + 1, so forward steps stay 1
            // from index 0 up.
            if (Reverse)
                CurrentIndex -= Math.Min(frameIncrement, Math.Abs(StartIndex - CurrentIndex));
            else
                CurrentIndex += Math.Min(frameIncrement, Math.Abs(EndIndex - CurrentIndex));

            UpdateImage(CurrentIndex);
            AnimationFrameUpdated?.Invoke(this, new AnimationFrameUpdateEventArgs(StartIndex, oldIndex, CurrentIndex, EndIndex));
        }
        /// <summary>
        /// At the default 25 fps a frame lasts 1000 / 25 = 40 ms. With pause set, a playing
        /// animation is paused and restarted with its current chain so the new interval takes
        /// effect; the Loaded handler passes false and calls Start itself afterwards.
        /// </summary>
        private void ReloadFps(bool pause = true)
        {
            if (!IsLoaded)
                return;

            bool wasPlaying = IsAnimationPlaying();
            if (pause)
                Pause();

            FrameLength = TimeSpan.FromMilliseconds(1000d / Fps);
            AnimationTimer.Interval = FrameLength;

            if (pause && wasPlaying)
                Start(ChainedAnimation);
        }
        /// <summary>
        /// Ending a running animation here still runs its chain, its queue or AnimationEnded.
        /// Unhooking Tick pairs with the Loaded handler, which hooks it again on each load, so
        /// repeated loads do not stack handlers.
        /// </summary>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            if (IsAnimationPlaying())
                EndAnimation();

            AnimationTimer.Tick -= AnimationTimer_Tick;
        }
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            AnimationTimer.Tick += AnimationTimer_Tick;
            // Each load starts again from StartIndex and sets the timer interval before any Start.
            CurrentIndex = StartIndex;
            ReloadFps(false);

            if (LoadedBehaviour.Equals(MediaState.Play))
                Start();
        }

        #endregion
    }
}
