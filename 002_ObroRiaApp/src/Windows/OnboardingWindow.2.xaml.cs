/*
 * Wraps the onboarding pages in a custom-chrome window whose buttons close or minimize it, and
 * hands the window to WindowSizing once its native handle exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Pages.Onboarding;
using ObroRia.App.Services;

namespace ObroRia.App.Windows
{
	public partial class OnboardingWindow : Window
	{
		public OnboardingWindow()
		{
			InitializeComponent();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Each state change goes to its own helper, so button clicks and system state changes
			// are handled in one place per state.
			switch(WindowState)
			{
				case WindowState.Normal:
					NormalState();
					break;
				case WindowState.Minimized:
					Minimize();
					break;
				case WindowState.Maximized:
					Maximize();
					break;
			}
		}

		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			WindowSizing.WindowInitialized(this);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Minimize_Click(object sender, RoutedEventArgs e)
		{
			Minimize();
		}

		private void NormalState()
		{
			WindowState = WindowState.Normal;
		}

		private void Minimize()
		{
			WindowState = WindowState.Minimized;
		}

		private void Maximize()
		{

		}
	}
}
