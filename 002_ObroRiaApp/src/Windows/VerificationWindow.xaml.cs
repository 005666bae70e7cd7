/*
 * Shows the pairing verification for an extension request and asks for the vault to be unlocked
 * first if it is locked. The frame holds either an unlock page or the verification code page. The
 * window handles the unlock page's Unlocked event only while that page is shown. It drops the
 * handler on unlock, on unload, or on activation when the vault is found already unlocked.
 */
using ObroRia.App.Pages.Verification;
using ObroRia.Models.WebExtension;
using System;
using System.Windows;
using System.Windows.Input;
using VMs = ObroRia.ViewModels.Client.VerificationWindowViewModel;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for VerificationWindow.xaml
    /// </summary>
    public partial class VerificationWindow : Window
    {
        private VMs ViewModel =>
            DataContext as VMs;

        public VerificationWindow(ExtensionPairRequest pairRequest)
        {
            InitializeComponent();

            // Without a view model or a request there is nothing to verify, so the window closes
            // itself.
            if (ViewModel != null && pairRequest != null)
            {
                ViewModel.PairRequest = pairRequest;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// The comparison is left to the view model, so this needs the view model found in the
        /// constructor.
        /// </summary>
        public bool TokenMatches(string token)
        {
            return ViewModel.TokenMatches(token);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowVerificationPage()
        {
            MainFrame.Content = new VerificationCodePage(ViewModel.PairRequest);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This check runs once at load. Window_Activated covers the vault being unlocked
            // elsewhere afterwards.
            if(ViewModel.IsVaultUnlocked())
            {
                ShowVerificationPage();
            }
            else
            {
                var unlock = new UnlockVaultPage();
                unlock.Unlocked += UnlockPage_Unlocked;

                MainFrame.Content = unlock;
            }
        }

        private void UnlockPage_Unlocked(object sender, EventArgs e)
        {
            if (sender is UnlockVaultPage page)
            {
                page.Unlocked -= UnlockPage_Unlocked;
            }

            ShowVerificationPage();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (MainFrame.Content is UnlockVaultPage page)
            {
                page.Unlocked -= UnlockPage_Unlocked;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // If the vault was unlocked elsewhere while the unlock page was shown, the code page
            // replaces it without waiting for Unlocked.
            if(ViewModel.IsVaultUnlocked())
            {
                if(MainFrame.Content is UnlockVaultPage page)
                {
                    page.Unlocked -= UnlockPage_Unlocked;
                    ShowVerificationPage();
                }
            }
        }
    }
}
