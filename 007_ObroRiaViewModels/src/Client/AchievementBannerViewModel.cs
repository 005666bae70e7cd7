/*
 * Drives the achievement banner's counters, visibility flags and text from the achievement and
 * banner services. On load it subscribes to three service events and refreshes at once; on unload
 * it removes those handlers. Each event funnels into UpdateAchievementsBar, which sets the
 * threshold first because the unlocked count and PromoUnlocked depend on it. The three tracking
 * methods report an interaction together with the current banner size and promo status.
 * GetUpgradeLinkAsync returns the link from the API, or sends an error banner message and returns
 * null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
	public class AchievementBannerViewModel : ObroRiaViewModel
	{
		private int _achievementThreshold;
		private int _achievementsUnlocked;
		private bool _shouldShowLargeBanner;
		private bool _shouldShowSmallBanner;
		private string _achievementProgressText;
		private string _achievementsLeftText;
		private string _unlockAchievementsText;

		/// <summary>
		/// Minimum number of completed discount-eligible achievements needed for the promo;
		/// PromoUnlocked compares AchievementsUnlocked against this.
		/// </summary>
		public int AchievementThreshold
		{
			get { return _achievementThreshold; }
			protected set
			{
				if (value != _achievementThreshold)
				{
					_achievementThreshold = value;
					RaisePropertyChanged();
					// PromoUnlocked has no backing field and is computed from this value and
					// AchievementsUnlocked, so bindings must be told it may have changed too.
					RaisePropertyChanged(() => PromoUnlocked);
				}
			}
		}

		public int AchievementsUnlocked
		{
			get { return _achievementsUnlocked; }
			protected set
			{
				if (value != _achievementsUnlocked)
				{
					_achievementsUnlocked = value;
					RaisePropertyChanged();
					RaisePropertyChanged(() => PromoUnlocked);
				}
			}
		}

		public bool ShouldShowLargeBanner
		{
			get { return _shouldShowLargeBanner; }
			protected set
			{
				if (value != _shouldShowLargeBanner)
				{
					_shouldShowLargeBanner = value;
					RaisePropertyChanged();
				}
			}
		}

		public bool ShouldShowSmallBanner
		{
			get { return _shouldShowSmallBanner; }
			protected set
			{
				if (value != _shouldShowSmallBanner)
				{
					_shouldShowSmallBanner = value;
					RaisePropertyChanged();
				}
			}
		}

		public string AchievementProgressText
		{
			get { return _achievementProgressText; }
			protected set
			{
				if (value != _achievementProgressText)
				{
					_achievementProgressText = value;
					RaisePropertyChanged();
				}
			}
		}

		public string AchievementsLeftText
		{
			get { return _achievementsLeftText; }
			protected set
			{
				if (value != _achievementsLeftText)
				{
					_achievementsLeftText = value;
					RaisePropertyChanged();
				}
			}
		}

		public string UnlockAchievementsText
		{
			get { return _unlockAchievementsText; }
			protected set
			{
				if (value != _unlockAchievementsText)
				{
					_unlockAchievementsText = value;
					RaisePropertyChanged();
				}
			}
		}

		protected IAchievementService AchievementService { get; }

		protected IBannerService BannerService { get; }

		protected IApiClientService ApiService { get; }

		/// <summary>
		/// True once the clamped unlocked count reaches the threshold; a threshold of 0 makes this
		/// true, since the count is never negative.
		/// </summary>
		public bool PromoUnlocked
		{
			get { return AchievementsUnlocked >= AchievementThreshold; }
		}

		public bool IsExtension { get; set; }

		public AchievementBannerViewModel(IAchievementService achievementService,
			IBannerService bannerService,
			IApiClientService apiService)
		{
			AchievementService = achievementService;
			BannerService = bannerService;
			ApiService = apiService;
		}

		public void CloseLargeAchievementBanner()
		{
			// Any state other than a shown large banner is reported as Small, including when
			// neither banner is shown.
			BannerService.TrackAchievementBannerInteraction(BannerInteractionType.Close,
				ShouldShowLargeBanner ? AchievementBannerState.Large : AchievementBannerState.Small,
				PromoUnlocked,
				IsExtension);
		}

		public void TrackBannerClick()
		{
			BannerService.TrackAchievementBannerInteraction(BannerInteractionType.Click,
				ShouldShowLargeBanner ? AchievementBannerState.Large : AchievementBannerState.Small,
				PromoUnlocked,
				IsExtension);
		}

		public void TrackBannerView()
		{
			BannerService.TrackAchievementBannerInteraction(BannerInteractionType.View,
				ShouldShowLargeBanner ? AchievementBannerState.Large : AchievementBannerState.Small,
				PromoUnlocked,
				IsExtension);
		}

		public async Task<string> GetUpgradeLinkAsync()
		{
			var result = await ApiService.GetUpgradeLinkAsync();

			if (result.IsSuccess)
			{
				return result.Value;
			}

			// Show error
			MessengerInstance.Send(new ShowErrorBannerMessage(ErrorStrings.GenericConnection));
			// Callers must handle null, which means the error banner has already been requested.
			return null;
		}

		protected override void ExecuteLoadCommand()
		{
			base.ExecuteLoadCommand();

			// UpdateAchievementsBar is called right after subscribing, so the bar has values
			// without waiting for the first event.
			AchievementService.AchievementUnlocked += AchievementService_AchievementUnlocked;
			AchievementService.AchievementsUpdated += AchievementService_AchievementsUpdated;
			BannerService.AchievementBannerChanged += BannerService_AchievementBannerChanged;

			UpdateAchievementsBar();
		}

		protected override void ExecuteUnloadCommand()
		{
			base.ExecuteUnloadCommand();

			// Handlers are removed in reverse order of subscription; leaving them attached would
			// keep the services referencing this view model after unload.
			BannerService.AchievementBannerChanged -= BannerService_AchievementBannerChanged;
			AchievementService.AchievementsUpdated -= AchievementService_AchievementsUpdated;
			AchievementService.AchievementUnlocked -= AchievementService_AchievementUnlocked;
		}

		private void BannerService_AchievementBannerChanged(object sender, AchievementBannerChangedEventArgs e)
		{
			// All three handlers hand the same full refresh to RunOnMainThread rather than running
			// it directly where the event was raised, because the refresh sets bound properties.
			RunOnMainThread(UpdateAchievementsBar);
		}

		private void AchievementService_AchievementsUpdated(object sender, EventArgs e)
		{
			RunOnMainThread(UpdateAchievementsBar);
		}

		private void AchievementService_AchievementUnlocked(object sender, AchievementUnlockedEventArgs e)
		{
			RunOnMainThread(UpdateAchievementsBar);
		}

		protected virtual void UpdateAchievementsBar()
		{
			AchievementThreshold = AchievementService.GetAchievementDiscountThreshold();

			var bannerState = BannerService.GetAchievementBannerState();
			ShouldShowLargeBanner = bannerState == AchievementBannerState.Large;
			ShouldShowSmallBanner = bannerState == AchievementBannerState.Small;

			var completedDiscountAchievements = AchievementService.GetAchievements()
				.Count(a => a.EligibleForDiscount && a.Completed);

			// Clamping to the threshold keeps leftToUnlock at zero or above and stops the progress
			// text from exceeding the total: threshold 5 with 7 completed gives 5 unlocked, 0 left
			// and PromoUnlocked true.
			AchievementsUnlocked = Math.Min(AchievementThreshold, completedDiscountAchievements);

			var leftToUnlock = AchievementThreshold - AchievementsUnlocked;

			AchievementProgressText =
				string.Format(Strings.AchievementsUnlockedFormat, AchievementsUnlocked, AchievementThreshold);

			// Exactly one remaining uses the singular string; threshold 5 with 4 completed gives
			// leftToUnlock 1, while 0 or 2 or more use the formatted plural.
			if (leftToUnlock == 1)
			{
				AchievementsLeftText = Strings.AchievementsLeftSingle;
			}
			else
			{
				AchievementsLeftText = string.Format(Strings.AchievementsLeft, leftToUnlock);
			}

			// Evaluated after AchievementsUnlocked has been updated, so the text matches the new
			// promo status.
			if (PromoUnlocked)
			{
				UnlockAchievementsText = Strings.AchievementEarnedDiscount;
			}
			else
			{
				UnlockAchievementsText = string.Format(Strings.AchievementPromoCopy, AchievementThreshold);
			}
		}
	}
}
