/*
 * Base page for the password generator that shows a looping or one-shot video chosen by password
 * strength, swapped when a smoke animation reaches a set frame. On Loaded it generates a password,
 * watches PasswordStrength and sets up a private VlcPlayer feeding the image control. Each
 * strength change runs UpdateVideo, which picks a clip only when the strength enters a different
 * band and then restarts the smoke; when the smoke passes frame index 9, the pending clip is
 * loaded and played with the chosen loop setting. Unloaded removes the handlers and disposes the
 * player.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Meta.Vlc.Wpf;
using ObroRia.App.Controls;
using ObroRia.App.Controls.Events;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Shared
{
    public abstract class PasswordGeneratorPageBase : Page
    {
        /// <summary>
        /// Inclusive upper bounds of the strength bands: 0–20, 21–40, 41–60, 61–80 and above 80,
        /// each with its own clip.
        /// </summary>
        private const int WeakestRange = 20;
        private const int WeakRange = 40;
        private const int AverageRange = 60;
        private const int StrongRange = 80;
        

        /// <summary>
        /// Last strength seen by UpdateVideo, starting at 0, inside the lowest band; _nextVideo and
        /// _loop start with that band's clip and looping.
        /// </summary>
        private int _strengthValue;
        private VlcPlayer _player;
        private string _nextVideo = "Assets/Animations/PasswordBear/WeakestSheep.mp4";
        private bool _loop = true;
        
        protected abstract PasswordGeneratorViewModel ViewModel { get; }
        protected abstract Image ImageControlElement { get; }
        protected abstract AnimationPlayer SmokePlayerElement { get; }

        protected PasswordGeneratorPageBase()
        {
            Loaded += PasswordGeneratorPage_OnLoaded;
            Unloaded += PasswordGeneratorPageBase_Unloaded;

            
        }

        private void PasswordGeneratorPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;

            if(_player != null)
            {
                _player.VideoSourceChanged -= _player_VideoSourceChanged;
            }

            if(SmokePlayerElement != null)
            {
                SmokePlayerElement.AnimationFrameUpdated -= SmokePlayerOnAnimationFrameUpdated;
            }

            _player?.Dispose();
        }

        protected void UpdateVideo()
        {
            bool updated = true;

            // Each branch fires only when the new strength is in its band and the previous one was
            // not. Example: 35 to 45 picks the average clip without looping, while 45 to 55 stays
            // in band and falls through to no update.
            if (ViewModel.PasswordStrength <= WeakestRange && _strengthValue > WeakestRange)
            {
                _nextVideo = "Assets/Animations/PasswordBear/WeakestSheep.mp4";
                _loop = true;
            }
            else if (ViewModel.PasswordStrength > WeakestRange && ViewModel.PasswordStrength <= WeakRange &&
                     (_strengthValue <= WeakestRange || _strengthValue > WeakRange))
            {
                _nextVideo = "Assets/Animations/PasswordBear/WeakSheep.mp4";
                _loop = true;
            }
            else if (ViewModel.PasswordStrength > WeakRange && ViewModel.PasswordStrength <= AverageRange &&
                     (_strengthValue <= WeakRange || _strengthValue > AverageRange))
            {
                _nextVideo = "Assets/Animations/PasswordBear/AverageBear.mp4";
                _loop = false;
            }
            else if (ViewModel.PasswordStrength > AverageRange && ViewModel.PasswordStrength <= StrongRange &&
                     (_strengthValue <= AverageRange || _strengthValue > StrongRange))
            {
                _nextVideo = "Assets/Animations/PasswordBear/StrongBear.mp4";
                _loop = false;
            }
            else if (ViewModel.PasswordStrength > StrongRange && _strengthValue <= StrongRange)
            {
                _nextVideo = "Assets/Animations/PasswordBear/VeryStrongBear.mp4";
                _loop = false;
            }
            else
            {
                updated = false;
            }
            
            // Recorded even when nothing changed, so the next call compares against the latest
            // value.
            _strengthValue = ViewModel.PasswordStrength;
            
            if (!updated)
            {
                return;
            }

            // Stop then Start replays the smoke from its beginning; the clip swap happens in its
            // frame callback.
            SmokePlayerElement.Stop();
            SmokePlayerElement.Start(null);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ViewModel.PasswordStrength)))
            {
                UpdateVideo();
            }
        }

        private void PasswordGeneratorPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached after generating; the UpdateVideo call at the end of setup
            // compares whatever strength the view model holds then.
            ViewModel.GeneratePasswordCommand.Execute(null);
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;

            try
            {
                _player = new VlcPlayer(ImageControlElement.Dispatcher);
                _player.Initialize("vlclib", "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file");
                _player.EndBehavior = EndBehavior.Stop;
                ImageControlElement.Source = _player.VideoSource;
                _player.VideoSourceChanged += _player_VideoSourceChanged;
                SmokePlayerElement.AnimationFrameUpdated += SmokePlayerOnAnimationFrameUpdated;
                UpdateVideo();

                
            }
            catch (Exception ex)
            {
                // Setup errors are only written to debug output.
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        private void _player_VideoSourceChanged(object sender, VideoSourceChangedEventArgs e)
        {
            ImageControlElement.Dispatcher.BeginInvoke(new Action(() =>
            {
                ImageControlElement.Source = e.NewVideoSource;
             }));
        }

        private void SmokePlayerOnAnimationFrameUpdated(object sender, AnimationFrameUpdateEventArgs args)
        {
            // Reacts once per smoke run, when the frame index crosses from below 9 to 9 or more.
            if (args.OldIndex < 9 && args.CurrentIndex >= 9)
            {
                _player.Stop();

                // The two lowest bands loop their clip; the others stop at the end.
                _player.EndBehavior = _loop? Meta.Vlc.Wpf.EndBehavior.Loop: Meta.Vlc.Wpf.EndBehavior.Stop;

                var videoPath = Path.Combine(Environment.CurrentDirectory,
                    _nextVideo);

                   
                // A missing clip leaves the player stopped.
                if (!File.Exists(videoPath))
                {
                    return;
                }

                try
                {
                    
                    _player.LoadMedia(videoPath);

                    Task.Run(() =>
                    {
                        _player.Play();
                    });
                }
                catch (NullReferenceException)
                {
                }
            }
        }
    }
}
