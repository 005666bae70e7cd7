/*
 * Plays an achievement video through the inherited VLC player, framed by text animations and a
 * share popup. Loaded subscribes to the view model, window activation and player state, then runs
 * LoadCommand; a non-empty VideoPath from the view model starts PlayVideo. The first Playing state
 * of each video shows the image, begins the in-animation and arms a one-shot timer for the
 * out-animation, while Ended dismisses the view model. Sharing pauses video and timer, and
 * StopSharing later re-arms the timer for the time left and resumes playback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Meta.Vlc;
using Meta.Vlc.Interop.Media;
using MediaState = Meta.Vlc.Interop.Media.MediaState;
using Meta.Vlc.Wpf;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Shared
{
    public abstract class AchievementsPageBase : VLCPlayerPageBase
    {
        protected abstract AchievementViewModel ViewModel { get; }
        protected abstract Button ShareBearButton { get; }
        protected abstract System.Windows.Controls.Primitives.Popup ShareBearPopup { get; }

        /// <summary>
        /// Resolved on Loaded from the TextAnimationIn and TextAnimationOut resources;
        /// TryFindResource yields null when a key is missing.
        /// </summary>
        protected Storyboard InAnimation { get; set; }
        protected Storyboard OutAnimation { get; set; }
        /// <summary>
        /// Created on the first Playing state of each video and fires once, 500 ms before the end;
        /// StopSharing reuses it with a recomputed interval.
        /// </summary>
        protected DispatcherTimer AnimationTimer { get; set; }
        protected TimeSpan RemainingTime { get; set; }
        protected override Image ImageControlElement { get; }
        
#region initialization
        public AchievementsPageBase()
        {
            Loaded += AchievementsPageBase_Loaded;
            Unloaded += AchievementsPageBase_Unloaded;
        }

        private void AchievementsPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            //Forward the PropertyChanged eventHandler
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // The handler is attached before LoadCommand runs, so a VideoPath change raised while
            // loading still reaches it.
            ViewModel.LoadCommand.Execute(null);

            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Activated += Window_Activated;
                parentWindow.Deactivated += Window_Deactivated;
                // Activated and Deactivated only report later changes, so the current state is
                // copied once here.
                ViewModel.IsForegound = parentWindow.IsActive;
            }

            InAnimation = (Storyboard)TryFindResource("TextAnimationIn");
            OutAnimation = (Storyboard)TryFindResource("TextAnimationOut");

            VlcPlayer.StateChanged += PlayerOnStateChanged;
        }

        private void AchievementsPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Activated -= Window_Activated;
                parentWindow.Deactivated -= Window_Deactivated;
            }

            ViewModel.UnloadCommand.Execute(null);

            //Forward the PropertyChanged eventHandler
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
#endregion initialization

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only VideoPath changes matter, and a null or empty path is ignored rather than
            // played.
            if(propertyChangedEventArgs.PropertyName.Equals(nameof(ViewModel.VideoPath)))
            {
                if (!string.IsNullOrEmpty(ViewModel.VideoPath))
                {
                    PlayVideo(ViewModel.VideoPath);
                }
            }
        }
        
        protected virtual void PlayerOnStateChanged(object sender, ObjectEventArgs<MediaState> objectEventArgs)
        {
            // Ended dismisses the achievement only while the view model still reports itself
            // active.
            if (objectEventArgs.Value.Equals(MediaState.Ended))
            {
                if (ViewModel.IsActive)
                {
                    ViewModel.Dismiss();
                }
            }
            else if (objectEventArgs.Value.Equals(MediaState.Playing))
            {
                // Playing is raised again after Resume in StopSharing; because PlayVideo hides the
                // image, this check limits the reveal, timer and in-animation to the first Playing
                // of each video.
                if (ImageControlElement.Visibility != Visibility.Visible)
                {
                    ImageControlElement.Visibility = Visibility.Visible;

                    // For an 8 s video this gives 7.5 s, so the out-animation starts 500 ms before
                    // the end, counted from when playback reports Playing.
                    var animationStartTime = VlcPlayer.Length.Subtract(TimeSpan.FromMilliseconds(500));
                    AnimationTimer = new DispatcherTimer
                    {
                        Interval = animationStartTime
                    };

                    AnimationTimer.Tick += (s, e) =>
                    {
                        OutAnimation.Begin();
                        AnimationTimer.Stop();
                    };

                    AnimationTimer.Start();

                    InAnimation.Begin();
                }

            }
        }

        protected override void PlayVideo(string videoPath)
        {
            if (!VLCIsInitialized)
            {
                VLCInit();
            }

            // Both stay hidden until playback: the image reappears on the first Playing state, the
            // share button after one second.
            ImageControlElement.Visibility = Visibility.Hidden;
            ShareBearButton.Visibility = Visibility.Hidden;
            
            // Relative paths are resolved against the current working directory; Path.Combine
            // returns an absolute videoPath unchanged.
            videoPath = Path.Combine(Environment.CurrentDirectory, videoPath);
            try
            {
                VlcPlayer.LoadMedia(videoPath);

                // Play is deferred half a second on a thread-pool continuation; if the player is
                // gone by then, the view model is deactivated on the UI thread instead.
                Task.Delay(TimeSpan.FromSeconds(.5)).ContinueWith(k =>
                {
                    if (VlcPlayer == null)
                    {
                        Dispatcher.Invoke(() => ViewModel.IsActive = false);
                        return;
                    }
                    
                    VlcPlayer?.Play();
                });

                Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(k =>
                {
                    return Dispatcher.Invoke(() => ShareBearButton.Visibility = Visibility.Visible);
                });
            }
            catch (NullReferenceException)
            {
            }
        }

        protected void Dismiss_OnClick(object sender, RoutedEventArgs e)
        {
            StopVideo();
        }

        /// <summary>
        /// Animations and timer stop first so the out-animation cannot fire after dismissal; Pause
        /// runs on the thread pool, so the UI thread does not wait for it.
        /// </summary>
        protected override void StopVideo()
        {
            InAnimation?.Stop();
            OutAnimation?.Stop();
            AnimationTimer?.Stop();

            Task.Run(() =>
            {
                VlcPlayer.Pause();
            });

            //Ensure the achievement is dismissed, since the player window might not get closed
            ViewModel.Dismiss();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            ViewModel.IsForegound = false;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            ViewModel.IsForegound = true;
        }

        #region Share

        protected void ShareThisBearButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ShareBearButton.Background = new BrushConverter().ConvertFrom("#d8ededed") as SolidColorBrush;
        }
        
        protected void ShareThisBearButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the popup is open, leaving the button does not resume;
            // ShareThisBearPopup_Closed makes the mirror check, so sharing stops only once the
            // pointer is off the button and the popup is closed.
            if (!ShareBearPopup.IsOpen)
            {
                StopSharing();
            }
        }

        protected void ShareThisBearPopup_Closed(object sender, EventArgs e)
        {
            if (!ShareBearButton.IsMouseOver)
            {
                StopSharing();
            }
        }

        protected void StopSharing()
        {
            ShareBearButton.Background = Brushes.Transparent;

            // Time left until the out-animation point is Length minus (Time + 500 ms); an 8 s
            // video paused at 3 s gives 4.5 s, and a null player makes the whole chain null.
            var remainingTime = VlcPlayer?.Length
                .Subtract(VlcPlayer.Time.Add(TimeSpan.FromMilliseconds(500)));

            // The timer is re-armed only when that point is at least 1 ms away and a Playing state
            // has created the timer.
            if (remainingTime.HasValue && remainingTime >= TimeSpan.FromMilliseconds(1) && AnimationTimer != null)
            {
                AnimationTimer.Interval = remainingTime.Value;
                AnimationTimer.Start();
            }

            VlcPlayer?.Resume();
        }

        protected void ShareThisBearButton_Click(object sender, RoutedEventArgs e)
        {
            // Pausing timer and video freezes the achievement while the popup is open; StopSharing
            // recomputes the interval from the player's position.
            AnimationTimer?.Stop();
            VlcPlayer?.Pause();

            ShareBearPopup.IsOpen = true;
        }
        
        protected void ShareThisBearPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ShareBearPopup.IsOpen = false;
        }

        protected async void Social_DownloadGIF_Click(object sender, RoutedEventArgs args)
        {
            ShareBearPopup.IsOpen = false;
            
            // Targets a Downloads folder under the user profile, creating it if needed; an IO or
            // access error ends the click silently.
            var user = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var downloads = Path.Combine(user, "Downloads");

            if (!Directory.Exists(downloads))
            {
                try
                {
                    Directory.CreateDirectory(downloads);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return;
                }
            }

            var result = await ViewModel.DownloadGIF(downloads);

            // Explorer is asked to select the file only when the view model reports success and
            // the file exists; the path is quoted so spaces survive.
            if (result.IsSuccess && File.Exists(result.Value))
            {
                try
                {
                    Process.Start("explorer.exe", $"/select, \"{result.Value}\"");
                }
                catch (Win32Exception e)
                {
                    // Well, we tried...
                }
            }
        }

        protected void Social_Twitter_Click(object sender, RoutedEventArgs e)
        {
            ShareBearPopup.IsOpen = false;

            try
            {
                Process.Start(ViewModel.TwitterLink);
            }
            catch (Win32Exception win32Exception)
            {
            }
        }

        protected void Social_Facebook_Click(object sender, RoutedEventArgs e)
        {
            ShareBearPopup.IsOpen = false;

            try
            {
                Process.Start(ViewModel.FacebookLink);
            }
            catch (Win32Exception win32Exception)
            {
                // Chill, don't do anything at all.
            }
        }
        #endregion Share
        
    }
}
