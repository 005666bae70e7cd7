/*
 * Asks the user to confirm a six-character token within five minutes and reports the answer once
 * through the callback. Yes and No report true or false and clear the callback; any other close,
 * including the timeout, reports false from Window_Closing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObroRia.App.Windows
{
	public partial class VerificationWindow : Window
	{
		private string Token { get; set; }
		private Action<bool> Callback { get; set; }
		private Timer TimeoutTimer { get; set; }

		public VerificationWindow(string token, Action<bool> callback)
		{
			InitializeComponent();
			Token = token;
			Callback = callback;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SetTokenText(Token);
			// 300000 ms is five minutes, and an infinite period makes the timer fire only once.
			TimeoutTimer = new Timer(Timeout, null, 300000, System.Threading.Timeout.Infinite);
		}

		private void Timeout(object state)
		{
			// The timer calls back on a thread-pool thread, so the close has to be marshalled to
			// the UI thread.
			Dispatcher.Invoke(() =>
			{
				Close();
			});
		}

		private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void No_Click(object sender, RoutedEventArgs e)
		{
			Callback?.Invoke(false);
			Callback = null;
			Close();
		}

		private void Yes_Click(object sender, RoutedEventArgs e)
		{
			Callback?.Invoke(true);
			Callback = null;
			Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			TimeoutTimer?.Dispose();
			Callback?.Invoke(false);
		}

		private void SetTokenText(string token)
		{
			// The token needs at least six characters or Substring throws, and characters past the
			// sixth are not shown.
			textblock0.Text = token.Substring(0, 1);
			textblock1.Text = token.Substring(1, 1);
			textblock2.Text = token.Substring(2, 1);
			textblock3.Text = token.Substring(3, 1);
			textblock4.Text = token.Substring(4, 1);
			textblock5.Text = token.Substring(5, 1);
		}
	}
}
