/*
 * Code-behind for the unlock page: it exposes its named XAML elements to the shared unlock base
 * class and, while loaded, follows main window activation, clearing the password box when the
 * window is deactivated and focusing it when the window is activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObroRia.App.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Extension
{
	public partial class UnlockVaultPage : UnlockVaultPageBase
	{
		/// <summary>
		/// Each override hands the base class one named element from this page's XAML.
		/// </summary>
		protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModelBase;

		protected override AnimationPlayer AnimationPlayerElement => AnimationPlayer;

		protected override Grid CapsLockElement => CapsLock;

		protected override PasswordBox PasswordBoxElement => PasswordBox;

		protected override TextBlock PasswordBoxHintTextElement => PasswordBoxHintText;

		protected override Popup SettingsPopupElement => SettingsPopup;

		protected override ListView SettingsListViewElement => SettingsListView;

		public UnlockVaultPage()
		{
			InitializeComponent();
		}

		protected override void PageLoaded(object sender, RoutedEventArgs e)
		{
			base.PageLoaded(sender, e);
			Application.Current.MainWindow.Activated += MainWindow_Activated;
			Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
		}

		private void MainWindow_Deactivated(object sender, EventArgs e)
		{
			PasswordBoxElement.Clear();
		}

		private void MainWindow_Activated(object sender, EventArgs e)
		{
			PasswordBoxElement.Focus();
		}

		protected override void PageUnloaded(object sender, RoutedEventArgs e)
		{
			base.PageUnloaded(sender, e);
			// This mirrors the subscriptions in PageLoaded; without it the main window would keep
			// calling these handlers after unload, and each reload would add another pair.
			Application.Current.MainWindow.Activated -= MainWindow_Activated;
			Application.Current.MainWindow.Deactivated -= MainWindow_Deactivated;
		}
	}
}
