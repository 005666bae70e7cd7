using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// Plays an unlocked achievement over the window: it shows the first achievement waiting to be
    /// played, and the next one when one is unlocked while shown, and marks it played on dismiss.
    /// </summary>
    public class AchievementViewModel : NavigationViewModel
    {
        private bool _isActive;
        private bool _isForeground;
        protected UserAchievement _achievement;

        protected IAchievementService AchievementService { get; }

        protected virtual UserAchievement Achievement
        {
            get => _achievement;
            set
            {
                if (value != _achievement)
                {
                    _achievement = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => Name);
                    RaisePropertyChanged(() => VideoPath);
                }
            }
        }

        public string Name => Achievement?.Name;

        public string VideoPath => Achievement?.Video;

        public string TwitterLink => Achievement?.TwitterGIFLink;

        public string FacebookLink => Achievement?.FacebookShareLink;

        /// <summary>
        /// True while an achievement is being played.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the hosting window is in front; the name is spelled as the pages use it.
        /// </summary>
        public bool IsForegound
        {
            get => _isForeground;
            set
            {
                if (value != _isForeground)
                {
                    _isForeground = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AchievementViewModel(INavigationService navigationService, IAchievementService achievementService)
            : base(navigationService)
        {
            AchievementService = achievementService;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            AchievementService.AchievementUnlocked += AchievementService_AchievementUnlocked;
            ShowPendingAchievement();
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            AchievementService.AchievementUnlocked -= AchievementService_AchievementUnlocked;
        }

        /// <summary>
        /// Marks the shown achievement as played and moves on to the next one waiting, if any.
        /// </summary>
        public void Dismiss()
        {
            if (Achievement != null)
            {
                AchievementService.AchievementFinishedPlaying(Achievement);
            }

            ShowPendingAchievement();
        }

        /// <summary>
        /// Saves the shown achievement's GIF into the folder and gives the file's path.
        /// </summary>
        public Task<Result<string>> DownloadGIF(string downloadFolder)
        {
            return AchievementService.SaveAchievementGIF(Achievement, downloadFolder);
        }

        private void ShowPendingAchievement()
        {
            Achievement = AchievementService.GetPendingAchievement();
            IsActive = Achievement != null;
        }

        private void AchievementService_AchievementUnlocked(object sender, AchievementUnlockedEventArgs e)
        {
            RunOnMainThread(() =>
            {
                if (!IsActive)
                {
                    ShowPendingAchievement();
                }
            });
        }
    }
}
