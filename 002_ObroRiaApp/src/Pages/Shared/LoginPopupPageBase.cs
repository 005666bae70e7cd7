/*
 * Base page for the login-capture popup that plays an intro video on load and an outro or smoke
 * animation before closing. OnLoaded creates a private VlcPlayer bound to the image control's
 * dispatcher, routes its frames into the image, and after 50 ms loads and plays the intro.
 * PlayRememberAnimation plays the outro and runs an end action when it ends, while
 * PlayForgetAnimation hands the end action to the smoke player. Escape and the parameterless
 * variants close the hosting window, and OnUnloaded disposes the player.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Meta.Vlc.Interop.Media;
using MediaState = Meta.Vlc.Interop.Media.MediaState;
using Meta.Vlc.Wpf;
using ObroRia.App.Controls;

namespace ObroRia.App.Pages.Shared
{
    public abstract class LoginPopupPageBase : System.Windows.Controls.Page
    {
        /// <summary>
        /// Null before Loaded, after Unloaded, or when setup failed; PlayRememberAnimation checks
        /// it.
        /// </summary>
        private VlcPlayer _player;
        
        
        protected abstract Image ImageControlElement { get; }
        protected abstract AnimationPlayer SmokePlayerElement { get; }

        public LoginPopupPageBase()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            KeyUp += LoginPopupPageBase_KeyUp;
        }

        private void LoginPopupPageBase_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        public void PlayRememberAnimation()
        {
            PlayRememberAnimation(Close);
        }

        public void PlayRememberAnimation(Action endAction)
        {
            // Without a player the end action runs at once, so the default Close still happens.
            if (_player == null)
            {
                endAction.Invoke();
                return;
            }

            // Loading waits 20 ms on the thread pool; a NullReferenceException there runs the end
            // action instead, so the caller's follow-up is not lost.
            Task.Run(async () =>
            {
                await Task.Delay(20);

                try
                {
                    var videoPath = Path.Combine(Environment.CurrentDirectory, "Assets/Animations/CaptureLogin/capturing_login_outro@2x.mp4");
                
                    _player.LoadMedia(videoPath);
                    _player.Play();
                }
                catch (NullReferenceException nullRef)
                {
                    endAction.Invoke();
                }
            });

            // These run on the calling thread right away; the StateChanged handler then calls the
            // end action when the outro reaches Ended.
            _player.AspectRatio = AspectRatio._16_9;
        
            _player.StateChanged += (o, args) =>
            {
                if (args.Value.Equals(MediaState.Ended))
                {
                    endAction.Invoke();
                }
            };
        }

        public void PlayForgetAnimation()
        {
            PlayForgetAnimation(Close);
        }

        public void PlayForgetAnimation(Action endAction)
        {
            SmokePlayerElement.Start(endAction);
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Clearing the field sends later PlayRememberAnimation calls down the no-player path.
            _player?.Dispose();
            _player = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                _player = new VlcPlayer(ImageControlElement.Dispatcher);
                _player.Initialize("vlclib", "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file");
                // Stop at the end rather than loop, so the intro and outro each play once.
                _player.EndBehavior = EndBehavior.Stop;
                ImageControlElement.Source = _player.VideoSource;
                // The player can replace its video source; the new one is applied on the image's
                // dispatcher.
                _player.VideoSourceChanged += (o, args) =>
                {
                    ImageControlElement.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ImageControlElement.Source = args.NewVideoSource;
                        
                    }));
                };

                Task.Run(async () =>
                {
                    await Task.Delay(50);

                    try
                    {
                        var videoPath = Path.Combine(Environment.CurrentDirectory, "Assets/Animations/CaptureLogin/capturing_login_intro@2x.mp4");
                
                        _player.LoadMedia(videoPath);
                        _player.Play();
                    }
                    catch (NullReferenceException nullRef)
                    {
                    }
                });
            }
            catch
            {
                // Any setup failure leaves no player, so remember animations end immediately.
                _player = null;
            }
        }

        protected void Close()
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
