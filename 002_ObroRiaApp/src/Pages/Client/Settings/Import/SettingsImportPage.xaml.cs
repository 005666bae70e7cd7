/*
 * Code-behind for a settings page that lists candidate import items in a sortable table, tracks
 * how many are checked, and imports from a chosen CSV file. Clicks on column headers are mapped
 * through the localized header text to a sort property and passed to the view model. The page
 * remembers the last clicked header and direction so that repeat clicks toggle the sort. Hovering
 * an item's info button builds that item's detail popup from decrypted view-model data, and
 * leaving the button clears and closes it. Changes to the view model's browser-error flag start or
 * stop a video in the inherited player.
 */
using Microsoft.Win32;
using ObroRia.App.BoolConverters;
using ObroRia.App.Controls.AttachedProperties;
using ObroRia.App.Pages.Shared;
using ObroRia.App.Util;
using ObroRia.App.ValueConverters;
using ObroRia.Models.Client;
using ObroRia.Models.Import;
using ObroRia.Models.Import.Comparers;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.ViewModels.Client.Settings.Import;
using ObroRia.ViewModels.Resources;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ObroRia.App.Pages.Client.Settings.Import
{
    /// <summary>
    ///     Settings import global page
    ///     Contains a table of possible import items
    /// </summary>
    public partial class SettingsImportPage : VLCPlayerPageBase
    {
        /// <summary>
        ///     Indicates whether checkmark changes are ignored
        /// </summary>
        protected bool IgnoreCheckmarkChange;
        /// <summary>
        ///     Holds the state for the column that has been most recently clicked
        /// </summary>
        protected GridViewColumnHeader LastHeaderClick;
        /// <summary>
        ///     Holds the state for the direction that has been sorted most recently
        /// </summary>
        protected ListSortDirection LastDirection;

        /// <summary>
        /// Gets the view model
        /// </summary>
        protected SettingsImportViewModel ViewModel => DataContext as SettingsImportViewModel;

        /// <summary>
        /// Gets the import list control
        /// </summary>
        protected ListView ImportListElement => ImportList;

        /// <summary>
        /// Gets the column header for the name column
        /// </summary>
        protected GridViewColumnHeader NameColumnHeaderElement => NameColumn.Header as GridViewColumnHeader;
        /// <summary>
        /// Gets the value indicating whether the extension is connected
        /// </summary>
        private bool IsExtensionConnected => (Application.Current as App).IsExtensionConnected;

        /// <summary>
        /// Gets the image control element
        /// </summary>
        protected override Image ImageControlElement => ImageControl;

        /// <summary>
        /// Gets the IDN converter
        /// </summary>
        private IdnConverter IdnConverter => _idnConverter.Value;
        /// <summary>
        /// Holds the lazy fields
        /// </summary>
        private Lazy<IdnConverter> _idnConverter = new Lazy<IdnConverter>();

        /// <summary>
        ///     Public C-tor - initializes view components
        /// </summary>
        public SettingsImportPage(bool showSkipMessage)
        {
            // ViewModel is read from DataContext, so every ViewModel access below relies on
            // InitializeComponent having set it.
            InitializeComponent();
            // OnLoaded seeds LastHeaderClick once the header elements exist.
            Loaded += OnLoaded;
            ViewModel.ShowSkipMessage = showSkipMessage;
            ViewModel.PropertyChanged += (sender, args) =>
            {
                // Only the browser-error flag matters here, and every other property change is
                // ignored.
                if (!args.PropertyName.Equals(nameof(ViewModel.ShowBrowserError)))
                {
                    return;
                }
                
                // Without an image control there is nowhere to play the video, so the change is
                // ignored.
                if (ImageControlElement == null)
                {
                    return;
                }
                
                // A true flag plays the face-palm video, and a false flag stops playback, so the
                // video shows only while the error is up.
                if (ViewModel.ShowBrowserError)
                {
                    PlayVideo(ViewModel.BearFacePalmVideoPath);
                }
                else
                {
                    StopVideo();
                }
            };
        }

        /// <summary>
        ///     Unused C-Tor
        /// </summary>
        public SettingsImportPage() : this(true)
        {
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closes this page
        /// </summary>
        protected void Close()
        {
            Window.GetWindow(this)?.Close();
        }

        private async void AddToObroRia_OnClick(object sender, RoutedEventArgs e)
        {
            // The connection state is read at click time and passed along, and the page waits for
            // the import to finish before deciding whether to close.
            await ViewModel.AddToObroRiaAsync(IsExtensionConnected);
            // When the skip message is shown the page stays open after adding, and otherwise it
            // closes.
            if (!ViewModel.ShowSkipMessage)
            {
                Close();
            }
        }

        private void DisplayItem_Checked(object sender, RoutedEventArgs e)
        {
            // Only checkboxes bound to an ImportItem are counted, so other checkboxes, such as the
            // select-all box, leave SelectedCount unchanged.
            if (!(sender is CheckBox item) || !(item.DataContext is ImportItem))
            {
                return;
            }
            ViewModel.SelectedCount++;
            // Marking the event handled keeps ancestor handlers that ignore handled events from
            // reacting to the same check.
            e.Handled = true;
        }

        private void DisplayItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox item) || !(item.DataContext is ImportItem))
            {
                return;
            }
            // Mirrors DisplayItem_Checked, so the count returns to its earlier value when a box is
            // cleared again.
            ViewModel.SelectedCount--;
            e.Handled = true;
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SkipCommand.Execute(IsExtensionConnected);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Seeding with the Name header makes a first click on Name count as a repeat, flipping
            // LastDirection instead of starting ascending.
            LastHeaderClick = NameColumnHeaderElement;
        }
        
        /// <summary>
        /// Opens an open file dialog for the user to select a CSV file
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        protected virtual void CsvButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The first filter entry, CSV, is the default, and All Files lets other extensions be
            // picked.
            OpenFileDialog csvDialog = new OpenFileDialog
            {
                Filter = "Comma Separated Value (*.csv)|*.csv|All Files (*.*)|*.*"
            };

            // ShowDialog returns a nullable bool, so comparing with true excludes both a cancelled
            // dialog and a null result.
            if (csvDialog.ShowDialog() == true)
            {
                ViewModel.ImportCsvCommand.Execute(csvDialog.FileName);
            }
        }

        /// <summary>
        ///     Handles sorting based off of column headers
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args</param>
        protected virtual void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Tells the view model that the check all box was checked
            if ((e.OriginalSource as CheckBox)?.Name == "SelectAllCheckBox")
            {
                // A select-all click inside the header bubbles here as well, and it returns before
                // any sorting.
                ViewModel.SelectAllChanged();
                return;
            }

            // Other sources, such as elements inside a header, are ignored.
            if (!(e.OriginalSource is GridViewColumnHeader headerClicked))
            {
                return;
            }

            // A header is declared either as plain text or as a GridViewColumnHeader whose Content
            // holds the text, and both forms are checked in that order.
            string headerText = (headerClicked.Column?.Header as string) ?? (headerClicked.Column?.Header as GridViewColumnHeader)?.Content as string;
            // Padding headers fill the space after the last column and have no sort meaning.
            if (headerText == null || headerClicked.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }

            // Setting the proper direction for the click event
            ListSortDirection direction = headerClicked != LastHeaderClick ?
                ListSortDirection.Ascending :
                LastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            // Creates a sort property based off of the header text
            ImportComparer.SortProperty? property;
            // Matching uses the localized Strings values, so header text that matches none of
            // these five returns without sorting or changing state.
            if (headerText == Strings.Name)
            {
                property = ImportComparer.SortProperty.Name;
            }
            else if (headerText == Strings.EmailOrUsername)
            {
                property = ImportComparer.SortProperty.Username;
            }
            else if (headerText == Strings.DateCreated)
            {
                property = ImportComparer.SortProperty.Created;
            }
            else if (headerText == Strings.Source)
            {
                property = ImportComparer.SortProperty.Source;
            }
            else if (headerText == Strings.Type)
            {
                property = ImportComparer.SortProperty.Type;
            }
            else
            {
                return;
            }
            
            // Sorts the current item by the provided properties
            ViewModel.Sort(property.Value, direction);

            // Shows the new direction
            HeaderListDirection.SetDirection(headerClicked, direction);

            // Clearing the old header's indicator leaves at most one header showing a direction,
            // and re-clicking the same header keeps the new direction set just above.
            if (LastHeaderClick != null && LastHeaderClick != headerClicked)
            {
                // The previous header no longer needs the sort value setting
                HeaderListDirection.SetDirection(LastHeaderClick, null);
            }

            // Both fields are saved only after a successful sort, so the next click on this header
            // flips the direction. For example, Source clicked after Name sorts ascending, and a
            // second Source click sorts descending.
            LastHeaderClick = headerClicked;
            LastDirection = direction;
        }

        protected virtual void InfoButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            // The popup lives inside the button's own visual tree and is refilled on each hover.
            System.Windows.Controls.Primitives.Popup popup = button.GetChildFromType<System.Windows.Controls.Primitives.Popup>();
            
            ListViewItem parentElement = button.GetParentFromType<ListViewItem>();
            ImportItem item = parentElement.DataContext as ImportItem;
            if (item == null)
            {
                return;
            }

            // A white panel with a grey one-pixel border holds a stack of the detail grid and, for
            // failed items, the warning grid.
            Border wrapper = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b3b3b3"))
            };

            Grid grid = new Grid
            {
                Margin = new Thickness(12, 12, 12, 7)
            };
            Grid errorGrid = new Grid()
            {
                Margin = new Thickness(12, 0, 12, 7)
            };
            
            // Both grids share one layout: an auto-sized title column, a fixed 5-pixel gap, and a
            // value column taking the rest of the 330-pixel width. Titles therefore go in column 0
            // and values in column 2.
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(5)});
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            errorGrid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});
            errorGrid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(5)});
            errorGrid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});

            grid.Width = 330;
            errorGrid.Width = 330;
            
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(grid);
            // The warning grid is stacked only for items whose import failed in part, so other
            // popups show details alone.
            if (item.ImportError)
            {
                stackPanel.Children.Add(errorGrid);
            }
            wrapper.Child = stackPanel;
            popup.Child = wrapper;
            // Item types other than the three matched here get no rows, leaving only an empty
            // bordered panel.
            switch (item)
            {
                case ImportLoginItem importLoginItem:
                {
                    // The login content is decrypted on each hover so the password and notes can
                    // be shown.
                    DecryptedLoginItemContent decryptedLoginItemContent = ViewModel.DecryptLogin(importLoginItem.LoginItem);
                    AddData(Strings.ItemName, item.VaultItem.Metadata.Name, grid);
                    AddData(Strings.EmailOrUsername, importLoginItem.LoginItem.LoginMetadata.Username, grid);
                    // The website goes through the IDN converter, built lazily on first use,
                    // before it is displayed.
                    AddData(Strings.Website, IdnConverter.Convert(importLoginItem.LoginItem.LoginMetadata.Website, typeof(string), null, CultureInfo.CurrentCulture) as string, grid);
                    AddData(Strings.Password, decryptedLoginItemContent.Password, grid);
                    AddData(Strings.Notes, decryptedLoginItemContent.Notes, grid);
                    if (importLoginItem.ImportError)
                    {
                        AddWarning(Strings.PartialImportMessage, errorGrid);
                    }
                    break;
                }
                case ImportNoteItem importNoteItem:
                    AddData(Strings.Name, item.VaultItem.Metadata.Name, grid);
                    AddData(Strings.Note, importNoteItem.SecondaryField, grid);
                    if (importNoteItem.ImportError)
                    {
                        AddWarning(Strings.PartialImportMessage, errorGrid);
                    }
                    break;
                case ImportCreditCardItem importCreditCardItem:
                {
                    DecryptedCreditCardContent decryptedCreditCardContent = ViewModel.DecryptCreditCard(importCreditCardItem.CreditCardItem);
                    // The decrypted card number is formatted by the view model before display.
                    string formattedCardNumber = ViewModel.FormatCreditCardNumber(decryptedCreditCardContent.CardNumber);
                    AddData(Strings.CreditCardName, item.VaultItem.Metadata.Name, grid);
                    AddData(Strings.CardholderName, decryptedCreditCardContent.Cardholder, grid);
                    AddData(Strings.Number, formattedCardNumber, grid);
                    AddData(Strings.Type, importCreditCardItem.CreditCardItem.CreditCardMetadata.CardTypeName, grid);
                    // Month is padded to two digits and year to four. When both are zero the text
                    // is 00/0000, and Replace turns that into an empty value. A month of 5 shows
                    // as 05 before the slash.
                    AddData(Strings.ExpiryDate, (decryptedCreditCardContent.ExpiryMonth.ToString("D2") + "/" + decryptedCreditCardContent.ExpiryYear.ToString("D4")).Replace("00/0000",""), grid);
                    AddData(Strings.CVV, decryptedCreditCardContent.VerificationCode, grid);
                    AddData(Strings.Pin, decryptedCreditCardContent.Pin, grid);
                    AddData(Strings.ZipCode, decryptedCreditCardContent.ZipCode, grid);
                    AddData(Strings.Notes, decryptedCreditCardContent.Notes, grid);
                    if (importCreditCardItem.ImportError)
                    {
                        AddWarning(Strings.PartialImportMessage, errorGrid);
                    }
                    break;
                }
            }

            // The popup opens only after its content is fully built.
            popup.IsOpen = true;
        }

        protected virtual void InfoButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            System.Windows.Controls.Primitives.Popup popup = button.GetChildFromType<System.Windows.Controls.Primitives.Popup>();
            // Dropping the child discards the content built on mouse enter, so the next hover
            // rebuilds it from current data.
            popup.Child = null;
            popup.IsOpen = false;
        }

        /// <summary>
        /// Adds information to the informational button grid
        /// </summary>
        /// <param name="title">The title to add into the grid</param>
        /// <param name="value">The value to add into the grid to the right of title</param>
        /// <param name="grid">The grid to add the information to</param>
        protected void AddData(string title, string value, Grid grid)
        {
            TextBlock titleText = new TextBlock
            {
                Text = title + ":",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4f4f4f")),
                Margin = new Thickness(6, 0, 6, 5)
            };

            // LineHeight 16 with MaxHeight 80 allows about five lines of wrapped value text, and
            // longer text is cut with an ellipsis at a word boundary.
            TextBlock valueText = new TextBlock
            {
                Text = value,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4f4f4f")),
                Margin = new Thickness(0, 0, 0, 5),
                LineHeight = 16,
                MaxHeight = 80,
                TextTrimming = TextTrimming.WordEllipsis
            };
            
            // The new row index equals the current row count, and a row is added only afterwards.
            // In an empty grid the first pair lands in row 0 and the second in row 1, so entries
            // stack in call order.
            Grid.SetRow(titleText, grid.RowDefinitions.Count);
            Grid.SetColumn(titleText, 0);

            Grid.SetRow(valueText, grid.RowDefinitions.Count);
            Grid.SetColumn(valueText, 2);

            grid.Children.Add(titleText);
            grid.Children.Add(valueText);

            grid.RowDefinitions.Add(new RowDefinition());
        }
        
        private void AddWarning(string message, Grid grid)
        {
            // Warnings reuse AddData's row scheme: a coloured bullet in the title column and the
            // wrapped message in the value column.
            TextBlock bullet = new TextBlock
            {
                Text = "•",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f07417")),
                Margin = new Thickness(6, 0, 0, 5),
                LineHeight = 16,
                TextTrimming = TextTrimming.WordEllipsis
            };

            TextBlock text = new TextBlock
            {
                Text = message,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f07417")),
                Margin = new Thickness(0, 0, 0, 5),
                LineHeight = 16,
                TextTrimming = TextTrimming.WordEllipsis
            };
            
            Grid.SetRow(bullet, grid.RowDefinitions.Count);
            Grid.SetColumn(bullet, 0);

            Grid.SetRow(text, grid.RowDefinitions.Count);
            Grid.SetColumn(text, 2);

            grid.Children.Add(bullet);
            grid.Children.Add(text);

            // The row is added last, matching AddData, so a later warning lands in the next row.
            grid.RowDefinitions.Add(new RowDefinition());
        }

        private void SkipAndContinue_Click(object sender, RoutedEventArgs e)
        {
            // With the skip message showing this acts as Skip, passing on the connection state,
            // and otherwise it just closes the window.
            if (ViewModel.ShowSkipMessage)
            {
                SkipButton_Click(sender, e);
            }
            else
            {
                Close();
            }
        }
    }
}
