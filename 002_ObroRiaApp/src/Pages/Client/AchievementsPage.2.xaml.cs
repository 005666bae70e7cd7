/*
 * Plays an achievement video through the player base page and runs text animations around it.
 * Page_Loaded hooks the window's activation events, the view model's property changes and the
 * player's state events. A new non-null video path then reaches PlayVideo, which loads the file
 * and starts playback half a second later. When the player reports Playing, the in-animation
 * starts and a timer starts the out-animation half a second before the media ends. Reaching Ended,
 * or clicking dismiss, dismisses the achievement, and unloading removes the window and view model
 * handlers.
 */
namespace ObroRia.App.Pages.Client
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    using Meta.Vlc.Interop.Media;
    using ObroRia.App.Pages.Shared;
    using ObroRia.ViewModels.Client;

    using Application = System.Windows.Application;

    /// <summary>
    /// Interaction logic for AchievementsPage.xaml
    /// </summary>
    public partial class AchievementsPage : VLCPlayerPageBase
    {
        /// <summary>
        /// Null when the DataContext is not an AchievementViewModel, and the handlers below use it
        /// without a null check.
        /// </summary>
        private AchievementViewModel ViewModel => DataContext as AchievementViewModel;

        /// <summary>
        /// Gives the base page the PlayerImage element from the markup.
        /// </summary>
        protected override Image ImageControlElement => PlayerImage;

        /// <summary>
        /// Set in Page_Loaded from the TextAnimationIn resource, so it is null before the page
        /// loads or if that resource is absent.
        /// </summary>
        private Storyboard InAnimation { get; set; }

        /// <summary>
        /// Set in Page_Loaded from the TextAnimationOut resource, and null under the same
        /// conditions as InAnimation.
        /// </summary>
        private Storyboard OutAnimation { get; set; }

        /// <summary>
        /// A new one-shot timer is created on each Playing state, and stays null until the first
        /// one.
        /// </summary>
        private DispatcherTimer AnimationTimer { get; set; }

        public AchievementsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Dismisses the achievement when playback ends and starts the text animations when playback begins.
        /// </summary>
        protected void PlayerOnStateChanged(object sender, Meta.Vlc.ObjectEventArgs<MediaState> objectEventArgs)
        {
            if (objectEventArgs.Value.Equals(MediaState.Ended))
            {
                if (ViewModel.IsActive)
                {
                    ViewModel.Dismiss();
                }
            }
            else if (objectEventArgs.Value.Equals(MediaState.Playing))
            {
                // PlayVideo hid the image, so it reappears only once playback has actually
                // started.
                PlayerImage.Visibility = Visibility.Visible;
                // A 4-second clip gives a 3.5-second interval, so the out-animation starts 0.5 s
                // before the end.
                TimeSpan duration = VlcPlayer.Length.Subtract(TimeSpan.FromMilliseconds(500));
                AnimationTimer = new DispatcherTimer
                {
                    Interval = duration
                };
                // The tick stops the timer, so the out-animation begins only once per playback.
                AnimationTimer.Tick += (s, e) =>
                {
                    OutAnimation.Begin();
                    AnimationTimer.Stop();
                };
                AnimationTimer.Start();
                InAnimation.Begin();
            }
        }

        /// <summary>
        /// Plays video from the given path.
        /// </summary>
        /// <param name="videoPath">Path to play.</param>
        protected override void PlayVideo(string videoPath)
        {
            if (VlcPlayer == null)
            {
                return;
            }

            // The image stays hidden while the new media loads.
            PlayerImage.Visibility = Visibility.Hidden;
            // Path.Combine returns the second argument unchanged when it is rooted, so only
            // relative paths are resolved against the current working directory.
            videoPath = Path.Combine(Environment.CurrentDirectory, videoPath);
            try
            {
                VlcPlayer.LoadMedia(videoPath);

                // The delayed continuation runs on a thread-pool thread, so Play is called off the
                // UI thread.
                Task.Delay(TimeSpan.FromSeconds(0.5)).ContinueWith(k =>
                {
                    if (VlcPlayer == null)
                    {
                        // The view model is touched through Dispatcher.Invoke so the change
                        // happens on the UI thread; the achievement is marked inactive instead of
                        // played.
                        Dispatcher.Invoke(() => ViewModel.IsActive = false);
                        return;
                    }

                    VlcPlayer?.Play();
                });
            }
            catch (NullReferenceException)
            {
                // The player is null.
            }
        }

        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only a change to VideoPath that leaves it non-null starts playback, and every other
            // property change is ignored.
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(ViewModel.VideoPath))
                && ViewModel.VideoPath != null)
            {
                PlayVideo(ViewModel.VideoPath);
            }
        }

        private void Dismiss_OnClick(object sender, RoutedEventArgs e)
        {
            StopVideo();
        }

        /// <summary>
        /// Halts the video playback and dismisses the achievement.
        /// </summary>
        protected override void StopVideo()
        {
            // The null-conditional calls cover storyboards that are not yet loaded or not found,
            // and a timer that no Playing state has created yet.
            InAnimation?.Stop();
            OutAnimation?.Stop();
            AnimationTimer?.Stop();
            // Pause runs on a thread-pool thread, and Dismiss on the next line runs at once
            // without waiting for it.
            Task.Run(() => VlcPlayer.Pause());

            ViewModel.Dismiss();
        }

        private void AchievementsPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the page is not hosted in a window, and then only the
            // view model handlers are removed.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Activated -= Window_Activated;
                window.Deactivated -= Window_Deactivated;
            }

            // Undoes Page_Loaded's subscription before the view model runs its unload command.
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            ViewModel.UnloadedCommand.Execute(null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Activated += Window_Activated;
                window.Deactivated += Window_Deactivated;
                // Seeds the foreground flag with the window's current state, since Activated and
                // Deactivated report only later changes.
                ViewModel.IsForegound = window.IsActive;
            }

            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            ViewModel.LoadedCommand.Execute(null);

            InAnimation = (Storyboard)TryFindResource("TextAnimationIn");
            OutAnimation = (Storyboard)TryFindResource("TextAnimationOut");
            // Playing and Ended transitions reach PlayerOnStateChanged through this subscription.
            VlcPlayer.StateChanged += PlayerOnStateChanged;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Keeps IsForegound in step with window focus, which Page_Loaded seeded.
            ViewModel.IsForegound = false;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            ViewModel.IsForegound = true;
        }
    }
}
