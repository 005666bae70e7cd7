/*
 * Base overlay page that pairs a WPF MediaPlayer audio track with the inherited VLC video, both
 * taken from the view model's trial-ended paths. InitializeOverlay opens the audio; once it is
 * opened the view model is marked active, audio and video start together and an optional follow-up
 * is queued. Closing, by button or by clicking the overlay, stops both, deactivates the view model
 * and collapses the subscription details, while the upgrade button opens a link fetched from the
 * view model.
 */
using System.Windows;
using System.Windows.Input;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Shared
{
    public abstract class OverlayPageBase : VLCPlayerPageBase
    {
        protected virtual OverlayViewModel ViewModel { get; set; }
        protected virtual System.Windows.Controls.StackPanel SubscriptionDetailsArea { get; }

        private System.Windows.Media.MediaPlayer MediaPlayer = new System.Windows.Media.MediaPlayer();
        
        protected void PlayVideo()
        {
            MediaPlayer.Play();
            PlayVideo(ViewModel.TrialEndedVideoPath);
        }

        protected void InitializeOverlay(System.Action afterAction = null)
        {
            MediaPlayer.Open(new System.Uri(ViewModel.TrialEndedAudioPath, System.UriKind.Relative));
            MediaPlayer.MediaOpened += (s, e) =>
            {
                ViewModel.IsActive = true;
                PlayVideo();
                if (afterAction != null)
                {
                    // BeginInvoke queues the follow-up to run after this handler returns.
                    Dispatcher.BeginInvoke(afterAction);
                }
            };
        }

        protected virtual void Close_Click(object sender, RoutedEventArgs e)
        {
            StopVideo();
            MediaPlayer.Stop();
            ViewModel.IsActive = false;

            SubscriptionDetailsArea.Visibility = Visibility.Collapsed;
        }

        protected void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close_Click(null, null);
        }

        protected async void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(await ViewModel.GetUpgradeLink());
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
            }
        }
    }
}
