/*
 * Decides whether the sale, achievement and social-share banners should show, and records user
 * interactions with each; achievement banner state changes are also raised through an event.
 */
using System;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface IBannerService
    {
        event EventHandler<AchievementBannerChangedEventArgs> AchievementBannerChanged;

        bool ShouldShowSaleBanner();

        void TrackSaleBannerInteraction(BannerInteractionType type);

        AchievementBannerState GetAchievementBannerState();

        /// <summary>
        /// Unlike the other Track methods, which take only the interaction type, this one also
        /// takes the banner state plus promo-completed and extension flags.
        /// </summary>
        void TrackAchievementBannerInteraction(BannerInteractionType type, AchievementBannerState state, bool promoCompleted, bool isExtension);

        bool ShouldShowSocialShareBanner();

        void TrackSocialShareBannerInteraction(BannerInteractionType type);
    }
}
