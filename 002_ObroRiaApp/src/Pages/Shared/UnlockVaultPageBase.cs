/*
 * Runs an unlock screen whose animated character follows the typed password, and passes input and
 * page lifetime on to an unlock view model. Each password change updates submittability, the
 * caps-lock warning, the hint text and the validation summary. It also queues a follow-cursor
 * animation whose target frame comes from the rendered width of the masked text. Submitting calls
 * the view model's unlock. A failure queues a fail animation chosen by attempt count. A success
 * queues the success animation, whose finish navigates to the app, then authenticates with the
 * server. Subclasses supply the concrete controls through the abstract properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.App.Extensions;
using ObroRia.Models.Client;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;
using WebSocketSharp;

namespace ObroRia.App.Pages.Shared
{
    public abstract class UnlockVaultPageBase : Page
    {
        #region Constants
        protected const string BaseFollow = @"Assets/UnlockScreen/FollowCursor/bear_cursor{0}@2x.png";
        protected const string BaseSuccess = @"Assets/UnlockScreen/Success/outer_success{0}_@2x.png";
        protected const string BaseFail1 = @"Assets/UnlockScreen/Fail1/outer_fail1_{0}@2x.png";
        protected const string BaseFail2 = @"Assets/UnlockScreen/Fail2/outro_fail2_{0}@2x.png";
        protected const string BaseFail3 = @"Assets/UnlockScreen/Fail3/outro_fail3_{0}@2x.png";
        /// <summary>
        /// Scales the cursor angle into frames: an empty box maps to CursorStartingFrame, text
        /// reaching the box's centre adds 33 frames, and text twice as wide adds 66 before clamping
        /// to CursorEndingFrame.
        /// </summary>
        private const int CursorHalfAngledFrames = 33;
        private const int CursorStartingFrame = 6;
        private const int CursorEndingFrame = 73;
        #endregion

        #region Fields

        /// <summary>
        /// Password length at the end of the previous change, which TypingAnimation compares
        /// against; UnlockVault sets it to -1 to mark that a submit happened since the last
        /// keystroke.
        /// </summary>
        private int _pwdLength;

        #endregion

        #region Shared Members

        protected abstract UnlockVaultViewModelBase ViewModel { get; }

        protected abstract AnimationPlayer AnimationPlayerElement { get; }
        protected abstract Grid CapsLockElement { get; }
        protected abstract PasswordBox PasswordBoxElement { get; }
        protected abstract TextBlock PasswordBoxHintTextElement { get; }
        protected abstract System.Windows.Controls.Primitives.Popup SettingsPopupElement { get; }
        protected abstract ListView SettingsListViewElement { get; }

        #endregion

        #region Constructors

        protected UnlockVaultPageBase()
        {
            KeyUp += UnlockVaultPage_KeyUp;

            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
            GotKeyboardFocus += (s, e) => { CheckCapsLockState(); };

            // The registration is keyed to this page as recipient, so any
            // FocusPrimaryElementMessage sent through the default messenger moves focus to the
            // password box.
            Messenger.Default.Register<FocusPrimaryElementMessage>(this, FocusPrimaryElement);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The player starts itself when loaded, so it needs its frames first: the follow-cursor
            // frame of an empty box.
            AnimationPlayerElement.BasePath = BaseFollow;
            AnimationPlayerElement.StartIndex = CursorStartingFrame;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals(nameof(ViewModel.IsLoading)))
            {
                PasswordBoxElement.IsEnabled = !ViewModel.IsLoading;

                if(PasswordBoxElement.IsEnabled)
                    Keyboard.Focus(PasswordBoxElement);
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The subclass hook runs before UnloadCommand, the reverse of loading, where
            // LoadCommand runs before PageLoaded.
            PageUnloaded(sender, routedEventArgs);
            ViewModel.UnloadCommand.Execute(null);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);
            PageLoaded(sender, e);
        }
        /// <summary>
        /// Subscribes to PropertyChanged, which PageUnloaded removes again, so overrides must call
        /// base to keep the two balanced.
        /// </summary>
        protected virtual void PageLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            CheckCapsLockState();

            AnimationPlayerElement.Start();

            // The null-conditional gives null when the page has no window, which is not equal to
            // true, so focus is only taken inside an active window.
            if(Window.GetWindow(this)?.IsActive == true)
                PasswordBoxElement.Focus();
        }
        protected virtual void PageUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.Unload();
        }
        /// <summary>
        /// A cleared or newly set validation summary changes whether the caps-lock warning may
        /// show.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals(nameof(ViewModel.ValidationSummary)))
                CheckCapsLockState();
        }

        #region Event Handlers
        protected void FocusPrimaryElement(FocusPrimaryElementMessage obj)
        {
            PasswordBoxElement.Focus();
        }

        /// <summary>
        /// Enter only submits while the password box itself has focus; the caps-lock check runs
        /// after every key release, including the Caps Lock key itself.
        /// </summary>
        protected async void UnlockVaultPage_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return && PasswordBoxElement.IsFocused)
                await UnlockVault_KeyboardEnter();

            CheckCapsLockState();
        }
        protected void CheckCapsLockState()
        {
            // Shown only when there is no validation summary and Caps Lock is toggled; the exact
            // equality fails if the key state also carries Down, and Hidden keeps the warning's
            // layout space.
            CapsLockElement.Visibility = ViewModel.ValidationSummary.IsNullOrEmpty() && Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled
                ? Visibility.Visible 
                : Visibility.Hidden;
        }
        protected async void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            await UnlockVault_ButtonClick();
        }
        protected async Task UnlockVault()
        {
            // Both guards stop a second submit while one is running or while the box is empty or
            // was just rejected.
            if(ViewModel.IsSubmittable && !ViewModel.IsLoading)
            {
                _pwdLength = -1;
                
                // Frame 1 is both the current and the end index, so the player shows a single
                // still frame while the unlock runs.
                AnimationPlayerElement.QueueAnimation(() =>
                {
                    AnimationPlayerElement.Fps = 25;
                    AnimationPlayerElement.CurrentIndex = 1;
                    AnimationPlayerElement.EndIndex = 1;
                    AnimationPlayerElement.Start();
                });
                CapsLockElement.Visibility = Visibility.Hidden;
                // The same disposable password serves both the local unlock and the server
                // authentication and is disposed only after both finish.
                using (var dstr = PasswordBoxElement.DisposablePassword())
                {
                    if (!await ViewModel.UnlockVaultAsync(dstr))
                    {
                        QueueErrorAnimation();

                        // Selecting the rejected text lets the next keystroke replace it;
                        // IsSubmittable stays false until a password change sets it again.
                        PasswordBoxElement.SelectAll();
                        ViewModel.IsSubmittable = false;
                    }
                    else
                    {
                        QueueSuccessAnimation(SuccessLoginAction);
                        await ViewModel.AuthenticateWithServerAsync(dstr);
                    }
                }
            }
        }
        #endregion

        #endregion

        #region Virtual Members

        #region Event Handlers
        /// <summary>
        /// The new length is read first and _pwdLength is assigned last, so every step in between
        /// still sees the previous length.
        /// </summary>
        protected void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwdLength = PasswordBoxElement.SecurePassword.Length;
            PlayTypingAnimation();
            UpdateIsSubmittable_PasswordChanged(pwdLength);
            CheckCapsLockState();
            UpdateUnlockState_PasswordChanged();
            UpdatePasswordHintVisibility_PasswordChanged();
            UpdateValidationSummary_PasswordChanged();
            _pwdLength = pwdLength;
        }
        protected void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenSettings();
        }
        protected virtual void Logout_OnSelected(object sender, RoutedEventArgs e)
        {
            Logout(sender);
        }

        #endregion

        #region Input
        protected virtual async Task UnlockVault_KeyboardEnter()
        {
            await UnlockVault();
        }
        protected virtual async Task UnlockVault_ButtonClick()
        {
            await UnlockVault();
        }
        #endregion

        #region Logic Methods

        #region Update State
        protected virtual void UpdateIsSubmittable_PasswordChanged(int passwordLength)
        {
            // An empty password, length 0, is never submittable.
            ViewModel.IsSubmittable = passwordLength > 0;
        }
        protected virtual void UpdateUnlockState_PasswordChanged()
        {
            // Any edit after a failed unlock returns the Error state to Normal; other states are
            // left as they are.
            if (ViewModel.UnlockState.Equals(UnlockState.Error))
                ViewModel.UnlockState = UnlockState.Normal;
        }
        protected virtual void UpdatePasswordHintVisibility_PasswordChanged()
        {
            if (PasswordBoxElement.Password.Length == 0 && PasswordBoxHintTextElement.Visibility != Visibility.Visible)
                PasswordBoxHintTextElement.Visibility = Visibility.Visible;

            else if (PasswordBoxElement.Password.Length > 0 && PasswordBoxHintTextElement.Visibility == Visibility.Visible)
                PasswordBoxHintTextElement.Visibility = Visibility.Hidden;
        }
        protected virtual void UpdateValidationSummary_PasswordChanged()
        {
            // The null-conditional skips clearing when no view model is present.
            ViewModel?.ClearValidationSummary();
        }
        #endregion

        #region Actions
        protected virtual void OpenSettings()
        {
            SettingsListViewElement.SelectedIndex = -1;
            SettingsPopupElement.IsOpen = true;
        }
        protected virtual void Logout(Object parameter)
        {
            ViewModel.LogoutCommand.Execute(parameter);
        }
        protected virtual void SuccessLoginAction()
        {
            ViewModel.NavigateToApp();
        }
        #endregion

        #region Animation
        protected virtual void PlayTypingAnimation()
        {
            AnimationPlayerElement.Pause();
            // Pausing first stops the current run before the typing animation is queued behind
            // anything already pending.
            AnimationPlayerElement.QueueAnimation(TypingAnimation);
        }
        
        protected virtual void TypingAnimation()
        {
            var pwdLength = PasswordBoxElement.SecurePassword.Length;
            // Reverse is true when the password shrank or kept its length, so deletions swing the
            // cursor back.
            AnimationPlayerElement.Reverse = (_pwdLength >= pwdLength);
            AnimationPlayerElement.StartIndex = CursorStartingFrame;
            AnimationPlayerElement.EndIndex = CursorEndingFrame;
            AnimationPlayerElement.BasePath = BaseFollow;

            // The first character typed into an empty box plays the intro frames 1 to 6 at 25 fps
            // instead of tracking the cursor.
            if(pwdLength == 1 && _pwdLength == 0)
            {
                AnimationPlayerElement.Fps = 25;

                AnimationPlayerElement.StartIndex = 1;
                AnimationPlayerElement.EndIndex = 6;
            }
            else
            {
                // Otherwise it runs fast toward the computed frame. Going forward it stops at
                // calcIdx, and in reverse calcIdx becomes the lower bound.
                AnimationPlayerElement.Fps = 300;
                var calcIdx = CalculateCursorAnimationIndex();

                // After a submit the player sits on frame 1. Jumping to one frame before the
                // target avoids sweeping through the whole range. For example, typing one
                // character over the selected text gives -1 then 1, so Reverse is false.
                if(_pwdLength == -1)
                    AnimationPlayerElement.CurrentIndex = calcIdx - 1;

                if(AnimationPlayerElement.Reverse)
                    AnimationPlayerElement.StartIndex = calcIdx;
                else
                    AnimationPlayerElement.EndIndex = calcIdx;
            }
            AnimationPlayerElement.Start();
        }
        
        protected void QueueErrorAnimation(Action onFinish = null)
        {
            AnimationPlayerElement.QueueAnimation(() =>
            {
                string chosenBase;
                // Attempt 1 picks Fail1 and attempt 2 picks Fail2; any other count, including 0
                // and 3 or more, picks Fail3.
                switch(ViewModel.UnlockAttempts)
                {
                    case 1:
                        chosenBase = BaseFail1;
                        break;
                    case 2:
                        chosenBase = BaseFail2;
                        break;
                    default:
                        chosenBase = BaseFail3;
                        break;
                }
                // The player is reset before the new path is set, so no frame indices left over
                // from typing carry into the outro.
                AnimationPlayerElement.ResetPlayer();
                AnimationPlayerElement.BasePath = chosenBase;
                AnimationPlayerElement.Start(onFinish);
            });
        }
        
        protected void QueueSuccessAnimation(Action onFinish = null)
        {
            AnimationPlayerElement.QueueAnimation(()=> 
            {
                AnimationPlayerElement.ResetPlayer();
                AnimationPlayerElement.BasePath = BaseSuccess;
                AnimationPlayerElement.Start(onFinish);
            });
        }
        #endregion

        #region Cursor Angle
        protected virtual double CalculatePasswordWidth()
        {
            // Measures a run of PasswordChar repeated once per password character, in the box's
            // own typeface and size, with 1.25 passed as pixels per DIP.
            var ft = new FormattedText(new string(PasswordBoxElement.PasswordChar, PasswordBoxElement.Password.Length), 
                CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, 
                new Typeface(PasswordBoxElement.FontFamily, 
                    PasswordBoxElement.FontStyle, 
                    PasswordBoxElement.FontWeight, 
                    PasswordBoxElement.FontStretch),
                PasswordBoxElement.FontSize, 
                Brushes.Black, 
                1.25);
            return ft.Width;
        }
        protected virtual int CalculateCursorAnimationIndex()
        {
            var pw = CalculatePasswordWidth();

            // Rise is the vertical distance from the box's centre line to the player's centre. It
            // relies on explicitly set Width and Height values, since these are NaN when unset.
            var rise = PasswordBoxElement.Height / 2 + AnimationPlayerElement.Height / 2 + AnimationPlayerElement.Margin.Bottom;

            var width = PasswordBoxElement.Width / 2;
            var angle = Math.Atan2(width - pw, rise);
            var maxAngle = Math.Atan2(width, rise);

            // Worked example: box 300 wide and 30 high, player 100 high with bottom margin 10,
            // gives rise 75 and half-width 150. Text width 0 gives angle = maxAngle, so frame 6.
            // Width 150 gives angle 0, so frame 39. Width 300 gives -maxAngle, so frame 72.
            var percentage = (1 - angle / maxAngle) * CursorHalfAngledFrames;
            var idx = (int)(CursorStartingFrame + percentage);
            idx = Math.Max(CursorStartingFrame, Math.Min(CursorEndingFrame, idx));

            return idx;
        }
        #endregion
        
        #endregion

        #endregion
    }
}
