/*
 * Shows the items read for import in a sortable list view with per-item checkboxes and hover
 * popups. Checkbox events keep the view model's SelectedCount in step. Column-header clicks map
 * the header text to an ImportComparer sort property, and LastHeaderClick and LastDirection
 * remember the sort between clicks. Hovering an info button builds a popup of title/value rows in
 * code, decrypting passwords and card data through the view model. Leaving the button throws that
 * popup away. Changes to ShowBrowserError play or stop a video through the base page. The add,
 * skip and close buttons either close the window or run view-model commands, depending on
 * ShowSkipMessage.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using ObroRia.ViewModels.Client.Settings.Import;
using System.Windows.Input;
using ObroRia.Common;
using ObroRia.Models.Client;
using ObroRia.Models.Import;
using ObroRia.Models.Import.Comparers;
using ObroRia.Models.VaultItems;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ObroRia.App.Controls.AttachedProperties;
using ObroRia.App.Util;
using ObroRia.ViewModels.Resources;
using System.ComponentModel;
using ObroRia.App.Pages.Shared;
using Microsoft.Win32;
using ObroRia.Models.VaultItems.CreditCardItem;
using ListSortDirection = ObroRia.Models.Client.ListSortDirection;

namespace ObroRia.App.Pages.Client.Settings.Import
{
    /// <summary>
    /// Interaction logic for SettingsImportPage.xaml
    /// </summary>
    public partial class SettingsImportPage : VLCPlayerPageBase
    {
        #region PROPERTIES

        protected bool IgnoreCheckmarkChange = false;
        /// <summary>
        /// Null unless DataContext is a SettingsImportViewModel; handlers dereference it without
        /// checking.
        /// </summary>
        protected SettingsImportViewModel ViewModel { get { return DataContext as SettingsImportViewModel; } }
        protected ListView ImportListElement => ImportList;
        /// <summary>
        /// Null if the Name column's header is not itself a GridViewColumnHeader.
        /// </summary>
        protected GridViewColumnHeader NameColumnHeaderElement => NameColumn.Header as GridViewColumnHeader;
        /// <summary>
        /// The header currently showing a sort arrow. OnLoaded seeds it with the Name header while
        /// LastDirection keeps its default value, so a first click on Name flips that default
        /// instead of starting at Ascending.
        /// </summary>
        protected GridViewColumnHeader LastHeaderClick;
        protected ListSortDirection LastDirection;
        /// <summary>
        /// Casts the running application to App; any other application type makes this throw.
        /// </summary>
        private bool IsExtensionConnected { get { return ((App)Application.Current).IsExtensionConnected; } }
        protected override Image ImageControlElement => ImageControl;

        #endregion

        public SettingsImportPage( bool showSkipMessage )
        {
            InitializeComponent();
            Loaded += OnLoaded;

            ViewModel.ShowSkipMessage = showSkipMessage;
            // Only ShowBrowserError matters here, and nothing is played or stopped while the base
            // page has no image control to render into.
            ViewModel.PropertyChanged += ( object sender, PropertyChangedEventArgs args ) =>
            {
                if (!args.PropertyName.Equals( nameof( ViewModel.ShowBrowserError ) )) { return; }
                if (ImageControlElement == null) { return; }

                if (ViewModel.ShowBrowserError)
                {
                    PlayVideo( ViewModel.BearFacePalmVideoPath );
                }
                else
                {
                    StopVideo();
                }
            };
        }

        public SettingsImportPage() : this( showSkipMessage: true ) { }

        #region IMPORT PAGE EVENTS

        private void CloseButton_OnClick( object sender, RoutedEventArgs e )
        {
            Close();
        }

        protected void Close()
        {
            // GetWindow returns null when the page is not hosted in a window, which makes closing
            // a no-op.
            Window.GetWindow( this )?.Close();
        }


        private void AddToObroRia_OnClick( object sender, RoutedEventArgs e )
        {
            // With the skip message hidden, the window is closed first and AddToObroRia still runs
            // afterwards.
            if (!ViewModel.ShowSkipMessage)
            {
                Close();
            }
            ViewModel.AddToObroRia( IsExtensionConnected );
        }

        private void DisplayItem_Checked( object sender, RoutedEventArgs e )
        {
            // Only checkboxes bound to an ImportItem are counted; marking the event handled keeps
            // it from bubbling further.
            if (sender is CheckBox checkBox && checkBox.DataContext is ImportItem)
            {
                ViewModel.SelectedCount++;
                e.Handled = true;
            }
        }

        private void DisplayItem_Unchecked( object sender, RoutedEventArgs e )
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is ImportItem)
            {
                ViewModel.SelectedCount--;
                e.Handled = true;
            }
        }

        private void SkipButton_Click( object sender, RoutedEventArgs e )
        {
            // The extension connection state is passed as the command parameter.
            ViewModel.SkipCommand.Execute( IsExtensionConnected );
        }

        private void OnLoaded( object sender, RoutedEventArgs routedEventArgs )
        {
            LastHeaderClick = NameColumnHeaderElement;
        }

        protected virtual void CsvButton_OnClick( object sender, RoutedEventArgs e )
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Comma Separated Value (*.csv)|*.csv|All Files (*.*)|*.*",
            };

            if (dialog.ShowDialog() == true)
            {
                // Runs the command with the chosen path without checking CanExecute first.
                ViewModel.ImportCsvCommand.Execute( dialog.FileName );
            }
        }

        protected virtual void ColumnHeaderClickedHandler( object sender, RoutedEventArgs e )
        {
            // Clicks on the select-all checkbox bubble up through the header; they toggle
            // selection and never sort.
            if (e.OriginalSource is CheckBox checkbox && checkbox.Name == "SelectAllCheckBox")
            {
                ViewModel.SelectAllChanged();
                return;
            }

            GridViewColumnHeader gridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;
            // Header text comes either from a plain string header or from the string content of a
            // nested GridViewColumnHeader, which is how the Name column is built.
            var columnHeader = (gridViewColumnHeader?.Column?.Header as string)
                     ?? (gridViewColumnHeader?.Column?.Header as GridViewColumnHeader)?.Content as string;

            // The padding header fills the space after the last column and never sorts; a header
            // with no text is ignored too.
            if (columnHeader != null && gridViewColumnHeader.Role != GridViewColumnHeaderRole.Padding)
            {
                // The same header alternates and a new header restarts: clicking Type, Type, Type
                // gives Ascending, Descending, Ascending, and then clicking Source gives
                // Ascending.
                ListSortDirection direction = gridViewColumnHeader != LastHeaderClick
                    ? ListSortDirection.Ascending
                    : (LastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);

                ImportComparer.SortProperty sortProperty;

                // Matched against localized resource strings, so header text must equal them
                // exactly; note that DateCreated sorts by Modified.
                if (columnHeader == Strings.Name)
                {
                    sortProperty = ImportComparer.SortProperty.Name;
                }
                else if (columnHeader == Strings.EmailOrUsername)
                {
                    sortProperty = ImportComparer.SortProperty.Username;
                }
                else if (columnHeader == Strings.DateCreated)
                {
                    sortProperty = ImportComparer.SortProperty.Modified;
                }
                else if (columnHeader == Strings.Source)
                {
                    sortProperty = ImportComparer.SortProperty.Source;
                }
                else if (columnHeader == Strings.Type)
                {
                    sortProperty = ImportComparer.SortProperty.Type;
                }
                else
                {
                    // An unrecognized header leaves the sort, the arrows and LastHeaderClick
                    // untouched.
                    return;
                }

                ViewModel.Sort( sortProperty, direction );

                // Shows the arrow on the clicked header and clears it on the previous one, so only
                // one header carries an arrow.
                HeaderListDirection.SetDirection( gridViewColumnHeader, direction );
                if (LastHeaderClick != null && !ReferenceEquals( LastHeaderClick, gridViewColumnHeader ))
                {
                    HeaderListDirection.SetDirection( LastHeaderClick, null );
                }

                LastHeaderClick = gridViewColumnHeader;
                LastDirection = direction;
            }
        }

        #endregion

        #region CHECK MORE INFORMATION ON THE ITEM

        protected virtual void InfoButton_OnMouseEnter( object sender, MouseEventArgs e )
        {
            if (!(sender is Button button)) return;
            // The popup is looked up inside the button's visual tree and is assumed to exist.
            var popUp = button.GetChildFromType<Popup>();
            // The hovered row's data must be an ImportItem; otherwise no popup is built or opened.
            if (!(button.GetParentFromType<ListViewItem>().DataContext is ImportItem importItem)) return;

            // Popup content is rebuilt from scratch on every mouse enter and discarded on leave.
            var containerBorder = new Border
            {
                Background = new SolidColorBrush( Color.FromRgb( 255, 255, 255 ) ),
                BorderThickness = new Thickness( 1 ),
                BorderBrush = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#b3b3b3" ) ),
            };

            var gridContent = new Grid
            {
                Margin = new Thickness( 12, 12, 12, 7 ),
            };

            containerBorder.Child = gridContent;
            popUp.Child = containerBorder;

            gridContent.Width = 330;

            // For secure notes, skip all logic, display just a message
            if (importItem is ImportNoteItem)
            {
                gridContent.Children.Add(
                    new TextBlock
                    {
                        Text = Strings.SecureNotesNotSupported,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#4f4f4f" ) ),
                        Margin = new Thickness( 0, 0, 0, 5 ),
                    }
                );
                popUp.IsOpen = true;
                return;
            }

            // The three columns are title, a 5-pixel gap and value; AddData places text in columns
            // 0 and 2 only.
            var gridNameFirstColumnDefinition = new ColumnDefinition
            {
                Width = new GridLength( 1, GridUnitType.Star ),
            };

            var gridNameSecondColumnDefinition = new ColumnDefinition
            {
                Width = new GridLength( 5 ),
            };

            var gridNameThirdColumnDefinition = new ColumnDefinition
            {
                Width = new GridLength( 1, GridUnitType.Star ),
            };

            gridContent.ColumnDefinitions.Add( gridNameFirstColumnDefinition );
            gridContent.ColumnDefinitions.Add( gridNameSecondColumnDefinition );
            gridContent.ColumnDefinitions.Add( gridNameThirdColumnDefinition );

            switch (importItem)
            {
                case ImportLoginItem loginItem:
                    AddData( Strings.ItemName, importItem.VaultItem.Metadata.Name, gridContent );
                    AddData( Strings.EmailOrUsername, loginItem.LoginItem.LoginMetadata.Username, gridContent );
                    AddData( Strings.Website, loginItem.LoginItem.LoginMetadata.Website, gridContent );
                    // The decrypted character array is cleared after being copied, and the
                    // password object is disposed, but the resulting string stays in memory until
                    // collected.
                    using (var password = ViewModel.GetPassword( loginItem.LoginItem ))
                    {
                        var passwordChars = password.GetChars();
                        var passwordString = new string( passwordChars );
                        Array.Clear( passwordChars, 0, passwordChars.Length );
                        AddData( Strings.Password, passwordString, gridContent );
                    }
                    AddData( Strings.Notes, loginItem.LoginItem.LoginMetadata.Notes, gridContent );
                    break;
                case ImportNoteItem _:
                    break;
                case ImportCreditCardItem creditCardItem:
                    DecryptedCreditCardContent decryptedVaultItemContent = ViewModel.DecryptCreditCard( creditCardItem.CreditCardItem );
                    string formattedCardNumber = ViewModel.FormatCreditCardNumber( decryptedVaultItemContent.CardNumber );
                    AddData( Strings.CreditCardName, importItem.VaultItem.Metadata.Name, gridContent );
                    AddData( Strings.CardholderName, decryptedVaultItemContent.Cardholder, gridContent );
                    AddData( Strings.Number, formattedCardNumber, gridContent );
                    AddData( Strings.Type, creditCardItem.CreditCardItem.CreditCardMetadata.CardTypeName, gridContent );
                    // Pads month to two digits and year to four; only the empty pair, month 0 with
                    // year 0, produces "00/0000", which is blanked so no expiry is shown.
                    AddData( Strings.ExpiryDate, $"{decryptedVaultItemContent.ExpiryMonth.ToString( "D2" )}/{decryptedVaultItemContent.ExpiryYear.ToString( "D4" )}".Replace( "00/0000", "" ), gridContent );
                    AddData( Strings.CVV, decryptedVaultItemContent.VerificationCode, gridContent );
                    AddData( Strings.Pin, decryptedVaultItemContent.Pin, gridContent );
                    AddData( Strings.Notes, decryptedVaultItemContent.Notes, gridContent );
                    break;
            }

            popUp.IsOpen = true;
        }

        protected virtual void InfoButton_OnMouseLeave( object sender, MouseEventArgs e )
        {
            if (!(sender is Button button)) return;
            var popUp = button.GetChildFromType<Popup>();
            // Dropping the child lets the next mouse enter build fresh content.
            popUp.Child = null;
            popUp.IsOpen = false;
        }

        /// <summary>
        /// Appends one title/value row. The current row count is used as the new index before the
        /// row definition is added, so successive calls fill rows 0, 1, 2 and so on.
        /// </summary>
        protected void AddData( string title, string value, Grid grid )
        {
            var titleTextBlock = new TextBlock
            {
                Text = $"{title}:",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#4f4f4f" ) ),
                Margin = new Thickness( 0, 0, 0, 5 ),
            };

            // A null value skips truncation. A longer value is cut at the last space at or before
            // the limit. If the limit were 10, "hello wonderful world" would find the space at
            // index 5 and become "hello" plus an ellipsis. With no space, the cut falls exactly at
            // the limit.
            if (value?.Length > ViewModel.NOTES_PREVIEW_MAX_LENGTH)
            {
                int lastIndex;
                try
                {
                    lastIndex = value.LastIndexOf( ' ', ViewModel.NOTES_PREVIEW_MAX_LENGTH );
                }
                catch (ArgumentOutOfRangeException)
                {
                    lastIndex = ViewModel.NOTES_PREVIEW_MAX_LENGTH;
                }
                value = value.Substring( 0, lastIndex >= 0 ? lastIndex : ViewModel.NOTES_PREVIEW_MAX_LENGTH ) + Strings.Ellipsis;
            }

            var valueTextBlock = new TextBlock
            {
                Text = value,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#4f4f4f" ) ),
                Margin = new Thickness( 0, 0, 0, 5 ),
            };

            Grid.SetRow( titleTextBlock, grid.RowDefinitions.Count );
            Grid.SetColumn( titleTextBlock, 0 );
            Grid.SetRow( valueTextBlock, grid.RowDefinitions.Count );
            Grid.SetColumn( valueTextBlock, 2 );

            grid.Children.Add( titleTextBlock );
            grid.Children.Add( valueTextBlock );

            grid.RowDefinitions.Add( new RowDefinition() );
        }
        private void SkipAndContinue_Click( object sender, RoutedEventArgs e )
        {
                // While the skip message is showing, this runs the skip command; otherwise it just
                // closes the window.
                if (ViewModel.ShowSkipMessage)
                {
                    // this is the first time, use the skip command
                    SkipButton_Click( sender, e );
                }
                else
                {
                    Close();
                }
            }

        #endregion

    }
}
