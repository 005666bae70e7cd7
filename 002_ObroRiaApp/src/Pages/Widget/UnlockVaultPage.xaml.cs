/*
 * Exposes this page's view model and named XAML elements to the base class through overridden
 * properties, and hands load and unload straight to the base handlers. The base class uses these
 * hooks for the unlock flow.
 */
using System.Windows.Controls;
using ObroRia.App.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Widget
{
    /// <summary>
    /// Interaction logic for UnlockVaultPage.xaml
    /// </summary>
    public partial class UnlockVaultPage
    {
        /// <summary>
        /// Yields null when DataContext is not an UnlockVaultViewModelBase, so the base class sees
        /// no view model in that case.
        /// </summary>
        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModelBase;
        protected override AnimationPlayer AnimationPlayerElement => AnimationPlayer;
        protected override Grid CapsLockElement => CapsLock;
        protected override PasswordBox PasswordBoxElement => PasswordBox;
        protected override TextBlock PasswordBoxHintTextElement => PasswordBoxHintText;

        protected override System.Windows.Controls.Primitives.Popup SettingsPopupElement => SettingsPopup;
        protected override ListView SettingsListViewElement => SettingsListView;

        public UnlockVaultPage()
        {
            // Builds the named elements that the overrides above return, so those properties are
            // only usable after this call.
            InitializeComponent();
        }

        protected override void PageLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.PageLoaded(sender, e);
        }

        protected override void PageUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.PageUnloaded(sender, e);
        }
    }
}
