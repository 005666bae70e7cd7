/*
 * Code-behind for a banner page. The close button collapses the banner's border in place rather
 * than navigating away, and the tweet button asks the application to open its social share window.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client.Banners
{
    /// <summary>
    /// Interaction logic for SocialShareBannerPage.xaml
    /// </summary>
    public partial class SocialShareBannerPage : Page
    {
        public SocialShareBannerPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            BannerBorder.Visibility = Visibility.Collapsed;
        }

        private void TweetButton_Click(object sender, RoutedEventArgs e) => App.Current.ShowSocialShareWindow();
    }
}
