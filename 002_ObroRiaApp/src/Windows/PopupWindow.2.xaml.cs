/*
 * Shows one prompt at a time in a draggable popup. Each public method puts a new page in
 * MainFrame, which replaces the previous one, and sets the window size for that page. A routed
 * command handled here is passed on to the caller as PopupCallbackEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.App.Pages.Popup;
using ObroRia.Models.VaultItems.LoginItem;

namespace ObroRia.App.Windows
{
	public partial class PopupWindow : Window
	{
		/// <summary>
		/// Raised with EventArgs.Empty each time the routed command handled by
		/// PopupCallback_Executed runs.
		/// </summary>
		public event EventHandler PopupCallbackEvent;

		public PopupWindow()
		{
			InitializeComponent();
		}

		public void AddNewLogin(LoginItem item)
		{
			var page = new RememberLoginPage(item);

			MainFrame.Content = page;
			Width = 587;
			Height = 230;
		}

		public void UpdateLogin(List<LoginItem> oldItems, LoginItem newItem)
		{
			var page = new UpdateLoginPage(oldItems, newItem);

			MainFrame.Content = page;
			Width = 587;
			// Here the height follows the page content up to 470, while the other prompts fix it,
			// so a long list of old items is capped at that height.
			MaxHeight = 470;
			SizeToContent = SizeToContent.Height;
		}

		public void SaveAsNewLogin(LoginItem item, Window owner)
		{
			var page = new SaveNewLoginPage(item, owner);

			MainFrame.Content = page;
			Width = 587;
			Height = 220;
		}

		public void UnlockVault()
		{
			var page = new UnlockVaultPage();

			MainFrame.Content = page;
			Width = 587;
			Height = 238;
		}

		public void ConfirmLogout()
		{
			var page = new ConfirmLogoutPage();

			MainFrame.Content = page;
			Width = 525;
			Height = 208;
		}

		public void ConfirmDelete(Models.VaultItems.VaultItem item)
		{
			var page = new ConfirmDeletePage(item);

			MainFrame.Content = page;
			Width = 485;
			Height = 188;
		}

		private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging starts only on the primary button, which button events report as Left even
			// when the user has swapped mouse buttons.
			if(e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void PopupCallback_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			PopupCallbackEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
