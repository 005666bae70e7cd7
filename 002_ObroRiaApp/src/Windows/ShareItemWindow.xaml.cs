/*
 * Code-behind for a share dialog. It hands the message and the item to a view model taken from
 * DataContext. It lets the user drag the window by its title bar, and it swaps the generate-link
 * panel for the copy-link panel once link generation succeeds. It copies the link with brief
 * button feedback. The view model's load and unload commands and the PropertyChanged subscription
 * follow the window's Loaded and Unloaded events, and the window closes when ShouldClose becomes
 * true.
 */
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ObroRia.App.Windows
{
    public partial class ShareItemWindow : Window
    {
        /// <summary>
        /// This is null when DataContext is not a ShareItemViewModel, so every member below depends
        /// on one being supplied.
        /// </summary>
        private ShareItemViewModel ViewModel => DataContext as ShareItemViewModel;

        public ShareItemWindow(object message, object item)
        {
            InitializeComponent();

            // This runs after InitializeComponent so that a DataContext assigned in markup is
            // already in place.
            this.ViewModel.SetMessage(message);
            this.ViewModel.SetItem(item);
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove is only valid while the left button is pressed, which is why the button
                // is checked first.
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void GenerateLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The panels switch only on a true result; on false the generate panel stays visible.
            if (await this.ViewModel.GenerateShareLinkAsync())
            {
                this.GenerateLinkContainer.Visibility = Visibility.Collapsed;
                this.CopyLinkContainer.Visibility = Visibility.Visible;
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var linkText = this.LinkTextBox.Text;
            if (!string.IsNullOrEmpty(linkText))
            {
                Clipboard.SetText(linkText);
                var oldContent = CopyButton.Content;
                this.CopyButton.Content = Strings.Copied;
                // The original caption returns after one second, and the continuation runs off the
                // UI thread, so it goes back through the Dispatcher.
                Task.Delay(1000)
                    .ContinueWith(_ => Dispatcher.Invoke(() => this.CopyButton.Content = oldContent));
            }
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.LoadCommand.Execute(null);
            // The handler is added on load and removed on unload, so the view model keeps no
            // handler for a closed window.
            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.UnloadCommand.Execute(null);
            this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes, or ShouldClose turning false, leave the window open.
            if (e.PropertyName.Equals(nameof(ViewModel.ShouldClose))
                && ViewModel.ShouldClose)
            {
                Close();
            }
        }
    }
}
