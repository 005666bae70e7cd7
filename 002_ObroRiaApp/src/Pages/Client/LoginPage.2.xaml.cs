/*
 * Code-behind for a login page that collects an email and a password, enables the login button
 * only when both fields hold text, and passes the password to the view model as a DisposableString
 * on Return or click. On load it focuses the email box and subscribes to the view model's property
 * changes. It plays a storyboard followed by a sound whenever the view model's Chomped flag is
 * true, whether that is already so at load or becomes so later.
 */
using System;
using System.ComponentModel;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using ObroRia.App.Commands;
using ObroRia.App.Controls;
using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.Services;
using ObroRia.Services.Models.Configuration;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        protected LoginViewModel ViewModel
        {
            get
            {
                return DataContext as LoginViewModel;
            }
        }

        private MediaPlayer RawrMediaPlayer { get; set; }

        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a change of Chomped to true starts the animation; a change to false or to any other
        /// property does nothing.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Chomped") && ViewModel.Chomped)
            {
                AnimateChomp();
            }
        }

        /// <summary>
        /// Return submits only when the button is enabled, meaning both fields are non-empty, and
        /// focus is in one of the two inputs, so Return elsewhere on the page does not log in.
        /// </summary>
        private async void LoginPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && logInButton.IsEnabled)
            {
                if (EmailTextBox.IsFocused || PasswordBox.IsFocused)
                {
                    await LoginAsync();
                }
            }
        }

        private async Task LoginAsync()
        {
            // The using block disposes the password wrapper as soon as the view model's login
            // completes, and also when it throws.
            using (DisposableString s = PasswordBox.DisposablePassword())
            {
                await ViewModel.LoginAsync(s);
            }
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            await LoginAsync();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Changes raised while the page is still being built are ignored, so validation is not
            // cleared and the button is not updated before load.
            if (!IsLoaded)
            {
                return;
            }

            ((AuthenticationViewModel)ViewModel)?.ClearValidationSummary();
            SetLogInButtonEnabled();
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            ((AuthenticationViewModel)ViewModel)?.ClearValidationSummary();
            SetLogInButtonEnabled();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            EmailTextBox.Focus();
            SetLogInButtonEnabled();
            // The subscription is made here rather than in the constructor because the view model
            // is read from DataContext.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Handles a Chomped flag that was already true before load, since the PropertyChanged
            // handler only sees later changes.
            if (ViewModel.Chomped)
            {
                AnimateChomp();
            }
        }

        private void AnimateChomp()
        {
            // A new player is created on each chomp, replacing the previous one, and the sound is
            // opened now so it is ready when the storyboard ends.
            RawrMediaPlayer = new MediaPlayer { Volume = 1.0 };
            RawrMediaPlayer.Open(new Uri("Assets/Sounds/remem-rawr.mp3", UriKind.Relative));


            PasswordBox.Focus();

            Storyboard storyboard = (Storyboard)TryFindResource("BearChompAnimation");
            // The sound plays only after the animation completes.
            storyboard.Completed += (s, e) =>
            {
                RawrMediaPlayer.Play();
            };
            storyboard.Begin();
        }

        private void SetLogInButtonEnabled()
        {
            // For example, "a" in both fields enables the button, and clearing either field
            // disables it; whitespace counts as text.
            logInButton.IsEnabled = PasswordBox.Password.Length > 0 && EmailTextBox.Text.Length > 0;
        }
    }
}
