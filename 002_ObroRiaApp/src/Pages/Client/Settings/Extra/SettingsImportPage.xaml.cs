/*
 * WPF page code-behind for importing logins. It gives its overridden members the view model, list
 * and name column header, and routes button clicks to view-model actions. Saving closes the
 * hosting window before the achievement call is awaited.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Settings.Extra;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client.Settings.Extra
{
    public partial class SettingsImportPage
    {
        /// <summary>
        /// The "as" cast yields null when DataContext is not a SettingsImportViewModel.
        /// </summary>
        protected override ImportViewModelBase ViewModel => DataContext as SettingsImportViewModel;

        protected override System.Windows.Controls.ListView ImportListElement => ImportList;
        /// <summary>
        /// This is null unless the column's Header object is itself a GridViewColumnHeader.
        /// </summary>
        protected override System.Windows.Controls.GridViewColumnHeader NameColumnHeaderElement => NameColumn.Header as System.Windows.Controls.GridViewColumnHeader;

        public SettingsImportPage()
        {
            InitializeComponent();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void Close()
        {
            // Closes the whole window that hosts this page, not just the page.
            Window.GetWindow(this).Close();
        }

        private async void AddToObroRia_OnClick(object sender, RoutedEventArgs e)
        {
            // Saves the selection before closing the window, while the page is still loaded.
            ViewModel.SaveSelected();
            Close();

            await ViewModel.TriggerAchievementAsync(null);
        }

        private void ScanButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.FindLoginsCommand.Execute(null);
        }

        private void ImportPageBase_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
