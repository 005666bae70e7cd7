/*
 * Closes the hosting window once both the view model's MenuItems and Items are empty, and opens an
 * item's details when an info button command runs. Page_Loaded subscribes to both collections and
 * to the view model's property changes, then runs the emptiness check once. When Items is
 * replaced, the new collection is subscribed and checked again.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Widget;

namespace ObroRia.App.Pages.Widget
{
    /// <summary>
    /// Interaction logic for WidgetMainPage.xaml
    /// </summary>
    public partial class WidgetMainPage : Page
    {
        MainPageViewModel ViewModel => DataContext as MainPageViewModel;

        public WidgetMainPage()
        {
            InitializeComponent();
        }
        
        void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is Button button)
            {
                // The clicked button's DataContext is the row's item; if it is another type, null
                // is passed to the command.
                var itemSource = button.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
                ViewModel.ShowDetailCommand.Execute(itemSource);
            }          
        }
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.MenuItems.CollectionChanged += CollectionChanged;
            ViewModel.Items.CollectionChanged += CollectionChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Runs the check immediately, so a page loaded with both lists already empty closes
            // its window at once; the handler ignores its arguments, so nulls are fine.
            CollectionChanged(null, null);
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(MainPageViewModel.Items)))
            {
                return;
            }
             
            // Items was reassigned, so the new collection needs its own handler or later removals
            // would go unnoticed.
            ViewModel.Items.CollectionChanged += CollectionChanged;

            CollectionChanged(null, null);
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(ViewModel.MenuItems.Count == 0 && ViewModel.Items.Count == 0)
            {                  
                var window = Window.GetWindow(this);
                // GetWindow returns null when the page has no hosting window, and the
                // null-conditional then skips the close.
                window?.Close();
            }
        }
    }
}
