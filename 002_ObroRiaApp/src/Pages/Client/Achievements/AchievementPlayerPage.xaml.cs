/*
 * Hosts the achievement video page and reports when playback is over. It hands its own controls
 * and view model to the shared base page through the overridden properties. Both a skip click and
 * the player reaching the Ended state run the view model's VideoFinishedCommand. The page raises
 * its FinishedPlaying event only after the view model's FinishedPlaying flag becomes true, and it
 * listens for that flag only while the page is loaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Meta.Vlc;
using Meta.Vlc.Interop.Media;
using MediaState = Meta.Vlc.Interop.Media.MediaState;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Client.Achievements;

namespace ObroRia.App.Pages.Client.Achievements
{
    public partial class AchievementPlayerPage : AchievementsPageBase
    {
        /// <summary>
        /// This is read from DataContext on every access, so it follows any later DataContext
        /// change. It is null when the context is not an AchievementPlayerViewModel.
        /// </summary>
        protected override ObroRia.ViewModels.Client.AchievementViewModel ViewModel => DataContext as AchievementPlayerViewModel;
        protected override Button ShareBearButton => ShareThisBearButton;
        protected override System.Windows.Controls.Primitives.Popup ShareBearPopup => ShareThisBearPopup;
        protected override Image ImageControlElement => PlayerImage;

        /// <summary>
        /// ViewModel_PropertyChanged raises this event. The skip and Ended paths only reach it
        /// through the view model's flag.
        /// </summary>
        public event EventHandler<EventArgs> FinishedPlaying;

        public AchievementPlayerPage()
        {
            InitializeComponent();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional calls let a skip happen before any of the animations or the
            // timer exist.
            InAnimation?.Stop();
            OutAnimation?.Stop();
            AnimationTimer?.Stop();
            PlayerImage.Visibility = Visibility.Hidden;
           
            (ViewModel as AchievementPlayerViewModel).VideoFinishedCommand.Execute(null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The matching unsubscribe in Page_Unloaded stops the page from handling view model
            // changes after it leaves the tree.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = ViewModel as AchievementPlayerViewModel;

            // Both the property name and its current value are checked, so a change of
            // FinishedPlaying back to false raises nothing.
            if (e.PropertyName.Equals(nameof(AchievementPlayerViewModel.FinishedPlaying))
                && viewModel.FinishedPlaying)
            {
                FinishedPlaying?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void PlayerOnStateChanged(object sender, ObjectEventArgs<MediaState> args)
        {
            // Ended is handled here and never reaches the base handler. Every other state is
            // passed on to it.
            if (args.Value.Equals(MediaState.Ended))
            {
                (ViewModel as AchievementPlayerViewModel).VideoFinishedCommand.Execute(null);
            }
            else
            {
                base.PlayerOnStateChanged(sender, args);
            }
        }
    }
}
