/*
 * Holds three share entries, each pairing an image path with the message text shown with it.
 */
using System.Collections.ObjectModel;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Client
{
    public class DesignerSocialShareVM
    {
        public ObservableCollection<SocialShareItem> ShareItems { get; set; }

        public DesignerSocialShareVM()
        {
            // Each image path is application-relative, beginning with /Assets. The order here is
            // the display order in a bound list.
            ShareItems = new ObservableCollection<SocialShareItem>
            {
                new SocialShareItem("/Assets/Images/SocialShare/bear_on_rocket.png", "I love how @ExampleVault autofills my passwords. Makes bear-owsing so much faster #bearpuns passwords.example/?twitter=1 pic.twitter.com/oY3Bii3FAE"),
                new SocialShareItem("/Assets/Images/SocialShare/lock_screen.png", "I got tired of forgetting passwords. Now I @ExampleVault them with this simple app #bearpuns passwords.example/?twitter=1 pic.twitter.com/VFcRZYROGI"),
                new SocialShareItem("/Assets/Images/SocialShare/bear_facepalm.png", "It's unbearable when my friends use the same password on all their sites. If that's you friend, check out @ExampleVault #bearpuns passwords.example/?twitter=1 pic.twitter.com/pNqlzD8j0S")
            };
        }

    }
}
