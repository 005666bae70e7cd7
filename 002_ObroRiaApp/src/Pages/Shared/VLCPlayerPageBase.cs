/*
 * Shows video from a libVLC player in an Image control. The player is created when the page loads
 * with a fixed option set and the "vlclib" library folder, and is disposed on a worker thread when
 * it unloads. Frames reach the image through VideoSource and each VideoSourceChanged event.
 * PlayVideo initializes on demand and plays only files that exist under the current directory,
 * while StopVideo pauses and hides the image.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Meta.Vlc.Wpf;

namespace ObroRia.App.Pages.Shared
{
	public abstract class VLCPlayerPageBase : Page
	{
		protected abstract Image ImageControlElement { get; }
		protected VlcPlayer VlcPlayer = null;

		public VLCPlayerPageBase()
		{
			Loaded += VLCPlayerPageBase_Loaded;
			Unloaded += VLCPlayerPageBase_Unloaded;
		}

		protected Boolean VLCIsInitialized => VlcPlayer != null && VlcPlayer.VlcMediaPlayer != null;

		#region Events

		private void VLCPlayerPageBase_Loaded(Object sender, RoutedEventArgs e)
		{
			VLCInit();
		}

		private void VLCPlayerPageBase_Unloaded(Object sender, RoutedEventArgs e)
		{
			// Clearing the field first makes VLCIsInitialized false, so a later load or PlayVideo
			// builds a fresh player. Disposal then runs off the UI thread after the event is
			// detached.
			var player = VlcPlayer;
			VlcPlayer = null;
			if (player == null)
				return;
			player.VideoSourceChanged -= VlcPlayer_VideoSourceChanged;
			Task.Run(() =>
			{
				player.Dispose();
			});
		}
		
		#endregion
		
		#region Video Manipulation / Methods

		protected void VLCInit()
		{
			if (VLCIsInitialized)
				return;
			// Any exception during setup is swallowed, so other members go through
			// VLCIsInitialized or null checks.
			try
			{
				VlcPlayer = new VlcPlayer(ImageControlElement.Dispatcher);
				VlcPlayer.Initialize(@"vlclib",
					"-I",
					"--dummy-quiet",
					"--ignore-config",
					"--no-video-title",
					"--no-sub-autodetect-file"
				);
				VlcPlayer.EndBehavior = EndBehavior.Nothing;
				VlcPlayer.VideoSourceChanged += VlcPlayer_VideoSourceChanged;

				ImageControlElement.Source = VlcPlayer?.VideoSource;
			}
			catch {}
		}
		
		private void VlcPlayer_VideoSourceChanged(Object sender, VideoSourceChangedEventArgs e)
		{
			// BeginInvoke queues the source swap on the image's dispatcher thread.
			ImageControlElement.Dispatcher.BeginInvoke(new Action(() => { ImageControlElement.Source = e.NewVideoSource; }));
		}

		#endregion
		
		#region Virtual Members

		#region Videos

		protected virtual void StopVideo()
		{
			// The pause runs on the thread pool, while the image is hidden right away on the
			// calling thread.
			Task.Run(() => VlcPlayer?.Pause());
			ImageControlElement.Visibility = Visibility.Collapsed;
		}
		protected virtual void PlayVideo(String videoPath)
		{
			if (!VLCIsInitialized)
				VLCInit();

			VlcPlayer?.Pause();
			ImageControlElement.Visibility = Visibility.Visible;
			var path = Path.Combine(Environment.CurrentDirectory, videoPath);
			// A missing file returns quietly, leaving the player paused and the image visible.
			if (!File.Exists(path))
				return;
			try
			{
				VlcPlayer?.LoadMedia(path);
				VlcPlayer?.Play();
			}
            catch (NullReferenceException){}
		}

		#endregion

		#endregion
	}
}
