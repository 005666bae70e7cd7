/*
 * Client overlay page that hands its image and subscription-details controls to OverlayPageBase
 * and, when a video plays, reveals the subscription details after a fixed delay.
 */
using System.Threading.Tasks;
using System.Windows;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
	public partial class OverlayPage : OverlayPageBase
	{
		protected override OverlayViewModel ViewModel => DataContext as OverlayViewModel;

		protected override System.Windows.Controls.Image ImageControlElement => ImageControl;

		protected override System.Windows.Controls.StackPanel SubscriptionDetailsArea => SubscriptionDetails;

		public OverlayPage()
		{
			InitializeComponent();

			InitializeOverlay(null);
		}

		protected override async void PlayVideo(string videoPath)
		{
			base.PlayVideo(videoPath);

			// After 2750 ms the details panel becomes visible and the SubscriptionDetailsReveal
			// storyboard starts, but only if that resource is found.
			await Task.Delay(2750);

			SubscriptionDetailsArea.Visibility = Visibility.Visible;

			(TryFindResource("SubscriptionDetailsReveal") as System.Windows.Media.Animation.Storyboard)?
				.Begin();
		}
	}
}
