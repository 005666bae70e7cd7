/*
 * Code-behind for the search results page: it plays a video in the inherited player while the
 * no-results grid is shown, stops it when the grid hides, and routes info-button commands to the
 * view model's detail command.
 */
using ObroRia.App.Pages.Shared;
using ObroRia.Common.Extensions;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Resources;
using System.Windows;
using System.Windows.Input;

namespace ObroRia.App.Pages.Extension
{
	public partial class SearchResultsPage : VLCPlayerPageBase
	{
		private SearchResultsViewModel ViewModel => DataContext as SearchResultsViewModel;

		/// <summary>
		/// Supplies the base player class with the image control named in the XAML.
		/// </summary>
		protected override System.Windows.Controls.Image ImageControlElement => ImageControl;

		public SearchResultsPage()
		{
			InitializeComponent();

			NoResultsGrid.IsVisibleChanged += (s, e) =>
			{
				if (ImageControlElement == null)
				{
					return;
				}

				if (NoResultsGrid.Visibility == Visibility.Visible)
				{
					PlayVideo(ViewModel.BearFacePalmVideoPath);
				}
				else
				{
					StopVideo();
				}
			};
		}

		private void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.OriginalSource is System.Windows.Controls.Button buttonElement)
			{
				// A data context of another type becomes null and is still passed to the command.
				var dataContext = buttonElement.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
				ViewModel?.ShowDetailCommand.Execute(dataContext);
			}
		}
	}
}
