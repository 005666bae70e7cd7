/*
 * Runs the login page: the log-in button is enabled only while both email and password are
 * non-empty. The Click handler and the Enter key both pass the password box contents to the view
 * model's LoginAsync. The page watches the view model's Chomped flag, both when it loads and
 * whenever the flag changes to true. When the flag is set, it focuses the password box, plays a
 * storyboard and then a sound.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using ObroRia.App.Extensions;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client
{
    public partial class LoginPage
    {
        /// <summary>
        /// The `as` cast yields null when DataContext is not a LoginViewModel.
        /// </summary>
        protected LoginViewModel ViewModel => DataContext as LoginViewModel;

        /// <summary>
        /// Each chomp replaces this player with a new instance.
        /// </summary>
        private MediaPlayer RawrMediaPlayer { get; set; }

        public LoginPage()
        {
            InitializeComponent();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(ViewModel.Chomped))
                && ViewModel.Chomped)
            {
                AnimateChomp();
            }
        }

        private async void LoginPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && logInButton.IsEnabled)
            {
                // IsFocused checks logical focus on the two fields, so Enter submits only from the
                // email or password box.
                if (EmailTextBox.IsFocused || PasswordBox.IsFocused)
                {
                    await LoginAsync();
                }
            }
        }

        private async Task LoginAsync()
        {
            // The disposable password lives until the view model's LoginAsync finishes.
            using (var password = PasswordBox.DisposablePassword())
            {
                await ViewModel.LoginAsync(password);
            }
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            await LoginAsync();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Changes raised before Loaded are ignored; Page_Loaded computes the button state
            // itself.
            if (!IsLoaded)
            {
                return;
            }

            ViewModel?.ClearValidationSummary();
            SetLogInButtonEnabled();
        }

        private void EmailTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            ViewModel?.ClearValidationSummary();
            SetLogInButtonEnabled();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            EmailTextBox.Focus();
            SetLogInButtonEnabled();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // A Chomped value that was already true before the subscription raises no
            // PropertyChanged here, so it is checked directly.
            if (ViewModel.Chomped)
            {
                AnimateChomp();
            }
        }

        private void AnimateChomp()
        {
            RawrMediaPlayer = new MediaPlayer
            {
                Volume = 1
            };

            // The sound is opened before the animation begins, and Play is called from the
            // storyboard's Completed handler.
            RawrMediaPlayer.Open(new Uri("Assets/Sounds/remem-rawr.mp3", UriKind.Relative));

            PasswordBox.Focus();

            var chompStoryboard = (Storyboard)TryFindResource("BearChompAnimation");
            chompStoryboard.Completed += (s, e) => { RawrMediaPlayer.Play(); };
            chompStoryboard.Begin();
        }

        private void SetLogInButtonEnabled()
        {
            // Only non-emptiness is checked here, with no minimum length.
            logInButton.IsEnabled = PasswordBox.Password.Length > 0 && EmailTextBox.Text.Length > 0;
        }
    }
}
