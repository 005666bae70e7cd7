/*
 * The code-behind for a WPF page ties a search box, a settings popup and a trial-ended overlay to
 * a view model taken from DataContext. Loading focuses the search box, subscribes to main-window
 * activation and the view model's TrialEnded event, then runs the load command, and unloading
 * reverses those steps. When the trial ends, the overlay is shown at once if the main window is
 * active; otherwise it waits in QueuedForFocus until the next activation. The overlay's callback
 * saves and hides the three main areas, and hiding the overlay restores them from
 * VisibilityBackup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ObroRia.ViewModels.Extension;
using Res = ObroRia.ViewModels.Resources.Strings;
using ViewModel = ObroRia.ViewModels.Extension.HomePageViewModel;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage
    {
        #region Fields

        /// <summary>
        /// Holds at most one deferred overlay action; a second TrialEnded while the window is
        /// inactive overwrites the first.
        /// </summary>
        private Action QueuedForFocus;

        #endregion

        #region Properties
        
        /// <summary>
        /// Null when DataContext is any other type, so every handler that dereferences it assumes a
        /// HomePageViewModel has been set.
        /// </summary>
        private ObroRia.ViewModels.Extension.HomePageViewModel ViewModel => DataContext as ObroRia.ViewModels.Extension.HomePageViewModel;
        /// <summary>
        /// Filled by the overlay callback; if HideOverlayPage runs before any capture, the default
        /// tuple restores all three areas as Visible, since Visible is the enum's zero value.
        /// </summary>
        private (Visibility SearchBar, Visibility HomeFrame, Visibility SearchFrame) VisibilityBackup { get; set; }

        #endregion

        #region Constructors
        public HomePage()
        {
            InitializeComponent();
        }
        #endregion

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SearchBox.Focus();
            // Refocuses the search box each time the main window regains activation; Page_Unloaded
            // removes the handler so the window's event stops referencing this page.
            Application.Current.MainWindow.Activated += HomePage_Activated;
            ViewModel.TrialEnded += ViewModel_TrialEnded;
            ViewModel.LoadCommand.Execute(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Teardown runs in the reverse order of Page_Loaded.
            ViewModel.UnloadCommand.Execute(null);
            ViewModel.TrialEnded -= ViewModel_TrialEnded;
            Application.Current.MainWindow.Activated -= HomePage_Activated;
        }

        private void ViewModel_TrialEnded(object sender, EventArgs e)
        {
            void Action()
            {
                // Handed to OverlayPage, which decides when to run it; it records the current
                // visibilities before hiding them so HideOverlayPage can put them back.
                void CallBack()
                {
                    VisibilityBackup = (SearchBar.Visibility, HomeFrame.Visibility, SearchFrame.Visibility);

                    SearchBar.Visibility = Visibility.Hidden;
                    HomeFrame.Visibility = Visibility.Hidden;
                    SearchFrame.Visibility = Visibility.Hidden;
                }
                OverlayFrame.Content = new OverlayPage(CallBack);
                ViewModel.TrialEndedModalShown();
            }
            // Posting through the dispatcher defers the overlay until the current event finishes;
            // an inactive window instead gets a one-shot Activated handler.
            if (App.Current.MainWindow.IsActive)
            {
                Dispatcher.BeginInvoke((Action)Action);
            }
            else
            {
                QueuedForFocus = Action;
                App.Current.MainWindow.Activated += ShowTrialEndedModal;
            }
        }
        /// <summary>
        /// Runs the queued overlay on the first activation, clears the queue, then detaches itself
        /// so later activations do nothing here.
        /// </summary>
        private void ShowTrialEndedModal(object sender, EventArgs e)
        {
            if(QueuedForFocus != null)
            {
                Dispatcher.BeginInvoke(QueuedForFocus);
                QueuedForFocus = null;
            }
            App.Current.MainWindow.Activated -= ShowTrialEndedModal;
        }

        private void ClearSearchButton_Click(object sender, RoutedEventArgs e)
        {
            ClearSearch();
        }

        private void ClearSearch()
        {
            ViewModel.ClearSearchCommand.Execute(null);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Focus();
        }
        
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While search results are shown, an empty box clears the search and any other text
            // runs a search with it.
            if(SearchFrame.Content is SearchResultsPage searchResults
                && searchResults.DataContext is SearchResultsViewModel vm)
            {
                if (string.IsNullOrEmpty(SearchBox.Text))
                    vm.ClearSearchCommand.Execute(null);
                else
                    vm.SearchCommand.Execute(SearchBox.Text);
                return;
            }
            // While an item detail page is shown, any text change navigates back instead of
            // searching.
            if (SearchFrame.Content is Page page
                && page.DataContext is ObroRia.ViewModels.Extension.VaultItemDetail.VaultItemDetailViewModelBase vaultItemDetail)
            {
                vaultItemDetail.GoBackCommand.Execute(null);
                return;
            }
        }

        private void HomePage_Activated(object sender, EventArgs e)
        {
            SearchBox.Focus();
        }
        private void ShowPasswordGeneratorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.ShowPasswordGeneratorCommand.Execute(null);
            e.Handled = true;
        }
        private void SearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape only clears when there is text, so pressing it on an empty box has no effect
            // here.
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(SearchBox.Text))
            {
                ClearSearch();
            }
        }
        private void HideOverlayPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OverlayFrame.Source = null;
            OverlayFrame.Content = null;
            (SearchBar.Visibility, HomeFrame.Visibility, SearchFrame.Visibility) = VisibilityBackup;
        }
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsPopup.IsOpen = true;
        }

        /// <summary>
        /// Items are matched by comparing their content with localized resource strings, so content
        /// must equal those strings exactly; an unmatched item still closes the popup.
        /// </summary>
        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CommandList.SelectedItem is ListBoxItem item)
            {
                if (item.Content.Equals(Res.OpenObroRia))
                {
                    ViewModel.OpenObroRiaCommand.Execute(null);
                }
                else if (item.Content.Equals(Res.ReportAutofill))
                {
                    ViewModel.ReportBrokenLinkCommand.Execute(null);
                }
                else if (item.Content.Equals(Res.Lock))
                {
                    ViewModel.LockCommand.Execute(null);
                }
                else if (item.Content.Equals(Res.Help))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(ViewModel.HelpLink);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
                SettingsPopup.IsOpen = false;
            }
            // Clearing the selection lets the same item be chosen again; the resulting
            // SelectionChanged has no selected item and only reaches this line.
            CommandList.UnselectAll();
        }
        #endregion
    }
}
