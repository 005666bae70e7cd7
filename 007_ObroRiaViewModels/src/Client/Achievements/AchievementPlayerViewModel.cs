/*
 * Plays a queue of pending achievements one at a time. On load it fetches the pending list from
 * the achievement service and shows the first entry. Each run of VideoFinishedCommand reports the
 * current entry as played and moves to the next; after the last one, FinishedPlaying turns true.
 * The index and total drive AchievementsCountText. Load must run before the video command, because
 * the command reads the list that load stores.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;
using System;
using System.Collections.Generic;

namespace ObroRia.ViewModels.Client.Achievements
{
    public class AchievementPlayerViewModel : ObroRia.ViewModels.Client.AchievementViewModel
    {
        private int _totalAchievements;
        private int _currentAchievementIndex;
        private bool _finishedPlaying;
        private RelayCommand _videoFinishedCommand;

        /// <summary>
        /// When the shown achievement changes, the setter also raises Name and VideoPath so that
        /// views bound to them refresh together with it.
        /// </summary>
        protected override UserAchievement Achievement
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

        private List<UserAchievement> Achievements { get; set; }

        private int TotalAchievements
        {
            get => _totalAchievements;
            set
            {
                if (value != _totalAchievements)
                {
                    _totalAchievements = value;
                    RaisePropertyChanged(() => AchievementsCountText);
                }
            }
        }

        private int CurrentAchievementIndex
        {
            get => _currentAchievementIndex;
            set
            {
                if (value != _currentAchievementIndex)
                {
                    _currentAchievementIndex = value;
                    RaisePropertyChanged(() => AchievementsCountText);
                }
            }
        }

        public bool FinishedPlaying
        {
            get => _finishedPlaying;
            private set
            {
                if (value != _finishedPlaying)
                {
                    _finishedPlaying = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// CurrentAchievementIndex is zero-based, so one is added for display: index 0 of 3 pending
        /// formats with 1 and 3.
        /// </summary>
        public string AchievementsCountText => string.Format(Strings.AchievementCountFormat, CurrentAchievementIndex + 1, TotalAchievements);

        public RelayCommand VideoFinishedCommand => _videoFinishedCommand ?? (_videoFinishedCommand = new RelayCommand(ExecuteVideoFinishedCommand));

        public AchievementPlayerViewModel(INavigationService navigationService, IAchievementService achievementService)
            : base(navigationService, achievementService)
        {
        }

        protected override void ExecuteLoadCommand()
        {
            Achievements = AchievementService.GetPendingAchievements();
            // With nothing pending, only FinishedPlaying changes; index, total and Achievement
            // keep whatever they held before.
            if (Achievements.Count == 0)
            {
                FinishedPlaying = true;
                return;
            }

            // Resetting the flag lets a later load after a finished run start playing again.
            FinishedPlaying = false;
            TotalAchievements = Achievements.Count;
            CurrentAchievementIndex = 0;
            Achievement = Achievements[CurrentAchievementIndex];
        }

        protected override void ExecuteUnloadCommand()
        {
        }

        /// <summary>
        /// Reports the entry just played before deciding whether to advance, so the last entry is
        /// reported too.
        /// </summary>
        private void ExecuteVideoFinishedCommand()
        {
            AchievementService.AchievementFinishedPlaying(Achievement);

            // With 3 entries, finishing index 2 gives 2 + 1 >= 3, so playback ends and the index
            // stays on the last entry.
            if (CurrentAchievementIndex + 1 >= Achievements.Count)
            {
                FinishedPlaying = true;
                return;
            }

            CurrentAchievementIndex += 1;
            Achievement = Achievements[CurrentAchievementIndex];
        }
    }
}
