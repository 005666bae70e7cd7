using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Meta.Vlc;
using Meta.Vlc.Interop.Media;
using Meta.Vlc.Wpf;
using ObroRia.ViewModels.Client.Achievements;

namespace ObroRia.App.Pages.Client.Achievements
{
	/// <summary>
	/// Interaction logic for AchievementPlayerPage.xaml
	/// </summary>
	public partial class AchievementPlayerPage : Page
	{
		private AchievementPlayerViewModel ViewModel => DataContext as AchievementPlayerViewModel;

		private VlcPlayer VlcPlayer { get; set; }
		private Storyboard InAnimation { get; set; }
		private Storyboard OutAnimation { get; set; }
		private DispatcherTimer AnimationTimer { get; set; }

		public event EventHandler<EventArgs> FinishedPlaying;

		public AchievementPlayerPage()
		{
			this.InitializeComponent();
		}

		private void SkipButton_Click(object sender, RoutedEventArgs e)
		{
			// Stopping both animations and the timer keeps a pending out-animation from firing
			// during the next video.
			InAnimation?.Stop();
			OutAnimation?.Stop();
			AnimationTimer?.Stop();
			PlayerImage.Visibility = Visibility.Hidden;
			this.ViewModel.VideoFinishedCommand.Execute(null);
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// This subscription is paired with the unsubscribe in Page_Unloaded.
			this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			InAnimation = (Storyboard)this.TryFindResource("TextAnimationIn");
			OutAnimation = (Storyboard)this.TryFindResource("TextAnimationOut");

			VlcPlayer = new VlcPlayer(PlayerImage.Dispatcher);
			VlcPlayer.Initialize("vlclib", new[]
			{
				"-I", // No Interface mean make our own interface, for now we use default one.
				"--dummy-quiet", // Remove some logs inside console
				"--ignore-config", // Don't load the configuration file.
				"--no-video-title", // Don't show video title
				"--no-sub-autodetect-file", // Don't load any subtitles
			});

			VlcPlayer.StateChanged += VlcPlayer_StateChanged;
			VlcPlayer.VideoSourceChanged += VlcPlayer_VideoSourceChanged;
			PlayerImage.Source = VlcPlayer.VideoSource;

			// This runs last because a VideoPath change calls PlayVideo, which does nothing while
			// VlcPlayer is still null.
			this.ViewModel.LoadedCommand.Execute(null);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			// The player is disposed off the UI thread and then cleared, and PlayVideo checks for
			// that null.
			Task.Run(() =>
			{
				VlcPlayer.Dispose();
				VlcPlayer = null;
			});
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// FinishedPlaying is checked first, and only a true value raises the page event.
			if (e.PropertyName.Equals(nameof(AchievementPlayerViewModel.FinishedPlaying)) && this.ViewModel.FinishedPlaying)
			{
				FinishedPlaying?.Invoke(this, EventArgs.Empty);
				return;
			}

			if (e.PropertyName.Equals(nameof(AchievementPlayerViewModel.VideoPath)) && !string.IsNullOrEmpty(this.ViewModel.VideoPath))
			{
				PlayVideo();
			}
		}

		private void PlayVideo()
		{
			if (VlcPlayer is null)
			{
				return;
			}

			// The image stays hidden until the player reports Playing.
			PlayerImage.Visibility = Visibility.Hidden;
			// VideoPath is resolved against the process's current directory.
			string fullPath = Path.Combine(Environment.CurrentDirectory, this.ViewModel.VideoPath);
			try
			{
				VlcPlayer.LoadMedia(fullPath);
				// Play starts half a second after LoadMedia, on a thread-pool thread rather than
				// the UI thread.
				Task.Delay(TimeSpan.FromSeconds(0.5)).ContinueWith(t =>
				{
					VlcPlayer.Play();
				});
			}
			catch (NullReferenceException)
			{
				// ContentPresenter from AchievementPlayerPage has "_synchronized == 1" flag set for some reason.
				// This will cause lot of exception when user skip to next video too fast.
				// Looks like it doesn't cause too much issue so just catch the exception and ignore it.
			}
		}

		private void VlcPlayer_VideoSourceChanged(object sender, VideoSourceChangedEventArgs e)
		{
			// A anonymous function allow us to access the parent variables.
			PlayerImage.Dispatcher.BeginInvoke(new Action(() =>
			{
				PlayerImage.Source = e.NewVideoSource;
			}));
		}

		private void VlcPlayer_StateChanged(object sender, ObjectEventArgs<MediaState> args)
		{
			// Ended reports completion through the same command that Skip uses.
			if (args.Value.Equals(MediaState.Ended))
			{
				this.ViewModel.VideoFinishedCommand.Execute(null);
				return;
			}

			if (args.Value.Equals(MediaState.Playing))
			{
				PlayerImage.Visibility = Visibility.Visible;

				// Backtracking so that the animation out is at 500ms before video reports that it ends
				TimeSpan backtrackingTime = VlcPlayer.Length.Subtract(TimeSpan.FromSeconds(.500));

				// Setup a timer to trigger an Out animation when the video is about to end
				AnimationTimer = new DispatcherTimer();
				// For example, a 10 s video gives a 9.5 s interval, so the 0.5 s out-animation
				// ends as playback ends; a video shorter than 0.5 s gives a negative interval,
				// which DispatcherTimer rejects.
				AnimationTimer.Interval = backtrackingTime;
				AnimationTimer.Tick += (s, e) =>
				{
					OutAnimation.Begin();
					// The timer is stopped on its first tick so the out-animation runs only once.
					AnimationTimer.Stop();
				};

				AnimationTimer.Start();
				InAnimation.Begin();
			}
		}
	}
}
