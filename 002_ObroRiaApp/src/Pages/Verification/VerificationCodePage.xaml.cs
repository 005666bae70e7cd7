/*
 * Asks the user to confirm a verification code for an extension pairing request, with a
 * five-minute limit. Yes reports the token as valid, while No or the timeout reports it as
 * invalid. Each path stops the timer, tells the view model and closes the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ObroRia.ViewModels.Verification;
using ObroRia.Models.WebExtension;

namespace ObroRia.App.Pages.Verification
{
    public partial class VerificationCodePage : Page
    {
        private DispatcherTimer TimeoutTimer;

        private VerificationCodeViewModel ViewModel => DataContext as VerificationCodeViewModel;

        public VerificationCodePage(ExtensionPairRequest pairRequest)
        {
            InitializeComponent();
            // This runs after InitializeComponent, which must set a VerificationCodeViewModel as
            // the DataContext, or ViewModel is null here.
            ViewModel.PairRequest = pairRequest;
            // This constructor overload starts the timer at once.
            TimeoutTimer = new DispatcherTimer(
                TimeSpan.FromMinutes(5),
                DispatcherPriority.Normal,
                TimeoutEventHandler,
                Dispatcher);
        }

        private void TimeoutEventHandler(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a later tick from reporting the token again.
            TimeoutTimer.Stop();
            ViewModel.TokenInvalid();
            Window.GetWindow(this)?.Close();
        }

        #region Event Handlers
        private void No_Click(object sender, RoutedEventArgs e)
        {
            TimeoutTimer.Stop();
            ViewModel.TokenInvalid();
            Window.GetWindow(this)?.Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            TimeoutTimer.Stop();
            ViewModel.TokenValid();
            Window.GetWindow(this)?.Close();
        }
        #endregion
    }
}
