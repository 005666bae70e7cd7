/*
 * Base page for password generators that shows a video reacting to password strength. On Loaded it
 * generates a password, subscribes to strength changes and creates a VLC player that draws into
 * the derived page's Image. When a strength change crosses into a new band, the page picks the
 * next video and restarts the smoke animation. When that animation passes frame 9, the frame
 * handler swaps in the chosen video, so the change happens behind the smoke. UpdateVideo and the
 * frame handler share the chosen path and the loop flag through fields.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using Meta.Vlc;
using Meta.Vlc.Wpf;
using ObroRia.App.Controls;
using ObroRia.App.Controls.Events;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Shared
{
    public abstract class PasswordGeneratorPageBase : Page
    {
        /// <summary>
        /// These are the upper bounds of the strength bands: up to 20 is weakest, 21–40 weak, 41–60
        /// average, 61–80 strong, and above 80 very strong.
        /// </summary>
        private const int WeakestRange = 20;
        private const int WeakRange = 40;
        private const int AverageRange = 60;
        private const int StrongRange = 80;

        /// <summary>
        /// Holds the strength seen on the previous UpdateVideo call; it starts at 0, inside the
        /// weakest band.
        /// </summary>
        private int _strengthValue;
        private VlcPlayer _player;

        /// <summary>
        /// The default is the weakest video because the first branch of UpdateVideo cannot fire
        /// while _strengthValue is still 0.
        /// </summary>
        private string _nextVideo = @"Assets/Animations/PasswordBear/WeakestSheep.mp4";
        private bool _loop = true;

        protected PasswordGeneratorPageBase()
        {
            Loaded += PasswordGeneratorPage_OnLoaded;
        }

        protected abstract PasswordGeneratorViewModel ViewModel { get; }

        protected abstract Image ImageControlElement { get; }

        protected abstract AnimationPlayer SmokePlayerElement { get; }

        /// <summary>
        /// Only a move between bands picks a new video. For example, going from 35 to 45 matches
        /// the third branch and selects the average video without looping, while going from 45 to
        /// 50 matches no branch and restarts nothing.
        /// </summary>
        protected void UpdateVideo()
        {
            var update = true;

            if (ViewModel.PasswordStrength <= WeakestRange && _strengthValue > WeakestRange)
            {
                _nextVideo = @"Assets/Animations/PasswordBear/WeakestSheep.mp4";
                _loop = true;
            }
            else if (ViewModel.PasswordStrength > WeakestRange && ViewModel.PasswordStrength <= WeakRange && (_strengthValue <= WeakestRange || _strengthValue > WeakRange))
            {
                _nextVideo = @"Assets/Animations/PasswordBear/WeakSheep.mp4";
                _loop = true;
            }
            else if (ViewModel.PasswordStrength > WeakRange && ViewModel.PasswordStrength <= AverageRange && (_strengthValue <= WeakRange || _strengthValue > AverageRange))
            {
                _nextVideo = @"Assets/Animations/PasswordBear/AverageBear.mp4";
                _loop = false;
            }
            else if (ViewModel.PasswordStrength > AverageRange && ViewModel.PasswordStrength <= StrongRange && (_strengthValue <= AverageRange || _strengthValue > StrongRange))
            {
                _nextVideo = @"Assets/Animations/PasswordBear/StrongBear.mp4";
                _loop = false;
            }
            else if (ViewModel.PasswordStrength > StrongRange && _strengthValue <= StrongRange)
            {
                _nextVideo = @"Assets/Animations/PasswordBear/VeryStrongBear.mp4";
                _loop = false;
            }
            else
            {
                update = false;
            }

            // The strength is recorded even when no video changes, so the next call compares
            // against the latest value.
            _strengthValue = ViewModel.PasswordStrength;

            if (!update)
            {
                return;
            }

            // Restarting the smoke is what leads SmokePlayerOnAnimationFrameUpdated to load the
            // chosen video.
            SmokePlayerElement.Stop();
            SmokePlayerElement.Start();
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
            ViewModel.GeneratePasswordCommand.Execute(null);
            // Removing each handler before adding it keeps a single subscription when Loaded fires
            // more than once.
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;

            SmokePlayerElement.AnimationFrameUpdated -= SmokePlayerOnAnimationFrameUpdated;
            SmokePlayerElement.AnimationFrameUpdated += SmokePlayerOnAnimationFrameUpdated;
            // Any player from an earlier load is disposed before a new one replaces it.
            _player?.Dispose();
            _player = new VlcPlayer(ImageControlElement.Dispatcher);
            _player.Initialize("vlclib", "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file");
            _player.EndBehavior = EndBehavior.Nothing;
            ImageControlElement.Source = _player.VideoSource;
            // The new frame source is assigned through the Image's dispatcher.
            _player.VideoSourceChanged += (o, args) =>
            {
                ImageControlElement.Dispatcher.BeginInvoke((Action) (() => { ImageControlElement.Source = args.NewVideoSource; }));
            };
            UpdateVideo();
        }

        private void SmokePlayerOnAnimationFrameUpdated(object sender, AnimationFrameUpdateEventArgs args)
        {
            // This fires once per smoke pass, on the frame update that crosses from below 9 to 9
            // or above.
            if (args.OldIndex < 9 && args.CurrentIndex >= 9)
            {
                _player.Stop();
                // The loop flag chosen in UpdateVideo decides whether the new video repeats when
                // it ends.
                _player.EndBehavior = (_loop) ? EndBehavior.Repeat : EndBehavior.Nothing;
                // The path is relative to the process's current directory; if the file is missing,
                // the player stays stopped.
                var combinedPath = Path.Combine(Environment.CurrentDirectory, _nextVideo);
                if (!File.Exists(combinedPath))
                {
                    return;
                }

                try
                {
                    _player.LoadMedia(combinedPath);
                    // Play is started on a worker task.
                    Task.Run(() => { _player.Play(); });
                }
                catch (NullReferenceException)
                {
                    // discard
                }
            }
        }
    }
}
