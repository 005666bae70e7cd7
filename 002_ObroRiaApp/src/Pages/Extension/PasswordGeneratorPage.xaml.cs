/*
 * Code-behind for the password generator page. Through PasswordGeneratorViewModel it loads the
 * generator settings when the page loads and saves them when it unloads. On load it hides the
 * animation frame if the host window's MaxHeight is under 450. The copy and fill buttons swap
 * their labels for one second as feedback. Copy sends the password to the clipboard through the
 * MvvmLight messenger, while fill runs the view model's use-password command only after that
 * second has passed.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;
using ObroRia.App.Pages.Shared;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media.Animation;
using Page = System.Windows.Controls.Page;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    ///     Interaction logic for PasswordGeneratorPage.xaml
    /// </summary>
    public partial class PasswordGeneratorPage : PasswordGeneratorPageBase
    {
        private const double PasswordGeneratorRequiredHeight = 450;

        protected override PasswordGeneratorViewModel ViewModel => DataContext as PasswordGeneratorViewModel;

        protected override Image ImageControlElement => ImageControl;

        protected override Controls.AnimationPlayer SmokePlayerElement => SmokePlayer;

        public PasswordGeneratorPage()
        {
            InitializeComponent();
            Unloaded += (s, e) => ViewModel.SavePasswordGeneratorSettings();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // With no host window the lifted comparison against null yields false, so the frame
            // stays visible. A window with MaxHeight 400 gives true and collapses it.
            ChangeAnimationVisibility(Window.GetWindow(this)?.MaxHeight < PasswordGeneratorRequiredHeight);
            ViewModel.GetPasswordGeneratorSettings();
        }

        private void ChangeAnimationVisibility(bool shouldCollapse) =>
            AnimationFrame.Visibility = shouldCollapse ? Visibility.Collapsed : Visibility.Visible;

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel?.Password, true));
            LightCopyButton.Content = DarkCopyButton.Content = Strings.PasswordGeneratorCopied;
            // ContinueWith runs on a pool thread, so Dispatcher.Invoke is needed before the button
            // content can be changed back.
            Task.Delay(1000).ContinueWith(_ => Dispatcher.Invoke(() =>
                LightCopyButton.Content = DarkCopyButton.Content = Strings.Copy));
        }

        private void FillPasswordClick(object sender, RoutedEventArgs e)
        {
            FillPasswordButton.Content = Strings.FilledAndSaved;
            Task.Delay(1000).ContinueWith(_ =>
                Dispatcher.Invoke(() =>
                {
                    FillPasswordButton.Content = Strings.FillPassword;
                    ViewModel.UsePasswordCommand.Execute(null);
                }));
        }
    }
}
