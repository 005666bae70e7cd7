/*
 * Lets the user choose what to do with a new login given a list of existing logins: update them,
 * save the new one separately, or do nothing. The constructor passes both to the view model after
 * InitializeComponent. The loaded handler picks singular or plural wording from the existing
 * list's count.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Windows;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Resources;


namespace ObroRia.App.Pages.Popup
{
    public partial class UpdateLoginPage : Page
    {
        private UpdateLoginViewModel ViewModel => DataContext as UpdateLoginViewModel;

        public UpdateLoginPage(List<LoginItem> oldLoginItems,LoginItem newLoginItem)
        {
            InitializeComponent();
            ViewModel.NewLoginItem = newLoginItem;
            ViewModel.OldLoginItems = oldLoginItems;
        }

        private void UpdateLoginPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            ActionText.Text = ViewModel.OldLoginItems.Count == 1 ? Strings.UpdateLoginSingular : Strings.UpdateLoginMutliple;
        }
        private void UpdateList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each added item increments SelectedCount and each removed one decrements it, so
            // selecting two and then deselecting one leaves 1. Items that aren't
            // DisplayUpdateLoginItem make the cast throw.
            foreach (var item in e.AddedItems)
            {
                var displayItem = (ObroRia.ViewModels.DisplayModels.DisplayUpdateLoginItem) item;
                displayItem.IsSelected = true;
                ViewModel.SelectedCount += 1;
            }
            foreach (var item in e.RemovedItems)
            {
                var displayItem = (ObroRia.ViewModels.DisplayModels.DisplayUpdateLoginItem)item;
                displayItem.IsSelected = false;
                ViewModel.SelectedCount -= 1;
            }
        }

        private void NoUpdate_ButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private Window GetWindow() => Window.GetWindow(this);
        private void Close() => GetWindow()?.Close();
        private void Hide() => GetWindow()?.Hide();

        /// <summary>
        /// Opens a second popup at this window's position to save the new login, passing this
        /// window to it. This window is hidden rather than closed, so it still exists for that
        /// popup.
        /// </summary>
        private void SaveNew_ButonClick(object sender, RoutedEventArgs e)
        {
            var window = GetWindow();
            var popupwindow = new PopupWindow();
            popupwindow.SaveAsNewLogin(ViewModel.NewLoginItem, window);
            popupwindow.Left = window.Left;
            popupwindow.Top = window.Top;
            popupwindow.Show();
            popupwindow.Activate();
            Hide();
        }

        private void Update_ButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateCommand.Execute(null);
            Close();
        }
    }
}
