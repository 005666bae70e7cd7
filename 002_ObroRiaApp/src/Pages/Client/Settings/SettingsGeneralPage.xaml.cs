/*
 * Code-behind for the general settings page. Its two click handlers do not use the view model.
 * Instead they send messages through the MVVM Light default messenger, and whatever is registered
 * for those messages opens the import window or the add-extension window.
 */
using System.Windows;
using ObroRia.ViewModels.Client.Settings;
using System.Windows.Controls;
using ObroRia.ViewModels.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace ObroRia.App.Pages.Client.Settings
{
    public partial class SettingsGeneralPage : Page
    {
        private SettingsGeneralViewModel ViewModel => DataContext as SettingsGeneralViewModel;

        public SettingsGeneralPage()
        {
            InitializeComponent();
        }

        #region Event handling

        private void ImportBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // This page always passes false to the ShowImportWindowMessage constructor.
            Messenger.Default.Send(new ShowImportWindowMessage(false));
        }
        
        private void InstallChrome_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new ShowAddExtensionWindowMessage());
        }

        #endregion
    }
}
