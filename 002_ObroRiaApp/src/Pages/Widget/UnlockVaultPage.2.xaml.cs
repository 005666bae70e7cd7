using ObroRia.App.MixPanel;
using ObroRia.Services.Implementations;
using ObroRia.ViewModels;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ObroRia.ViewModels.Shared;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Widget;
using ObroRia.App.Pages.Shared;

namespace ObroRia.App.Pages.Widget
{
    public partial class UnlockVaultPage : UnlockVaultPageBase
    {
        /// <summary>
        /// This is null whenever DataContext is not an UnlockVaultViewModelBase. The base class
        /// reads the view model through this property.
        /// </summary>
        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModelBase;

        /// <summary>
        /// These overrides hand the XAML's named elements to UnlockVaultPageBase, so the shared
        /// unlock logic works without knowing this page's layout.
        /// </summary>
        protected override Controls.AnimationPlayer AnimationPlayerElement
        {
            get{ return AnimationPlayer; }
        }

        protected override Grid CapsLockElement
        {
            get{ return CapsLock; }
        }

        protected override PasswordBox PasswordBoxElement
        {
            get{ return PasswordBox; }
        }

        protected override TextBlock PasswordBoxHintTextElement
        {
            get { return PasswordBoxHintText; }
        }

        protected override System.Windows.Controls.Primitives.Popup SettingsPopupElement
        {
            get { return SettingsPopup; }
        }

        protected override System.Windows.Controls.ListView SettingsListViewElement
        {
            get { return SettingsListView; }
        }

        public UnlockVaultPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only forwards to the base, which does the page's wiring.
        /// </summary>
        protected override void PageLoaded(object sender, RoutedEventArgs e)
        {
            base.PageLoaded(sender, e);
        }

        protected override void PageUnloaded(object sender, RoutedEventArgs e)
        {
            base.PageUnloaded(sender, e);
        }
    }
}
