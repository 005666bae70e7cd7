using System;
using System.Text;
using System.Threading.Tasks;

using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Models.Network;
using ObroRia.Models.Hivemind;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Decides when the sale, bonus and achievement banners appear, stores view and dismiss times
    /// through the persistence service, and raises AchievementBannerChanged whenever the
    /// achievement banner state may have changed.
    /// </summary>
    public class BannerService : IBannerService
    {
        #region Fields/Properties
        private IPersistenceService PersistenceService { get; }
        private IAccountInfoService AccountInfoService { get; }
        private IDiagnosticService DiagnosticService { get; }
        private IAchievementService AchievementService { get; }
        private IHivemindService HivemindService { get; }

        /// <summary>
        /// Start date for promotional period
        /// </summary>
        private DateTime PromoStartDate { get; set; }
        /// <summary>
        /// End date for promotional period
        /// </summary>
        private DateTime PromoEndDate { get; set; }
        /// <summary>
        /// Start date for bonus period
        /// </summary>
        private DateTime BonusTimeStartDate { get; set; }
        /// <summary>
        /// End date for bonus period
        /// </summary>
        private DateTime BonusTimeEndDate { get; set; }
        /// <summary>
        /// Time a user will be reshown the ad banner
        /// </summary>
        private TimeSpan BannerFrequency { get; set; }
        /// <summary>
        /// Time a user will be shown the bonus banner during the bonus period
        /// </summary>
        private TimeSpan BonusFrequency { get; set; }

        /// <summary>
        /// Occurs when the achievement banners change
        /// </summary>
        public event EventHandler<AchievementBannerChangedEventArgs> AchievementBannerChanged;

        /// <summary>
        /// Storage keys for banner state. Renaming one orphans the value already stored under the
        /// old key, which resets that user's banner history.
        /// </summary>
        private static class PersistenceKey
        {
            public static readonly string LastSaleBannerView = "bannerservice_lastview";
            public static readonly string LastSaleBannerBonusView = "bannerservice_lastbonusview";
            public static readonly string LastAchievementBannerClose = "bannerservice_achievementclose";
            public static readonly string AchievementBannerState = "bannerservice_achievementstate";
        }
        #endregion
        public BannerService(IPersistenceService persistenceService, IAccountInfoService accountInfoService, 
                             IAchievementService achievementService, IDiagnosticService diagnosticService, IHivemindService hivemindService)
        {
            PersistenceService = persistenceService;
            AccountInfoService = accountInfoService;
            AchievementService = achievementService;
            DiagnosticService = diagnosticService;
            HivemindService = hivemindService;

            // These subscriptions are never removed, so the account and achievement services keep
            // this instance alive for as long as they live.
            AccountInfoService.IsTrialChanged += AccountInfoService_IsTrialChanged;
            AccountInfoService.IsPremiumChanged += AccountInfoService_IsPremiumChanged;
            AchievementService.AchievementUnlocked += AchievementService_AchievementUnlocked;

            // Set defaults for promotional dates
            var startDate = new DateTime(2018, 12, 12, 0, 0, 0, DateTimeKind.Utc);
            var endDate = new DateTime(2019, 1, 14, 23, 59, 59, DateTimeKind.Utc);
            var bonusStart = new DateTime(2019, 1, 12, 0, 0, 0, DateTimeKind.Utc);
            // The promo end is also passed as the bonus end, so the bonus window runs from
            // bonusStart to the last second of the promotion.
            ConfigurePromoDates(startDate, endDate, bonusStart, endDate);

            // Set defaults for show frequency
            BannerFrequency = new TimeSpan(7, 0, 0, 0);
            // The banner may reappear once 7 days have passed since the last dismissal, or 3 days
            // during the bonus window.
            BonusFrequency = new TimeSpan(3, 0, 0, 0);
        }

        /// <summary>
        /// Replayed unlock events are ignored, so only a fresh unlock expands the banner again.
        /// </summary>
        private void AchievementService_AchievementUnlocked(object sender, AchievementUnlockedEventArgs e)
        {
            // When a new achievement is unlocked, we want to re-expand the achievement banner.
            if (e.IsReplay)
            {
                return;
            }
            // Full is saved first so that GetAchievementBannerState reads it back and keeps the
            // banner Full, as long as the user is still eligible.
            SaveAchievementBannerState(AchievementBannerState.Full);
            AchievementBannerChanged?.Invoke(this, new AchievementBannerChangedEventArgs(GetAchievementBannerState()));
        }

        /// <summary>
        /// Premium or trial status changes eligibility, so the state is recomputed and listeners
        /// are told.
        /// </summary>
        private void AccountInfoService_IsPremiumChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            AchievementBannerChanged?.Invoke(this, new AchievementBannerChangedEventArgs(GetAchievementBannerState()));
        }

        private void AccountInfoService_IsTrialChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            AchievementBannerChanged?.Invoke(this, new AchievementBannerChangedEventArgs(GetAchievementBannerState()));
        }

        /// <summary>
        /// Determines whether the promotion (sale) banner should be shown based on a number of rules.
        /// </summary>
        /// <returns></returns>
        public bool ShouldShowSaleBanner()
        {
            // Check if the promotion dates are valid and the user eligible
            if (AccountInfoService.IsPremium() && !AccountInfoService.IsTrial())
            {
                // Paying non-trial users never see the sale; trial users still see it even if
                // IsPremium is true.
                return false;
            }
            var now = DateTime.UtcNow;
            if (!now.Between(PromoStartDate, PromoEndDate))
            {
                return false;
            }

            // Get the last time the user viewed the banner. We retrieve a different
            // date depending on if the current time is the bonus period.
            DateTime? lastView = GetLastView();
            // A user with no recorded dismissal sees the banner right away. This check comes
            // before the bonus check, so a bonus view alone never suppresses it.
            if (!lastView.HasValue)
            {
                return true;
            }
            // If we're during the bonus period, we only want to check when the last
            // bonus banner was shown instead of the main banner
            if (now.Between(BonusTimeStartDate, BonusTimeEndDate))
            {
                // During the bonus window only the bonus dismissal time counts. A dismissal before
                // the window leaves no bonus date, so the banner shows again when the window
                // opens.
                var lastBonusViewTime = GetLastBonusView();
                if (!lastBonusViewTime.HasValue)
                {
                    return true;
                }
                TimeSpan? timeSinceLastBonusView = now - lastBonusViewTime;
                // The comparison is strict. With a 3-day frequency, a dismissal at 12:00 on day 1
                // allows the banner again only after 12:00 on day 4.
                return timeSinceLastBonusView > BonusFrequency;
            }

            // Last we calculate the time since the last view to decide whether to show or not
            TimeSpan? timeSinceLastView = now - lastView;
            // Returns false when the gap is exactly BannerFrequency.
            return timeSinceLastView > BannerFrequency;
        }

        /// <summary>
        /// Tracks the event on the metrics service
        /// </summary>
        /// <param name="type"></param>
        public void TrackSaleBannerInteraction(BannerInteractionType type)
        {
            // Show and Click are only reported as metrics. Only Dismiss changes the persisted
            // state that ShouldShowSaleBanner reads.
            switch (type)
            {
                case BannerInteractionType.Show:
                    DiagnosticService.TrackEvent(ClientEvent.BannerSaleView);
                    break;
                case BannerInteractionType.Click:
                    DiagnosticService.TrackEvent(ClientEvent.BannerSaleClick);
                    break;
                case BannerInteractionType.Dismiss:
                    {
                        var now = DateTime.UtcNow;
                        // We want to mark that the user closed the UI so it won't reappear immediately.
                        // If we're during bonus time we want to mark the last bonus view instead of just the last view.
                        if (now.Between(BonusTimeStartDate, BonusTimeEndDate))
                        {
                            // The bonus dismissal is stored separately so that closing the banner
                            // during the bonus window does not block it for the full 7-day
                            // frequency.
                            SetLastBonusView(now);
                        }

                        // Inside the bonus window both dates are set, because the bonus window
                        // always lies within the promo window.
                        if (now.Between(PromoStartDate, PromoEndDate))
                        {
                            SetLastView(now);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Configures how frequent the sale and bonus banner can be shown to the user
        /// </summary>
        /// <param name="bannerFrequency">General sale banner frequency</param>
        /// <param name="bonusFrequency">Bonus sale banner frequency (only used during the bonus period)</param>
        internal void ConfigureFrequency(TimeSpan bannerFrequency, TimeSpan bonusFrequency)
        {
            // Neither value is validated; a zero or negative frequency lets the banner reappear on
            // every check after the first dismissal.
            BannerFrequency = bannerFrequency;
            BonusFrequency = bonusFrequency;
        }

        /// <summary>
        /// Configures the promotion periods for the sale and bonus banners
        /// </summary>
        /// <param name="promoStart">Promotion start date in UTC</param>
        /// <param name="promoEnd">Promotion end date in UTC</param>
        /// <param name="bonusStart">[OPTIONAL] Bonus promotion start date in UTC</param>
        /// <param name="bonusEnd">[OPTIONAL] Bonus promotion end date in UTC</param>
        /// <exception cref="ArgumentException">If dates do not adhere to the respected rules</exception>
        internal void ConfigurePromoDates(DateTime promoStart, DateTime promoEnd, DateTime? bonusStart = null, DateTime? bonusEnd = null)
        {
            // Validate that the dates are configured properly
            ValidatePromoDates(promoStart, promoEnd, bonusStart, bonusEnd);
            // These are only assigned after validation succeeds, so an invalid call leaves the
            // previous dates in place.
            PromoStartDate = promoStart;
            PromoEndDate = promoEnd;
            // With no bonus given, both bonus bounds collapse to promoEnd. The bonus window is
            // then a single instant, which is in effect no bonus period.
            BonusTimeStartDate = bonusStart ?? promoEnd;
            BonusTimeEndDate = bonusEnd ?? promoEnd;
        }

        /// <summary>
        /// Rules: start is not after end; bonus bounds are given together or not at all; when
        /// given, both lie inside the promo window. Equal dates pass.
        /// </summary>
        private void ValidatePromoDates(DateTime promoStart, DateTime promoEnd, DateTime? bonusStart, DateTime? bonusEnd)
        {
            // Sanity check, make sure the start and end dates are valid
            if (promoStart > promoEnd)
            {
                throw new ArgumentException("promoStart must be before promoEnd");
            }
            // We must either have both bonus values or neither
            if (bonusStart.HasValue ^ bonusEnd.HasValue)
            {
                throw new ArgumentException("must specify both bonusStart and bonusEnd");
            }
            // If present, make sure the bonus timeframe is within the main sale timeframe
            if (bonusStart.HasValue && bonusEnd.HasValue)
            {
                if (bonusStart.Value > bonusEnd.Value)
                {
                    throw new ArgumentException("bonusStart must be before bonusEnd");
                }
                if (!bonusStart.Value.Between(promoStart, promoEnd))
                {
                    throw new ArgumentException("bonusStart must be between promoStart and promoEnd");
                }
                if (!bonusEnd.Value.Between(promoStart, promoEnd))
                {
                    throw new ArgumentException("bonusEnd must be between promoStart and promoEnd");
                }
            }
        }

        private DateTime? GetLastView()
        {
            return GetPersistedDate(PersistenceKey.LastSaleBannerView);
        }

        private void SetLastView(DateTime? date)
        {
            SetPersistedDate(PersistenceKey.LastSaleBannerView, date);
        }

        private DateTime? GetLastBonusView()
        {
            return GetPersistedDate(PersistenceKey.LastSaleBannerBonusView);
        }

        private void SetLastBonusView(DateTime? date)
        {
            SetPersistedDate(PersistenceKey.LastSaleBannerBonusView, date);
        }

        /// <summary>
        /// Returns null when the stored value is missing, fails to load, is empty, or cannot be
        /// parsed, so a bad value acts as if there had never been a dismissal.
        /// </summary>
        private DateTime? GetPersistedDate(string key)
        {
            // Default to resetting
            var storedDateResult = PersistenceService.GetString(key);
            if (!storedDateResult.IsSuccess)
            {
                return null;
            }
            // Since user can edit this value, just be careful
            if (!string.IsNullOrEmpty(storedDateResult.Value) &&
                    DateTime.TryParse(storedDateResult.Value, out var parsedDate))
            {
                // TryParse follows the current culture. Converting to UTC keeps comparisons with
                // DateTime.UtcNow consistent.
                return parsedDate.ToUniversalTime();
            }
            return null;
        }

        /// <summary>
        /// Passing null removes the key, which makes the next read return null.
        /// </summary>
        private void SetPersistedDate(string key, DateTime? date)
        {
            if (date.HasValue)
            {
                // ISO 8601
                PersistenceService.Persist(key, date.Value.ToString("u"));
            }
            else
            { 
                PersistenceService.Delete(key);
            }
        }

        private AchievementBannerState GetPreviousAchievementBannerState()
        {
            // A missing or unreadable value falls back to 0, which is cast straight to the enum
            // without a range check.
            var fromStoreResult = PersistenceService.GetObject<int>(PersistenceKey.AchievementBannerState);
            var value = 0;
            if (fromStoreResult.IsSuccess)
            {
                value = fromStoreResult.Value;
            }
            return (AchievementBannerState)value;
        }

        private void SaveAchievementBannerState(AchievementBannerState state)
        {
            PersistenceService.Persist(PersistenceKey.AchievementBannerState, (int)state);
        }

        /// <summary>
        /// Builds event names such as "achieve_save_minimal_completed_prompt_dismiss". The order of
        /// the parts is fixed, and an unknown type leaves the name ending in "_prompt_".
        /// </summary>
        private string CreateHivemindEventName(BannerInteractionType type, AchievementBannerState state, bool promoCompleted)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("achieve_save");
            if (state == AchievementBannerState.Minimized)
            {
                builder.Append("_minimal");
            }
            if (promoCompleted)
            {
                builder.Append("_completed");
            }
            builder.Append("_prompt_");
            switch (type)
            {
                case BannerInteractionType.Show:
                    builder.Append("impression");
                    break;
                case BannerInteractionType.Click:
                    builder.Append("interaction");
                    break;
                case BannerInteractionType.Dismiss:
                    builder.Append("dismiss");
                    break;
                default:
                    break;
            }

            return builder.ToString();
        }

        public void TrackAchievementBannerInteraction(BannerInteractionType type, AchievementBannerState state, bool promoCompleted, bool isExtension)
        {
            var eventName = CreateHivemindEventName(type, state, promoCompleted);
            // We don't need to block, so run this asynchronously
            _ = Task.Run(async () => await HivemindService.TrackFeatureUsedAsync(eventName, isExtension ? ClientType.Extension : ClientType.App));

            if (type != BannerInteractionType.Dismiss)
            {
                return;
            }

            // A dismissal minimizes the banner and starts the 7-day timer after which it expands
            // again.
            SetPersistedDate(PersistenceKey.LastAchievementBannerClose, DateTime.UtcNow);
            SaveAchievementBannerState(AchievementBannerState.Minimized);
            AchievementBannerChanged?.Invoke(this, new AchievementBannerChangedEventArgs(GetAchievementBannerState()));
        }

        /// <summary>
        /// This has a side effect: every call persists the state it computes, so later calls read
        /// that state back as lastState.
        /// </summary>
        public AchievementBannerState GetAchievementBannerState()
        {
            var lastAchievementBannerClose = GetPersistedDate(PersistenceKey.LastAchievementBannerClose);
            var lastState = GetPreviousAchievementBannerState();
            var isEligible = AccountInfoService.IsTrial() || !AccountInfoService.IsPremium();
            var achievementThreshold = AchievementService.GetAchievementDiscountThreshold();
            AchievementBannerState state;
            // A discount threshold below 1 hides the banner, whether or not the user is eligible.
            if (!isEligible || achievementThreshold < 1)
            {
                state = AchievementBannerState.Hidden;
            }
            else if (!lastAchievementBannerClose.HasValue || lastState == AchievementBannerState.Full || DateTime.UtcNow - lastAchievementBannerClose > TimeSpan.FromDays(7))
            {
                state = AchievementBannerState.Full;
            }
            else
            {
                state = AchievementBannerState.Minimized;
            }

            // Saving Hidden means a user who becomes eligible again starts from Hidden rather than
            // Full. Only a missing close date, a Full state or an expired timer expands the
            // banner.
            SaveAchievementBannerState(state);
            return state;
        }

        /// <summary>
        /// Determines whether the social share banner should be shown.
        /// </summary>
        /// <returns></returns>
        public bool ShouldShowSocialShareBanner()
        {
            return true;
        }

        public void TrackSocialShareBannerInteraction(BannerInteractionType type)
        {

        }
    }
}
