/*
 * Keeps an import list's selection, a select-all flag and a selected count in the view model in
 * step, passes a chosen CSV file to the view model for import, sorts the list by clicked column
 * header, and shows an item's details in a popup on hover. Subclasses supply the view model, the
 * list and the Name header. Selection changes flow from the list into the view model, and
 * IgnoreCheckmarkChange stops the select-all handlers from pushing the resulting flag change back
 * into the list. Sort state lives in LastHeaderClick and LastDirection, seeded when the page
 * loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ObroRia.App.Controls.AttachedProperties;
using ObroRia.App.Util;
using ObroRia.Common;
using ObroRia.Models.Client;
using ObroRia.Models.Import;
using ObroRia.Models.Import.Comparers;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Shared
{
	public abstract class ImportPageBase : Page
	{
		protected ImportPageBase()
			=> this.Loaded += OnLoaded;

		/// <summary>
		/// Set when a selection change flips ViewModel.SelectAll, so the next Checked or Unchecked
		/// handler clears it and returns instead of calling SelectAll or UnselectAll on the list,
		/// which would replace the user's individual picks.
		/// </summary>
		protected bool IgnoreCheckmarkChange;
		protected abstract ImportViewModelBase ViewModel { get; }
		protected abstract ListView ImportListElement { get; }
		protected abstract GridViewColumnHeader NameColumnHeaderElement { get; }

		/// <summary>
		/// The next click on this same header reverses LastDirection; a click on a different header
		/// starts ascending.
		/// </summary>
		protected GridViewColumnHeader LastHeaderClick;
		protected ListSortDirection LastDirection;

		/// <summary>
		/// LastDirection starts at its default, Ascending, so the first click on the Name header
		/// sorts descending while a first click on any other header sorts ascending.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) => LastHeaderClick = NameColumnHeaderElement;

		/// <summary>
		/// Adjusts SelectedCount by the items the list reports as added or removed, then sets the
		/// select-all state from whether every item is selected.
		/// </summary>
		protected virtual void ImportList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var addedItem in e.AddedItems)
			{
				((ImportItem)addedItem).IsSelected = true;
				ViewModel.SelectedCount++;
			}
			foreach (var removedItem in e.RemovedItems)
			{
				((ImportItem)removedItem).IsSelected = false;
				ViewModel.SelectedCount--;
			}
			// Example: with 3 items and 2 selected, selecting the third makes the count 3, so
			// SelectAll becomes true.
			var isSelectAllItems = (ViewModel.SelectedCount == ViewModel.Items.Count);
			if (ViewModel.SelectAll != isSelectAllItems)
			{
				IgnoreCheckmarkChange = true;
			}
			ViewModel.SelectAll = isSelectAllItems;
		}

		protected virtual void SelectAll_OnUnchecked(object sender, RoutedEventArgs e)
		{
			if (IgnoreCheckmarkChange)
			{
				IgnoreCheckmarkChange = false;
				return;
			}
			ImportListElement.UnselectAll();
		}

		protected virtual void SelectAll_OnChecked(object sender, RoutedEventArgs e)
		{
			if (IgnoreCheckmarkChange)
			{
				IgnoreCheckmarkChange = false;
				return;
			}
			ImportListElement.SelectAll();
		}

		/// <summary>
		/// The file path goes to the import command only when the dialog is confirmed; cancelling
		/// does nothing.
		/// </summary>
		protected virtual void CsvButton_OnClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog =
				new OpenFileDialog {Filter = "Comma Separated Value (*.csv)|*.csv|All Files (*.*)|*.*"};

			if (openFileDialog.ShowDialog() == true)
			{
				ViewModel.ImportCsvCommand.Execute(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// Takes the header text from the column's Header string, or from the Content of a header
		/// control placed there. Padding headers and names that match no sortable column leave the
		/// sort state and header marks unchanged.
		/// </summary>
		protected virtual void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
			string colName = (headerClicked?.Column?.Header as string);
			if (colName == null)
			{
				if (headerClicked?.Column?.Header is GridViewColumnHeader gridVcHead)
				{
					colName = gridVcHead.Content as string;
				}
			}

			if (colName != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
			{
				ListSortDirection direction;

				if (headerClicked != LastHeaderClick)
				{
					direction = ListSortDirection.Ascending;
				}
				else
				{
					direction = LastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
				}

				ImportComparer.SortProperty sortProperty;
				if (colName == Strings.Name)
				{
					sortProperty = ImportComparer.SortProperty.Alphabetically;
				}
				else if (colName == Strings.EmailOrUsername)
				{
					sortProperty = ImportComparer.SortProperty.EmailOrUsername;
				}
				else if (colName == Strings.DateCreated)
				{
					sortProperty = ImportComparer.SortProperty.Date;
				}
				else if (colName == Strings.Source)
				{
					sortProperty = ImportComparer.SortProperty.Source;
				}
				else if (colName == Strings.Type)
				{
					sortProperty = ImportComparer.SortProperty.Type;
				}
				else
				{
					return;
				}

				ViewModel.Sort(sortProperty, direction);

				// Marks the clicked header with the new direction and clears the mark on the
				// previous header, so only one header shows a direction.
				HeaderListDirection.SetDirection(headerClicked, direction);

				if (LastHeaderClick != null && LastHeaderClick != headerClicked)
				{
					HeaderListDirection.SetDirection(LastHeaderClick, null);
				}

				LastHeaderClick = headerClicked;
				LastDirection = direction;
			}
		}
		/// <summary>
		/// Rebuilds the popup content on every hover. It adds a label and value row for the name,
		/// then rows for the item's concrete type, then date, type and source.
		/// </summary>
		protected virtual void InfoButton_OnMouseEnter(object sender, MouseEventArgs e)
		{
			if (!(sender is Button button))
			{
				return;
			}

			var popup = button.GetChildFromType<System.Windows.Controls.Primitives.Popup>();
			if (!(button.GetParentFromType<ListViewItem>().DataContext is ImportItem item))
			{
				return;
			}
			var border = new Border { Background = new SolidColorBrush(Color.FromRgb(255, 255, 255)), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b3b3b3")) };
			var grid = new Grid { Margin = new Thickness(12, 12, 12, 7) };
			var column = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
			// The two star columns hold labels and values, with a fixed 5-unit gap between them.
			var column2 = new ColumnDefinition { Width = new GridLength(5) };
			var column3 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
			grid.ColumnDefinitions.Add(column);
			grid.ColumnDefinitions.Add(column2);
			grid.ColumnDefinitions.Add(column3);
			border.Child = grid;
			AddData(Strings.Name, item.VaultItem.Metadata.Name, grid);
			switch (item)
			{
				case ImportLoginItem loginItem:
					AddData(Strings.EmailOrUsername, loginItem.LoginItem.LoginMetadata.Username, grid);
					AddData(Strings.Website, loginItem.LoginItem.LoginMetadata.Website, grid);
					var passwordString = ViewModel.GetPassword(loginItem.LoginItem);
					// The password is copied into a string for display, then the char array is
					// cleared and the returned object is disposed.
					char[] passwordArray = passwordString.GetChars();
					var password = new string(passwordArray);
					Array.Clear(passwordArray, 0, passwordArray.Length);
					passwordString.Dispose();
					AddData(Strings.Password, password, grid);
					break;
				case ImportNoteItem noteItem:
					AddData(Strings.Note, ((ImportItem)noteItem).SecondaryField, grid);
					break;
				case ImportCreditCardItem cardItem:
					var decryptedItem = ViewModel.DecryptCreditCard(cardItem.CreditCardItem);
					var formattedCardNumber = ViewModel.FormatCreditCardNumber(decryptedItem.CardNumber);
					AddData(Strings.CardholderName, decryptedItem.Cardholder, grid);
					AddData(Strings.CardNumber, formattedCardNumber, grid);
					AddData(Strings.Type, cardItem.CreditCardItem.CreditCardMetadata.CardTypeName, grid);
					// Month and year are zero-padded: month 7 with year 0 gives "07/0000". Only
					// when both are zero does the text read "00/0000", which is replaced by an
					// empty value.
					AddData(Strings.ExpiryDate, $"{decryptedItem.ExpiryMonth:D2}/{decryptedItem.ExpiryYear:D4}".Replace("00/0000", ""), grid);
					AddData(Strings.VerificationNumber, decryptedItem.VerificationCode, grid);
					AddData(Strings.Pin, decryptedItem.Pin, grid);
					break;
			}
			// The date row is added only when the item has a creation date.
			if (item.DateCreated != null)
			{
				AddData(Strings.DateCreated, ((DateTime)item.DateCreated).ToString("yyyy-MM-dd HH:mm tt"), grid);
			}
			AddData(Strings.Type, item.Type, grid);
			AddData(Strings.Source, item.Source, grid);

			popup.Child = border;
			popup.IsOpen = true;
		}

		/// <summary>
		/// Empties and closes the popup, so the next hover builds it again from current data.
		/// </summary>
		protected virtual void InfoButton_OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (!(sender is Button button))
			{
				return;
			}

			var popup = button.GetChildFromType<System.Windows.Controls.Primitives.Popup>();
			popup.Child = null;
			popup.IsOpen = false;
		}

		/// <summary>
		/// Appends one label and value row. The current row count is the new row's index, so the
		/// first call fills row 0. The row definition is added after both blocks are placed, so the
		/// next call lands one row lower.
		/// </summary>
		protected void AddData(string title, string value, Grid grid)
		{
			var headerTextBlock = new TextBlock
			{
				Text = $"{title}:",
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Center,
				Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4f4f4f")),
				Margin = new Thickness(0, 0, 0, 5)
			};
			var descriptionTextBlock = new TextBlock
			{
				Text = value,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Center,
				Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4f4f4f")),
				Margin = new Thickness(0, 0, 0, 5)
			};

			Grid.SetRow(headerTextBlock, grid.RowDefinitions.Count);
			Grid.SetColumn(headerTextBlock, 0);
			Grid.SetRow(descriptionTextBlock, grid.RowDefinitions.Count);
			Grid.SetColumn(descriptionTextBlock, 2);

			grid.Children.Add(headerTextBlock);
			grid.Children.Add(descriptionTextBlock);
			grid.RowDefinitions.Add(new RowDefinition());
		}
	}
}
