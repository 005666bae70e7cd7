/*
 * Code-behind for an extension main page that forwards UI events to the MainPageViewModel found in
 * its DataContext. The info command handler passes the vault item bound to the clicked button to
 * the view model's detail command. Selecting the password generator menu item raises the routed
 * generator command only the first time it is chosen while the page exists.
 */
using Meta.Vlc.Wpf;
using System;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension;
using Microsoft.HockeyApp;
using System.Windows.Media.Animation;
using ObroRia.ViewModels;
using System.Windows;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Shared;
using ObroRia.App.Commands;
using System.Windows.Interop;

namespace ObroRia.App.Pages.Extension
{
    public partial class MainPage
    {
        /// <summary>
        /// Read from DataContext on each access, so it follows any later DataContext change.
        /// </summary>
        private MainPageViewModel ViewModel => DataContext as MainPageViewModel;
        /// <summary>
        /// Once set to true it is never reset, so later selections of the generator item do
        /// nothing.
        /// </summary>
        private bool HasShownPasswordGenerator { get; set; }

        public MainPage()
        {
            InitializeComponent();
            HasShownPasswordGenerator = false;
        }

        private void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a Button source is handled; if its DataContext is not this DisplayDataItem
            // type, the as-cast gives null and null is passed to the command.
            if (e.OriginalSource is Button)
            {
                DisplayDataItem<DisplayVaultItem, VaultItem> itemToDisplay = ((Button)e.OriginalSource).DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
                ViewModel.ShowDetailCommand.Execute(itemToDisplay);
            }
        }

        private void MenuItemListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is checked; a non-MenuItem becomes null and the ?.
                // comparison then fails.
                ObroRia.Models.MenuItem item = e.AddedItems[0] as ObroRia.Models.MenuItem;
                if (item?.Type == MenuItemType.PasswordGenerator)
                {
                    if (!HasShownPasswordGenerator)
                    {
                        // MenuItemListView is the command target, so the command is routed from
                        // the list up the element tree.
                        Commands.Commands.ShowPasswordGeneratorCommand.Execute(null, MenuItemListView);
                        HasShownPasswordGenerator = true;
                    }
                }
            }
        }
    }
}
