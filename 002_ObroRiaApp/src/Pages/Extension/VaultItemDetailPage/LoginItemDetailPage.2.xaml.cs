/*
 * Code-behind for the login detail page: the password is fetched from the view model as a
 * disposable object only when it is copied or revealed, and is disposed right after. Website,
 * username and notes are copied as plain strings through clipboard messages, and a launch-and-fill
 * button forwards to the view model's command.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Common.VaultItemPassword;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    public partial class LoginItemDetailPage : Page
    {
        private LoginItemDetailViewModel ViewModel => DataContext as LoginItemDetailViewModel;

        public LoginItemDetailPage()
        {
            InitializeComponent();
        }

        private void HoverPasswordBox_CopyClick(object sender, RoutedEventArgs e)
        {
            using (var password = ViewModel.GetPassword())
            {
                // The password becomes a char array to build the message string, and the array is
                // zeroed afterward; the string handed to the message is not cleared here.
                var passwordChars = password.GetChars();
                Messenger.Default.Send(new UpdateClipboardMessage(new string(passwordChars), true));
                Array.Clear(passwordChars, 0, passwordChars.Length);
            }
        }

        private void HoverPasswordBox_RevealClick(object sender, RoutedEventArgs e)
        {
            // The box's RevealPassword flag holds the toggle state; hiding needs no password, so
            // GetPassword is called only on the reveal branch.
            if (hoverPasswordBox.RevealPassword)
            {
                hoverPasswordBox.HidePassword();
                hoverPasswordBox.Button1Content = Strings.Reveal;
                hoverPasswordBox.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                using (var password = ViewModel.GetPassword())
                {
                    // ShowPlaintextPassword receives the object before the using block disposes
                    // it.
                    hoverPasswordBox.ShowPlaintextPassword(password);
                }
                hoverPasswordBox.Button1Content = Strings.Hide;
                hoverPasswordBox.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        private void WebsiteLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Website, false));
        }

        private void UsernameLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Username, false));
        }

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
        }

        private void WebsiteLabel_LaunchFillClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.LaunchAndFillCommand.Execute(null);
        }
    }
}
