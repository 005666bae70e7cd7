/*
 * Code-behind for the sync footer, which refreshes sync info each time it becomes visible and
 * turns clicks and list selections into view model commands or a launch of the feedback link. The
 * settings list acts as a command menu whose entries are told apart by their localized text.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Extension
{
	public partial class SyncFooterPage
	{
		private SyncFooterViewModel ViewModel => DataContext as SyncFooterViewModel;

		public SyncFooterPage()
		{
			InitializeComponent();
		}

		private void SyncFooterPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is bool visible && visible)
			{
				ViewModel?.UpdateSyncInfoCommand.Execute(null);
			}
		}

		private void FeedbackButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any exception from launching the link is caught and ignored, so a failed launch
				// leaves the UI unchanged.
				Process.Start(ViewModel.FeedbackLink);
			}
			catch (System.Exception)
			{
				return;
			}
		}

		private void SettingsButton_OnClick(object sender, RoutedEventArgs e)
		{
			SettingsPopup.IsOpen = true;
		}

		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CommandList.SelectedItem is ListBoxItem selectedItem)
			{
				if (selectedItem.Content.Equals(Strings.OpenObroRia))
				{
					ViewModel.OpenObroRiaCommand.Execute(null);
				}
				else if (selectedItem.Content.Equals(Strings.ReportAutofill))
				{
					ViewModel.ReportBrokenLinkCommand.Execute(null);
				}
				else if (selectedItem.Content.Equals(Strings.Lock))
				{
					ViewModel.LockCommand.Execute(null);
				}
				else if (selectedItem.Content.Equals(Strings.Help))
				{
					try
					{
						Process.Start(ViewModel.FeedbackLink);
					}
					catch (System.Exception)
					{
						return;
					}
				}
			}
			// Clearing the selection lets the same entry fire again next time; the
			// SelectionChanged this raises finds no selected item and skips every branch.
			CommandList.UnselectAll();
		}
	}
}
