/*
 * Code-behind for a WPF page that lists achievements, filters them through the view model, opens
 * upgrade links in the shell and plays a staggered "reveal" animation for newly earned
 * achievements. On load it runs the view model's load command and, if an achievement is still
 * pending, first hosts an AchievementPlayerPage and starts the reveal only when that page
 * finishes. The reveal depends on four lists (placeholders, content grids, smoke players and fresh
 * labels) that the elements' Loaded handlers fill for achievements the view model marks for
 * reveal. Each content grid also gets a generated smoke player whose own Loaded event adds it to
 * its list. Every handler retries PlayAchievementReveal, which runs only once all four lists match
 * the view model's reveal count. Timed steps run on thread-pool continuations and return to the UI
 * thread through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;

using ObroRia.App.Controls;
using ObroRia.Models.Achievements;
using ObroRia.ViewModels.Client.Achievements;

namespace ObroRia.App.Pages.Client.Achievements
{
    /// <summary>
    /// Interaction logic for AchievementsPage.xaml
    /// </summary>
    public partial class AchievementsPage : Page
    {
        /// <summary>
        /// Raised directly on each fresh label once its smoke has fully appeared; with
        /// RoutingStrategy.Direct only handlers on that label itself receive it.
        /// </summary>
        public static readonly RoutedEvent SmokePlayerAnimationEndedEvent =
            EventManager.RegisterRoutedEvent("SmokePlayerAnimationEndedEvent", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Image));

        // Should match the actual dimensions and the frame count of the smoke animation assets
        private const int SmokePlayerWidth = 473;
        /// <summary>
        /// Used to centre the smoke player over its target; at 25 fps the 23 frames last 920 ms.
        /// </summary>
        private const int SmokePlayerHeight = 220;
        private const int SmokePlayerZIndex = 100;
        private const int SmokePlayerFps = 25;
        private const int SmokePlayerFrameCount = 23;

        /// <summary>
        /// Gap between the start of one achievement's sequence and the next: 0 ms, 250 ms, 500 ms
        /// and so on.
        /// </summary>
        private const int DelayBetweenSequencesMs = 250;
        private const int FreshLabelAnimationDurationMs = 300;
        /// <summary>
        /// Time allowed for one sequence before the achievements are marked as seen.
        /// </summary>
        private const int AnimationSequenceDurationMs = 1220;

        /// <summary>
        /// Handlers below use this without a null check, so they require the DataContext to be an
        /// AchievementViewModel.
        /// </summary>
        private AchievementViewModel ViewModel => DataContext as AchievementViewModel;

        /// <summary>
        /// True only when each list holds exactly one element per achievement to reveal; for
        /// example, 3 achievements need 3 of each. With nothing to reveal and empty lists it is
        /// also true.
        /// </summary>
        private bool AnimationComponentsLoaded =>
            SmokePlayers.Count == ViewModel.AchievementsToReveal.Count
            && Placeholders.Count == ViewModel.AchievementsToReveal.Count
            && AchievementContentContainers.Count == ViewModel.AchievementsToReveal.Count
            && FreshLabels.Count == ViewModel.AchievementsToReveal.Count;

        /// <summary>
        /// Filled in Loaded order, not display order; PlayAchievementReveal sorts them before
        /// pairing elements by index.
        /// </summary>
        private List<AnimationPlayer> SmokePlayers = new List<AnimationPlayer>();
        private List<Image> Placeholders = new List<Image>();
        private List<Grid> AchievementContentContainers = new List<Grid>();
        private List<Image> FreshLabels = new List<Image>();

        /// <summary>
        /// The doubled braces leave a literal {0} in the path given to AnimationPlayer's BasePath.
        /// </summary>
        private readonly string SmokePlayerBasePath = $"Assets/Animations/AchievementBear/PuffOfSmoke/featured_achievement_{{0}}_@2x.png";

        public AchievementsPage()
        {
            InitializeComponent();
        }

        private void AchievementItemSource_Filter(object sender, FilterEventArgs filterEventArgs)
        {
            // Runs for each item of the CollectionViewSource; the view model alone decides
            // visibility.
            filterEventArgs.Accepted = ViewModel.ShouldShowAchievement(filterEventArgs.Item);
        }

        private void FilterByButton_Click(object sender, RoutedEventArgs e)
        {
            FilterByPopup.IsOpen = !FilterByPopup.IsOpen;
        }

        private void FilterByListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Closes the popup, then refreshes the default view so the filter above runs again
            // with the new choice.
            FilterByPopup.IsOpen = false;

            // Guards against the event firing before the list view field is assigned.
            if (AchievementListView != null)
            {
                CollectionViewSource.GetDefaultView(AchievementListView.ItemsSource).Refresh();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads data before subscribing and before the pending check, which reads the loaded
            // state.
            ViewModel.LoadCommand.Execute(null);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Play animation if there are unseen achievements
            if (ViewModel.HasPendingAchievement())
            {
                // The reveal waits until the player page finishes, because PlayAchievementReveal
                // returns early while an achievement is still pending.
                var page = new AchievementPlayerPage();
                this.PlayerFrame.Content = page;
                this.PlayerFrame.Visibility = Visibility.Visible;
                page.FinishedPlaying += (s, args) =>
                {
                    this.PlayerFrame.Visibility = Visibility.Collapsed;
                    this.PlayerFrame.Content = null;
                    PlayAchievementReveal();
                };
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs args)
        {
            // Unsubscribes before unloading so the view model no longer calls into a page that is
            // gone.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.UnloadCommand.Execute(null);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals("UpgradeLink", e.PropertyName) && !string.IsNullOrEmpty(ViewModel.UpgradeLink))
            {
                try
                {
                    // Opens the link with the shell; a Win32Exception (for example, no program for
                    // the URL) is swallowed so the page keeps running.
                    Process.Start(ViewModel.UpgradeLink);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                // A null value fails the check above, so this reset does not reopen anything.
                ViewModel.UpgradeLink = null;
            }
        }

        private void PlayAchievementReveal()
        {
            // Called once by every Loaded handler and once after the player page, so it must do
            // nothing until every element exists and nothing is pending.
            if (ViewModel.HasPendingAchievement() || !AnimationComponentsLoaded)
            {
                return;
            }
            var unseenAchievementsCount = AchievementContentContainers.Count;

            // Hide all of the animation components until the animation sequence starts. We need to
            // handle hiding some components separately because they're contained in the viewmodel that they're
            // rendering (e.g. the fresh label's visibility is handled by the achievement's viewmodel)
            ShowElements(Placeholders);
            // Fresh labels, smoke players and content start collapsed; only the placeholders show
            // until each sequence swaps them.
            HideElements(FreshLabels);
            HideElements(SmokePlayers);
            HideElements(AchievementContentContainers);

            // Wait for the "fresh" label animation to complete before starting the smoke animation
            // and displaying the achievement's content
            Task.Delay(FreshLabelAnimationDurationMs)
                    .ContinueWith(_ =>
                    {
                        // Continuations run on the thread pool, so element access goes through the
                        // dispatcher.
                        Dispatcher.Invoke(() =>
                        {
                            // Arrange all of the animation containers by their visibility (i.e. those that its
                            // relevant viewmodel has marked for display should show in order of their priority and be
                            // revealed first)
                            var orderedPlaceholders = OrderByFreshnessThenPriority(Placeholders).ToList();
                            var orderedAchievementContainers = OrderByFreshnessThenPriority(AchievementContentContainers).ToList();
                            var orderedSmokePlayers = OrderByFreshnessThenPriority(SmokePlayers).ToList();
                            var orderedFreshLabels = OrderByFreshnessThenPriority(FreshLabels).ToList();

                            for (int i = 0; i < unseenAchievementsCount; i++)
                            {
                                Image placeholder = orderedPlaceholders[i];
                                Grid container = orderedAchievementContainers[i];
                                AnimationPlayer smokePlayer = orderedSmokePlayers[i];
                                Image freshLabel = orderedFreshLabels[i];

                                // Staggers the starts: element 0 at once, element 1 after 250 ms,
                                // element 2 after 500 ms.
                                Task.Delay(i * DelayBetweenSequencesMs)
                                .ContinueWith(__ => Dispatcher.Invoke(() => PlayAnimationSequence(placeholder, smokePlayer, container, freshLabel)));
                            }
                        });
                    })
                    .ContinueWith(_ =>
                    {
                        // Chained on the continuation above, so it starts once the sequences have
                        // been scheduled, not once they finish.
                        Dispatcher.Invoke(() => // Threading boilerplate
                        {
                            // Wait for all the animation's files to be played before marking the achievements as seen.
                            // They may be played in parallel, so subtract one to remove unnecessary delay.
                            Task.Delay(((unseenAchievementsCount - 1) * DelayBetweenSequencesMs) + AnimationSequenceDurationMs)
                                .ContinueWith(__ => Dispatcher.Invoke(() => ViewModel.MarkAchievementsAsSeenAsync()));
                        });
                    });
        }

        private void PlayAnimationSequence(Image placeholder, AnimationPlayer smokePlayer, Grid contentContainer, Image freshLabel)
        {
            // One frame interval: 1000 / 25 = 40 ms.
            var delayBeforeEachAnimationSequenceMs = (int)(1000d / SmokePlayerFps);

            // Toggle on the smoke player and play its animation
            smokePlayer.Visibility = Visibility.Visible;
            // Repositioned at play time because layout may have moved the target since the player
            // was created.
            PositionSmokePlayer(smokePlayer, MainGrid, contentContainer);
            smokePlayer.Start();

            // Toggle on the content container and the placeholder once smoke begins appearing
            Task.Delay(3 * delayBeforeEachAnimationSequenceMs)
                .ContinueWith(__ => Dispatcher.Invoke(() =>
                {
                    placeholder.Visibility = Visibility.Collapsed;
                    contentContainer.Visibility = Visibility.Visible;
                }));

            // Toggle on the fresh label once the smoke has fully appeared, and fire an event
            // so that the AchievementViewModel can stop the label's animation
            Task.Delay(19 * delayBeforeEachAnimationSequenceMs)
                .ContinueWith(__ => Dispatcher.Invoke(() =>
                {
                    freshLabel.Visibility = Visibility.Visible;
                    freshLabel.RaiseEvent(new RoutedEventArgs(SmokePlayerAnimationEndedEvent));
                }));
        }

        private void SetProgressBarWidth(int width)
        {
            ProgressBarContainer.Width = width;
            // The promo bar container is kept one pixel narrower than the main progress bar
            // container.
            PromoProgressBarContainer.Width = width - 1;
        }

        private void AchievementsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cast truncates fractional widths.
            SetProgressBarWidth((int)e.NewSize.Width);
        }

        private async void AchievementListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Clearing the selection lets the same item be chosen again; the resulting
                // SelectionChanged has no added items and is ignored by the check above.
                AchievementListView.SelectedIndex = -1;
                await ViewModel.PlayAchievementAsync(e.AddedItems[0]);
            }
        }

        private async void UnlockAchievement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is bound to a button whose DataContext is the achievement item to
            // unlock.
            if (e.OriginalSource is Button button)
            {
                await ViewModel.UnlockAchievementAsync(button.DataContext);
            }
        }

        private void AchievementListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key as handled, so keyboard navigation and selection in the list are
            // blocked.
            e.Handled = true;
        }

        #region Dynamic reveal animation handlers and helper methods

        private void SmokePlayer_AnimationEnded(object sender, EventArgs e)
        {
            if (sender is AnimationPlayer smokePlayer)
            {
                // Hides the player once its frames have run so it no longer covers the content.
                smokePlayer.Visibility = Visibility.Collapsed;
            }
        }

        private void SmokePlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Generated smoke players copy their target's DataContext, so they pass the same
            // reveal check as the other elements.
            if (sender is AnimationPlayer smokePlayer && 
                smokePlayer.DataContext is UserAchievement achievement && 
                ShouldShowRevealAnimation(achievement))
            {
                // If a complete set already exists, a newly loaded element begins a fresh
                // collection, so all four lists are emptied first.
                if (AnimationComponentsLoaded)
                {
                    ClearAnimationComponentLists();
                }

                SmokePlayers.Add(smokePlayer);
                PlayAchievementReveal();
            }
        }

        private void PlaceHolder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Image placeholder && 
                placeholder.DataContext is UserAchievement achievement &&
                ShouldShowRevealAnimation(achievement))
            {
                if (AnimationComponentsLoaded)
                {
                    ClearAnimationComponentLists();
                }

                Placeholders.Add(placeholder);
                PlayAchievementReveal();
            }
        }

        private void AchievementContent_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid contentContainer && 
                contentContainer.DataContext is UserAchievement achievement &&
                ShouldShowRevealAnimation(achievement))
            {
                if (AnimationComponentsLoaded)
                {
                    ClearAnimationComponentLists();
                }

                // Collect visual elements from within the achievement content and add a smoke player
                AchievementContentContainers.Add(contentContainer);
                // The smoke player is added to the grid here, but it joins SmokePlayers only when
                // its own Loaded event fires.
                AddSmokePlayer(MainGrid, contentContainer);
                PlayAchievementReveal();
            }
        }

        private void FreshLabelImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Image image && 
                image.DataContext is UserAchievement achievement && 
                ShouldShowRevealAnimation(achievement))
            {
                if (AnimationComponentsLoaded)
                {
                    ClearAnimationComponentLists();
                }

                FreshLabels.Add(image);
                PlayAchievementReveal();
            }
        }

        private void AddSmokePlayer(Grid container, FrameworkElement placementTarget)
        {
            placementTarget.TranslatePoint(new Point(0, 0), container);

            // With LoadedBehaviour set to Pause it stays idle until PlayAnimationSequence calls
            // Start.
            var smokePlayer = new AnimationPlayer()
            {
                BasePath = SmokePlayerBasePath,
                Height = SmokePlayerHeight,
                Width = SmokePlayerWidth,
                LoadedBehaviour = MediaState.Pause,
                DataContext = placementTarget.DataContext
            };
            smokePlayer.Loaded += SmokePlayer_Loaded;
            smokePlayer.AnimationEnded += SmokePlayer_AnimationEnded;

            // Added to the grid before positioning, which reads this grid's row and column counts.
            container.Children.Add(smokePlayer);
            PositionSmokePlayer(smokePlayer, container, placementTarget);
        }

        private void PositionSmokePlayer(AnimationPlayer smokePlayer, Grid container, FrameworkElement placementTarget)
        {
            // The target's top-left corner in grid coordinates.
            var placeholderPosition = placementTarget.TranslatePoint(new Point(0, 0), container);

            smokePlayer.HorizontalAlignment = HorizontalAlignment.Left;
            smokePlayer.VerticalAlignment = VerticalAlignment.Top;

            // RenderTransform sets the position relative to the placement anchor, without
            // affecting where its container element ends up
            var xOffset = placeholderPosition.X - (SmokePlayerWidth - placementTarget.ActualWidth) / 2;
            var yOffset = placeholderPosition.Y - (SmokePlayerHeight - placementTarget.ActualHeight) / 2;
            smokePlayer.RenderTransform = new TranslateTransform(xOffset, yOffset);

            // Spanning every row and column from (0, 0) with Left/Top alignment anchors the
            // transform to the grid's top-left corner.
            Grid.SetRow(smokePlayer, 0);
            Grid.SetColumn(smokePlayer, 0);
            Grid.SetRowSpan(smokePlayer, container.RowDefinitions.Count);
            Grid.SetColumnSpan(smokePlayer, container.ColumnDefinitions.Count);
            // Z-index 100 draws the smoke above siblings with a lower Z-index.
            Panel.SetZIndex(smokePlayer, SmokePlayerZIndex);
        }

        private void ClearAnimationComponentLists()
        {
            SmokePlayers.Clear();
            Placeholders.Clear();
            AchievementContentContainers.Clear();
            FreshLabels.Clear();
        }

        private IEnumerable<T> OrderByFreshnessThenPriority<T>(IEnumerable<T> elements) where T : FrameworkElement
        {
            // Descending on a bool puts achievements whose FreshUntil is later than
            // DateTime.MinValue first. Priority then sorts ascending within both groups, and
            // elements without a UserAchievement count as priority 0.
            return elements
                .OrderByDescending(e => e.DataContext is UserAchievement achievement 
                                        && DateTime.MinValue < achievement.FreshUntil) // "Fresh" achievements first
                .ThenBy(e => (e.DataContext as UserAchievement)?.Priority ?? 0); // Order by priority among "stale" achievements
        }

        private bool ShouldShowRevealAnimation(UserAchievement achievement)
        {
            // Reuses the view model's own reveal rule so this page and AchievementsToReveal agree
            // on which achievements count.
            return ViewModel.ShouldBeRevealed(achievement);
        }

        private void HideElements(IEnumerable<FrameworkElement> elements)
        {
            foreach (var element in elements)
            {
                // Collapsed elements also take no layout space.
                element.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowElements(IEnumerable<FrameworkElement> elements)
        {
            foreach (var element in elements)
            {
                element.Visibility = Visibility.Visible;
            }
        }

        #endregion Dynamic reveal animation handlers and helper methods

        private void AchievementPromoProgessBar_Loaded(object sender, RoutedEventArgs e)
        {
            var promoUnlocked = ViewModel.PromoUnlocked;
            // When the promo is already unlocked, the bar is shown without the fill-in animation.
            if (promoUnlocked)
            {
                return;
            }

            var storyboard = new Storyboard();
            // Animates from 0 to the bar's current value over 750 ms. FillBehavior.Stop then hands
            // the property back to its base value, which is the same target, so the bar does not
            // jump.
            var animation = new DoubleAnimation(0, AchievementPromoProgessBar.Value, new Duration(TimeSpan.FromMilliseconds(750)))
            {
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new QuadraticEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath("Value"));
            storyboard.Children.Add(animation);
            AchievementPromoProgessBar.BeginStoryboard(storyboard);
        }

        #region Promo claim dialog handlers

        private async void ClaimButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null link means there is nothing to open.
            var url = await ViewModel.GetUpgradeLinkAsync();
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // As with UpgradeLink, a Win32Exception from the shell is swallowed.
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }

        #endregion Promo claim dialog handlers

        private void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            // Each time the frame loads, it gets a new footer page.
            this.SyncFooterFrame.Content = new SyncFooterPage(true);
        }
    }
}
