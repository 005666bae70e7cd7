/*
 * Code-behind for an overlay page that hands its view model, image control and subscription panel
 * to OverlayPageBase, which holds the shared overlay behaviour. Closing runs the base close
 * handling and then the routed command that hides the overlay page. Playing a video starts the
 * base playback, waits four seconds, and then shows and animates the subscription details.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObroRia.App.Commands;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Shared;
using Page = System.Windows.Controls.Page;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    ///     Interaction logic for OverlayPage.xaml
    /// </summary>
    public partial class OverlayPage : OverlayPageBase
    {
        protected override OverlayViewModel ViewModel => DataContext as OverlayViewModel;
        protected override Image ImageControlElement => ImageControl;

        protected override StackPanel SubscriptionDetailsArea => SubscriptionDetails;

        public OverlayPage(Action hideContent)
        {
            InitializeComponent();
            // The hideContent callback reaches the base setup only after InitializeComponent, so
            // the named controls returned by the overrides already exist.
            InitializeOverlay(hideContent);
        }

        protected override void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close_Click(sender, e);
            Commands.Commands.HideOverlayPageCommand.Execute(null, this);
        }

        protected override async void PlayVideo(string videoPath)
        {
            base.PlayVideo(videoPath);
            await Task.Delay(4000);
            SubscriptionDetailsArea.Visibility = Visibility.Visible;
            ((Storyboard)TryFindResource("SubscriptionDetailsReveal"))?.Begin();
        }
    }
}
