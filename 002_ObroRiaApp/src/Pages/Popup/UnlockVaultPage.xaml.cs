/*
 * Popup version of the vault unlock screen, built on UnlockVaultPageBase, which it feeds its own
 * controls through overridden properties. It adds a typing animation, a success action that raises
 * the shared popup callback command, and closing through Cancel or Escape. On load it drops
 * keyboard focus when its window is not the active one.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.App.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.App.Services;
using ObroRia.ViewModels.Popup;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Popup
{
    public partial class UnlockVaultPage : UnlockVaultPageBase
    {
        public UnlockVaultPage()
        {
            InitializeComponent();
        }

        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModel;

        protected override AnimationPlayer AnimationPlayerElement => AnimationPlayer;
        protected override Grid CapsLockElement => CapsLock;
        protected override PasswordBox PasswordBoxElement => PasswordBox;
        protected override TextBlock PasswordBoxHintTextElement => PasswordBoxHintText;
        /// <summary>
        /// This page has no settings popup or list, so both elements are reported as null to the
        /// base class.
        /// </summary>
        protected override System.Windows.Controls.Primitives.Popup SettingsPopupElement => null;
        protected override ListView SettingsListViewElement => null;

        protected override void PlayTypingAnimation()
        {
            AnimationPlayerElement.Pause();
            // The animation is paused and the new settings are queued, so they apply through the
            // player's queue rather than while a frame is running.
            AnimationPlayerElement.QueueAnimation(() =>
            {
                AnimationPlayerElement.BasePath = BaseFollow;
                AnimationPlayerElement.Fps = 25;
                AnimationPlayerElement.CurrentIndex = 1;
                // Start and end index are both 1, so the player holds a single frame of the follow
                // sequence at 25 fps.
                AnimationPlayerElement.EndIndex = 1;
                AnimationPlayerElement.Start();
            });
        }

        protected override void SuccessLoginAction()
        {
            // Raised with null parameter and target; it is the page's only way to report a
            // successful unlock.
            Commands.Commands.PopupCallbackCommand.Execute(null, null);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void Close()
        {
            Window.GetWindow(this)?.Close();
        }

        private void UnlockVaultPage_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        protected override void PageLoaded(object sender, RoutedEventArgs e)
        {
            base.PageLoaded(sender, e);
            // When the window is missing, the null-conditional yields null rather than false, so
            // focus is left alone; it is cleared only for an existing window that is inactive.
            if (Window.GetWindow(this)?.IsActive == false)
                Keyboard.ClearFocus();
        }
    }
}
