/*
 * Base page that plays video files into a derived page's Image through a VLC player. The player is
 * created lazily on Loaded or on the first PlayVideo call. When the page unloads, the player is
 * disposed and cleared on a worker task, and a later PlayVideo creates a new one. StopVideo pauses
 * playback and collapses the Image, while PlayVideo shows the Image again and loads a file
 * relative to the current directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Meta.Vlc;
using Meta.Vlc.Wpf;

namespace ObroRia.App.Pages.Shared
{
    public abstract class VLCPlayerPageBase : Page
    {
        protected VlcPlayer VlcPlayer;

        public VLCPlayerPageBase()
        {
            Loaded += VLCInit;
            Unloaded += VLCPlayerPageBase_Unloaded;
        }

        protected abstract Image ImageControlElement { get; }

        private void VLCInit(object sender = null, RoutedEventArgs e = null)
        {
            // Creation is skipped when a player already exists, so a repeated Loaded event keeps
            // the current player.
            if (VlcPlayer != null)
            {
                return;
            }

            VlcPlayer = new VlcPlayer(ImageControlElement.Dispatcher);
            VlcPlayer.Initialize("vlclib", "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file");
            VlcPlayer.EndBehavior = EndBehavior.Nothing;

            // Each new frame source is assigned through the Image's dispatcher.
            VlcPlayer.VideoSourceChanged += (s, args) =>
            {
                ImageControlElement.Dispatcher.BeginInvoke((Action) (() => { ImageControlElement.Source = args.NewVideoSource; }));
            };

            ImageControlElement.Source = VlcPlayer.VideoSource;
        }

        private void VLCPlayerPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposal runs on a worker task, and the field is cleared so that PlayVideo creates a
            // new player.
            Task.Run(() =>
            {
                VlcPlayer.Dispose();
                VlcPlayer = null;
            });
        }

        protected virtual void StopVideo()
        {
            Task.Run(() => { VlcPlayer?.Pause(); });
            ImageControlElement.Visibility = Visibility.Collapsed;
        }

        protected virtual void PlayVideo(string videoPath)
        {
            if (VlcPlayer == null)
            {
                VLCInit();
            }

            // The ?. calls make playback do nothing while VlcPlayer is null, which the unload task
            // can cause.
            VlcPlayer?.Pause();
            ImageControlElement.Visibility = Visibility.Visible;
            var combinedPath = Path.Combine(Environment.CurrentDirectory, videoPath);

            // If the file is missing, the Image stays visible with the player paused.
            if (!File.Exists(combinedPath))
            {
                return;
            }

            try
            {
                VlcPlayer?.LoadMedia(combinedPath);
                VlcPlayer?.Play();
            }
            catch (NullReferenceException)
            {
                // ignore
            }
        }
    }
}
