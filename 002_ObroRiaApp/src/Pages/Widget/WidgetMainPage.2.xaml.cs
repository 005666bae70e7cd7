using GalaSoft.MvvmLight;
using ObroRia.App.MixPanel;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Implementations;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Widget;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObroRia.App.Pages.Widget
{
    /// <summary>
    /// Interaktionslogik für WidgetMainPage.xaml
    /// </summary>
    public partial class WidgetMainPage : Page
    {
        /// <summary>
        /// This is null unless DataContext is a MainPageViewModel, and every handler below
        /// dereferences it.
        /// </summary>
        private MainPageViewModel ViewModel => DataContext as MainPageViewModel;

        public WidgetMainPage()
        {
            InitializeComponent();
        }

        private void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Only Button sources are handled. displayItem is null if the button's DataContext is
            // another type, and it is passed on as is.
            if (e.OriginalSource is Button element)
            {
                var displayItem = element.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
                ViewModel.ShowDetailCommand.Execute(displayItem);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.MenuItems.CollectionChanged += CollectionChanged;
            ViewModel.Items.CollectionChanged += CollectionChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Check once on load, so a widget that is already empty closes at once.
            CollectionChanged(null, null);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals("Items"))
            {
                return;
            }

            // When Items is replaced, the new collection gets the handler and the count is checked
            // again. The old collection stays subscribed.
            ViewModel.Items.CollectionChanged += CollectionChanged;
            CollectionChanged(null, null);
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The window closes only when both lists are empty. For example, 0 menu items and 3
            // items keeps it open.
            if (ViewModel.MenuItems.Count == 0 && ViewModel.Items.Count == 0)
            {
                Window.GetWindow(this)?.Close();
            }
        }
    }
}
