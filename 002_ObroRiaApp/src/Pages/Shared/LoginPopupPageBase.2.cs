using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Meta.Vlc;
using Meta.Vlc.Interop.Media;
using Meta.Vlc.Wpf;
using ObroRia.App.Controls;
using ObroRia.App.Services;

namespace ObroRia.App.Pages.Shared
{
    public abstract class LoginPopupPageBase : Page
    {
    	/// <summary>
    	/// The player is created on Loaded and disposed and set to null on Unloaded. The delayed
    	/// tasks catch NullReferenceException in case the page unloads before they run.
    	/// </summary>
    	private VlcPlayer _player;
    	protected abstract Image ImageControlElement { get; }
    	protected abstract AnimationPlayer SmokePlayerElement { get; }

		public LoginPopupPageBase()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		public void PlayRememberAnimation()
		{
			PlayRememberAnimation(Close);
		}

		public void PlayRememberAnimation(Action endAction)
		{   
            Task.Run(async () =>
            {
                await Task.Delay(20);
                try
                {
                    // The path is built from the current working directory, not the executable's
                    // folder.
                    _player.LoadMedia(Path.Combine(Environment.CurrentDirectory, "Assets/Animations/CaptureLogin/capturing_login_outro@2x.mp4"));
                    _player.Play();
                }
                catch (NullReferenceException)
                {
                }
            });

			// Handlers added here are never removed. endAction runs whenever the player reports
			// Ended.
			_player.AspectRatio = AspectRatio._16_9;
			_player.StateChanged += (o, args) =>
			{
				if (args.Value.Equals(MediaState.Ended))
					endAction();
			};
		}

		public void PlayForgetAnimation()
		{
			PlayForgetAnimation(Close);
		}

		public void PlayForgetAnimation(Action endAction)
		{
			// The forget animation uses the smoke player, not VLC.
			SmokePlayerElement.Start(endAction);
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			_player.Dispose();
			_player = null;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			_player = new VlcPlayer(ImageControlElement.Dispatcher);
			// libvlc options: ignore the user's VLC configuration, show no media title on the
			// video, and do not autodetect subtitle files.
			_player.Initialize("vlclib", "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file");

			// Leaves the player as it is when the media ends, instead of stopping or repeating.
			_player.EndBehavior = EndBehavior.Nothing;
			ImageControlElement.Source = _player.VideoSource;
			// The video source can be replaced during playback, so the Image is updated on its own
			// dispatcher.
			_player.VideoSourceChanged += (o, args) =>
			{
				ImageControlElement.Dispatcher.BeginInvoke(new Action(() => { ImageControlElement.Source = args.NewVideoSource; }));
			};

            Task.Run(async () =>
            {
                await Task.Delay(50);
                try
                {
                    _player.LoadMedia(Path.Combine(Environment.CurrentDirectory, "Assets/Animations/CaptureLogin/capturing_login_intro@2x.mp4"));
                    _player.Play();
                }
                catch (NullReferenceException)
                {
                }
            });
		}

		protected void Close()
		{
			Window.GetWindow(this)?.Close();
		}
	}
}
