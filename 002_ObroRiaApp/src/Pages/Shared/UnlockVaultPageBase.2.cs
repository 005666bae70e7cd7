/*
 * Base page for the unlock screen. It combines a password box, a caps-lock warning, a settings
 * popup and a bear animation that follows the typed text and then plays a success or failure
 * sequence. Password changes drive the typing animation, the submittable flag, the hint and the
 * validation summary. Enter or the unlock button calls UnlockVault, which passes the password to
 * the view model and queues the result animation. PageLoaded adds the view model subscriptions and
 * PageUnloaded removes them; derived pages supply the controls and may override each step.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.Models.Client;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;
using WebSocketSharp;
using Button = System.Windows.Controls.Button;

namespace ObroRia.App.Pages.Shared
{
    [ExcludeFromCodeCoverage]
    public abstract class UnlockVaultPageBase : Page
    {
        /// <summary>
        /// These are frame path patterns; each frame number is formatted into {0}.
        /// </summary>
        protected const string BaseFollow = @"Assets/UnlockScreen/FollowCursor/bear_cursor{0}@2x.png";

        protected const string BaseSuccess = @"Assets/UnlockScreen/Success/outer_success{0}_@2x.png";

        protected const string BaseFail1 = @"Assets/UnlockScreen/Fail1/outer_fail1_{0}@2x.png";
        protected const string BaseFail2 = @"Assets/UnlockScreen/Fail2/outro_fail2_{0}@2x.png";
        protected const string BaseFail3 = @"Assets/UnlockScreen/Fail3/outro_fail3_{0}@2x.png";

        /// <summary>
        /// The follow-cursor animation uses frames 6 to 73, and 33 frames cover the caret moving
        /// from the box's left edge to its centre.
        /// </summary>
        private const int CursorHalfAngledFrames = 33;
        private const int CursorStartingFrame = 6;
        private const int CursorEndingFrame = 73;

        /// <summary>
        /// Holds the password length at the previous change; it is set to -1 after an unlock
        /// attempt so that the next typing animation jumps straight to its target frame.
        /// </summary>
        private int _pwdLength;

        protected UnlockVaultPageBase()
        {
            KeyUp += UnlockVaultPage_KeyUp;
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
            GotKeyboardFocus += (s, e) => CheckCapsLockState();
            // Other code can move focus to the password box by sending a
            // FocusPrimaryElementMessage.
            Messenger.Default.Register<FocusPrimaryElementMessage>(this, FocusPrimaryElement);
        }

        protected abstract UnlockVaultViewModelBase ViewModel { get; }

        protected abstract AnimationPlayer AnimationPlayerElement { get; }

        protected abstract Grid CapsLockElement { get; }

        protected abstract PasswordBox PasswordBoxElement { get; }

        protected abstract TextBlock PasswordBoxHintTextElement { get; }

        protected abstract Popup SettingsPopupElement { get; }

        protected abstract ListView SettingsListViewElement { get; }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The password box is disabled while the view model is loading and gets keyboard focus
            // again once it is re-enabled.
            if (e.PropertyName.Equals(nameof(ViewModel.IsLoading)))
            {
                PasswordBoxElement.IsEnabled = !ViewModel.IsLoading;
                if (PasswordBoxElement.IsEnabled)
                {
                    Keyboard.Focus(PasswordBoxElement);
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            PageUnloaded(sender, routedEventArgs);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageLoaded(sender, e);
        }

        protected virtual void PageLoaded(object sender, RoutedEventArgs e)
        {
            // PageUnloaded removes both of these subscriptions.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            CheckCapsLockState();
            PasswordBoxElement.Focus();
            AnimationPlayerElement.Start();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        protected virtual void PageUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.Unload();
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A validation message hides the caps-lock warning, so visibility is recomputed
            // whenever the summary changes.
            if (e.PropertyName.Equals(nameof(ViewModel.ValidationSummary)))
            {
                CheckCapsLockState();
            }
        }

        protected void FocusPrimaryElement(FocusPrimaryElementMessage obj)
        {
            PasswordBoxElement.Focus();
        }

        protected async void UnlockVaultPage_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter unlocks only while the password box has focus; caps lock is rechecked on every
            // key release, including the Caps Lock key itself.
            if (e.Key == Key.Return && PasswordBoxElement.IsFocused)
            {
                await UnlockVault_KeyboardEnter();
            }

            CheckCapsLockState();
        }

        private void CheckCapsLockState()
        {
            // The key state is compared exactly against Toggled, so the warning shows only when
            // caps lock is on, the key is not held down, and no validation summary is present.
            CapsLockElement.Visibility =
                ViewModel.ValidationSummary.IsNullOrEmpty() && Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled
                    ? Visibility.Visible
                    : Visibility.Hidden;
        }

        protected async void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            await UnlockVault_ButtonClick();
        }

        protected async Task UnlockVault()
        {
            if (ViewModel.IsSubmittable)
            {
                // Setting -1 tells the next typing animation to reposition directly instead of
                // comparing with a previous length.
                _pwdLength = -1;
                // This parks the animation on frame 1 while the unlock runs.
                AnimationPlayerElement.QueueAnimation(() =>
                {
                    AnimationPlayerElement.Fps = 25;
                    AnimationPlayerElement.CurrentIndex = 1;
                    AnimationPlayerElement.EndIndex = 1;
                    AnimationPlayerElement.Start();
                });
                CapsLockElement.Visibility = Visibility.Hidden;

                // The password copy is disposed as soon as the view model call returns.
                using (var password = PasswordBoxElement.DisposablePassword())
                {
                    await ViewModel.UnlockVault(password);
                }

                // The result animation is queued after the await, so it sees the UnlockState the
                // view model set.
                AnimationPlayerElement.QueueAnimation(PlayResultAnimations);

                if (ViewModel.UnlockState.Equals(UnlockState.Error))
                {
                    // After a failure the text is selected for retyping, and submit stays off
                    // until the next password change recomputes IsSubmittable.
                    PasswordBoxElement.SelectAll();
                    ViewModel.IsSubmittable = false;
                }
            }
        }

        protected void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The new length is read here, while _pwdLength keeps the previous length until the
            // last line of this handler.
            var newPasswordBoxLength = PasswordBoxElement.SecurePassword.Length;

            PlayTypingAnimation();
            UpdateIsSubmittable_PasswordChanged(newPasswordBoxLength);
            CheckCapsLockState();
            UpdateUnlockState_PasswordChanged();
            UpdatePasswordHintVisibility_PasswordChanged();
            UpdateValidationSummary_PasswordChanged();

            _pwdLength = newPasswordBoxLength;
        }

        protected void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenSettings();
        }

        protected virtual void Logout_OnSelected(object sender, RoutedEventArgs e)
        {
            Logout(sender);
        }

        protected virtual async Task UnlockVault_KeyboardEnter()
        {
            await UnlockVault();
        }

        protected virtual async Task UnlockVault_ButtonClick()
        {
            await UnlockVault();
        }

        protected virtual void UpdateIsSubmittable_PasswordChanged(int passwordLength)
        {
            // Any non-empty password is submittable and an empty one is not.
            ViewModel.IsSubmittable = passwordLength > 0;
        }

        protected virtual void UpdateUnlockState_PasswordChanged()
        {
            // Editing after a failed attempt returns the state from Error to Locked.
            if (ViewModel.UnlockState.Equals(UnlockState.Error))
            {
                ViewModel.UnlockState = UnlockState.Locked;
            }
        }

        protected virtual void UpdatePasswordHintVisibility_PasswordChanged()
        {
            if (PasswordBoxElement.Password.Length == 0 && PasswordBoxHintTextElement.Visibility != Visibility.Visible)
            {
                PasswordBoxHintTextElement.Visibility = Visibility.Visible;
            }
            else if (PasswordBoxElement.Password.Length > 0 && PasswordBoxHintTextElement.Visibility == Visibility.Visible)
            {
                PasswordBoxHintTextElement.Visibility = Visibility.Hidden;
            }
        }

        protected virtual void UpdateValidationSummary_PasswordChanged()
        {
            ViewModel?.ClearValidationSummary();
        }

        protected virtual void OpenSettings()
        {
            // Clearing the selection before opening means that choosing any entry, even the one
            // picked last time, counts as a new selection.
            SettingsListViewElement.SelectedIndex = -1;
            SettingsPopupElement.IsOpen = true;
        }

        protected virtual void Logout(object parameter)
        {
            ViewModel.LogoutCommand.Execute(parameter);
        }

        protected virtual void SuccessLoginAction()
        {
            ViewModel.NavigateToApp();
        }

        protected virtual void PlayTypingAnimation()
        {
            // The running animation is paused and the typing animation is queued to take over.
            AnimationPlayerElement.Pause();
            AnimationPlayerElement.QueueAnimation(TypingAnimation);
        }

        protected virtual void TypingAnimation()
        {
            var pwdLength = PasswordBoxElement.SecurePassword.Length;

            // The animation plays in reverse when the password did not grow; by default it covers
            // follow frames 6–73.
            AnimationPlayerElement.Reverse = _pwdLength >= pwdLength;
            AnimationPlayerElement.StartIndex = CursorStartingFrame;
            AnimationPlayerElement.EndIndex = CursorEndingFrame;
            AnimationPlayerElement.BasePath = BaseFollow;

            // Typing the first character into an empty box plays intro frames 1–6 at 25 fps. After
            // an unlock attempt _pwdLength is -1, so this branch is skipped.
            if (pwdLength == 1 && _pwdLength == 0)
            {
                AnimationPlayerElement.Fps = 25;
                AnimationPlayerElement.StartIndex = 1;
                AnimationPlayerElement.EndIndex = 6;
            }
            else
            {
                // Every other change runs fast toward the frame that matches the caret position.
                AnimationPlayerElement.Fps = 300;
                var animationIndex = CalculateCursorAnimationIndex();

                if (_pwdLength == -1)
                {
                    // After an unlock attempt the player is placed just before the target frame
                    // instead of animating up from frame 1.
                    AnimationPlayerElement.CurrentIndex = animationIndex - 1;
                }

                // The target frame replaces StartIndex when reversing and EndIndex otherwise.
                if (AnimationPlayerElement.Reverse)
                {
                    AnimationPlayerElement.StartIndex = animationIndex;
                }
                else
                {
                    AnimationPlayerElement.EndIndex = animationIndex;
                }
            }

            AnimationPlayerElement.Start();
        }

        protected virtual void PlayResultAnimations()
        {
            if (ViewModel.UnlockState == UnlockState.Error)
            {
                ErrorAnimation();
            }
            else if (ViewModel.UnlockState == UnlockState.Unlocked)
            {
                SuccessAnimation();
            }
        }

        protected virtual void ErrorAnimation()
        {
            string basePath;

            // The attempt count picks the failure sequence: 1 and 2 have their own, and any other
            // count, including 0, uses the third.
            if (ViewModel.UnlockAttempts == 1)
            {
                basePath = BaseFail1;
            }
            else if (ViewModel.UnlockAttempts == 2)
            {
                basePath = BaseFail2;
            }
            else // 3 or more
            {
                basePath = BaseFail3;
            }

            AnimationPlayerElement.ResetPlayer();
            AnimationPlayerElement.BasePath = basePath;
            AnimationPlayerElement.Start();
        }

        protected virtual void SuccessAnimation()
        {
            AnimationPlayerElement.ResetPlayer();
            AnimationPlayerElement.BasePath = BaseSuccess;
            // SuccessLoginAction, which by default calls ViewModel.NavigateToApp, is passed to
            // Start.
            AnimationPlayerElement.Start(SuccessLoginAction);
        }

        protected virtual double CalculatePasswordWidth()
        {
            // This measures a string of mask characters as long as the password, in the box's
            // font, so the width matches what the box draws; 1.25 is passed as pixels per DIP.
            var text = new FormattedText(
                new string(PasswordBoxElement.PasswordChar, PasswordBoxElement.Password.Length),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(PasswordBoxElement.FontFamily, PasswordBoxElement.FontStyle, PasswordBoxElement.FontWeight, PasswordBoxElement.FontStretch),
                PasswordBoxElement.FontSize,
                Brushes.Black,
                1.25);

            return text.Width;
        }

        /// <summary>
        /// Maps the caret position to a frame by angle. b is the vertical distance from the box's
        /// centre to the animation's centre plus its bottom margin, and x1 is how far the text end
        /// lies left of the box's centre. The ratio of the two Atan2 angles is 1 for empty text
        /// (frame 6) and 0 at the centre (frame 39). Example: with width 200, text width 50 and b
        /// 100, the angles are 0.464 and 0.785 and the ratio is 0.59, so 6 + 0.41 × 33 = 19.5,
        /// truncated to 19.
        /// </summary>
        protected virtual int CalculateCursorAnimationIndex()
        {
            var pwdWidth = CalculatePasswordWidth();

            var b = (PasswordBoxElement.Height / 2d) + (AnimationPlayerElement.Height / 2d) + AnimationPlayerElement.Margin.Bottom;
            var x1 = (PasswordBoxElement.Width / 2) - pwdWidth;

            var α1 = Math.Atan2(x1, b);
            var α = Math.Atan2(PasswordBoxElement.Width / 2, b);

            var index = (int)(CursorStartingFrame + ((1 - α1 / α) * CursorHalfAngledFrames));
            // The result is clamped to the follow range, for example when the text is wider than
            // the box.
            index = Math.Max(CursorStartingFrame, Math.Min(CursorEndingFrame, index));

            return index;
        }
    }
}
