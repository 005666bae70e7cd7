/*
 * Backs the social share prompt: a fixed set of three share items, each with an image, a video and
 * tweet text, plus the one the user selects. CreateShareLink turns the selection into a Twitter
 * intent address that carries the tweet text. Opening the prompt and clicking share are both
 * reported to the tracking service under an action id built from the account's paid state.
 * Clicking share also unlocks the sharing achievement.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using ObroRia.Models.Achievements;
using ObroRia.Models.Hivemind;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.ViewModels.Client
{
    public class SocialShareViewModel : ObroRiaViewModel
    {
        public ObservableCollection<SocialShareItem> ShareItems { get; }

        public SocialShareItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    RaisePropertyChanged();
                }
            }
        }

        private IAchievementService AchievementService { get; }
        private IHivemindService HivemindService { get; }
        private IAccountInfoService AccountInfoService { get; }

        public SocialShareViewModel(IAchievementService achievementService, IHivemindService hivemindService, IAccountInfoService accountInfoService)
        {
            AchievementService = achievementService;
            HivemindService = hivemindService;
            AccountInfoService = accountInfoService;

            ShareItems = new ObservableCollection<SocialShareItem>
            {
                new SocialShareItem("/Assets/Images/SocialShare/bear_on_rocket.png", "Assets/Videos/SocialShare/iOS_12_AutoFill.mp4",
                    "I love how @ObroRia autofills my passwords. Makes bear-owsing so much faster #bearpuns www.vaultapp.example/try?utm_source=twitter pic.twitter.com/oY3Bii3FAE"),
                new SocialShareItem("/Assets/Images/SocialShare/lock_screen.png", "Assets/Videos/SocialShare/lock_screen_to_share.mp4",
                    "I got tired of forgetting passwords. Now I @ObroRia them with this simple app #bearpuns www.vaultapp.example/try?utm_source=twitter pic.twitter.com/VFcRZYROGI"),
                new SocialShareItem("/Assets/Images/SocialShare/bear_facepalm.png", "Assets/Videos/SocialShare/bear_facepalm.mp4",
                    "It's unbearable when my friends use the same password on all their sites. If that's you friend, check out @ObroRia #bearpuns www.vaultapp.example/try?utm_source=twitter pic.twitter.com/pNqlzD8j0S"),
            };
        }

        private SocialShareItem _selectedItem;

        /// <summary>
        /// Returns null when nothing is selected. Uri.EscapeDataString percent-encodes the whole
        /// text, so spaces, '@', '#', '/' and '?' inside it stay part of the text value instead of
        /// breaking the query; an unescaped '#' would otherwise begin a fragment.
        /// </summary>
        public string CreateShareLink()
        {
            if (SelectedItem == null)
            {
                return null;
            }

            var shareText = Uri.EscapeDataString(SelectedItem.TweetText);
            return $"https://twitter.com/intent/tweet?text={shareText}";
        }

        public async Task UnlockSharingAchievementAsync()
        {
            // The achievement is unlocked first, so if that call throws, the share click is not
            // tracked.
            await AchievementService.UnlockAchievementAsync(AchievementId.ShareABear);
            await HivemindService.TrackFeatureUsedAsync(CreateHivemindActionId(true), ClientType.App);
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            HivemindService.TrackFeatureUsedAsync(CreateHivemindActionId(false), ClientType.App);
        }

        /// <summary>
        /// Trial accounts count as free even when premium. A paid account that clicked share gives
        /// "tweet_paid_prompt_interaction_open_twitter", and a free or trial account opening the
        /// modal gives "tweet_free_prompt_interaction_open_modal".
        /// </summary>
        private string CreateHivemindActionId(bool shareClicked)
        {
            var hasPaidSubscription = AccountInfoService.IsPremium() && !AccountInfoService.IsTrial();
            return "tweet_" + (hasPaidSubscription ? "paid" : "free") + "_prompt_interaction_" + (shareClicked ? "open_twitter" : "open_modal");
        }
    }
}
