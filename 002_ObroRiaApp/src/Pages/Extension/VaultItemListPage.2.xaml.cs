/*
 * Code-behind for the vault item list: info-button commands pass the clicked row's item to the
 * view model's detail command, and the import button calls HandleImportLogins.
 */
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension;
using System.Windows.Controls;

namespace ObroRia.App.Pages.Extension
{
	public partial class VaultItemListPage
	{
		private VaultItemListViewModel ViewModel => DataContext as VaultItemListViewModel;

		public VaultItemListPage()
		{
			InitializeComponent();
		}

		private void InfoButton_Click(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (e.OriginalSource is Button buttonElement)
			{
				// A data context of another type becomes null and is still passed to the command.
				var dataContext = buttonElement.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
				ViewModel.ShowDetailCommand.Execute(dataContext);
			}
		}

		private void ImportLoginsButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ViewModel.HandleImportLogins();
		}
	}
}
