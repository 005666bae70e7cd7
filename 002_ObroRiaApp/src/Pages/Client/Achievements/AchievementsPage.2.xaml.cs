/*
 * Code-behind for the achievements list. Items are filtered through the view model's
 * ShouldShowAchievement, and the filter popup re-runs that filter when a choice is made. Selecting
 * an achievement plays it. On load, a pending achievement is shown in an overlaid player page
 * until that page raises FinishedPlaying. The progress bar's width follows the panel's width.
 */
using Meta.Vlc.Wpf;
using ObroRia.ViewModels.Client.Achievements;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ObroRia.App.Pages.Client.Achievements
{
	/// <summary>
	/// Interaction logic for AchievementsPage.xaml
	/// </summary>
	public partial class AchievementsPage : Page
	{
		private AchievementViewModel ViewModel => DataContext as AchievementViewModel;

		public AchievementsPage()
		{
			this.InitializeComponent();
		}

		private void AchievementItemSource_Filter(object sender, FilterEventArgs e)
		{
			e.Accepted = this.ViewModel.ShouldShowAchievement(e.Item);
		}

		private void FilterByButton_Click(object sender, RoutedEventArgs e)
		{
			FilterByPopup.IsOpen = !FilterByPopup.IsOpen;
		}

		private void FilterByListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FilterByPopup.IsOpen = false;

			// The list view can still be null if the selection changes while the XAML is being
			// built.
			if (!(AchievementListView is null))
			{
				// Refresh runs AchievementItemSource_Filter again for every item, which applies
				// the newly chosen filter.
				CollectionViewSource.GetDefaultView(AchievementListView.ItemsSource).Refresh();
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel.HasPendingAchievement())
			{
				AchievementPlayerPage playerPage = new AchievementPlayerPage();
				PlayerFrame.Content = playerPage;
				PlayerFrame.Visibility = Visibility.Visible;
				playerPage.FinishedPlaying += (s, args) =>
				{
					PlayerFrame.Visibility = Visibility.Collapsed;
					// Clearing the content drops the finished player page, so the next load
					// creates a fresh one.
					PlayerFrame.Content = null;
				};
			}
		}

		private void SetProgressBarWidth(int width)
		{
			ProgressBarContainer.Width = width;
		}

		private void AchievementsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			SetProgressBarWidth((int)e.NewSize.Width);
		}

		private async void AchievementListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				// Clearing the selection lets the same item be clicked again. The SelectionChanged
				// that this raises has no added items, so the Count check ignores it.
				AchievementListView.SelectedIndex = -1;
				await this.ViewModel.PlayAchievementAsync(e.AddedItems[0]);
			}
		}

		private void UnlockAchievement_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.OriginalSource is Button button)
			{
				// The button's DataContext is the achievement item it was generated for.
				this.ViewModel.UnlockAchievement(button.DataContext);
			}
		}

		private void AchievementListView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Fix the ListView stealing the right and left arrow keys events
			e.Handled = true;
		}
	}
}
