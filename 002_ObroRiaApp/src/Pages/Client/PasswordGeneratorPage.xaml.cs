/*
 * Client password generator page that hands its image and smoke animation controls to
 * PasswordGeneratorPageBase. It loads generator settings when shown, saves them when removed, and
 * passes the generated password to the fill command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using ObroRia.App.Commands;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
	public partial class PasswordGeneratorPage : PasswordGeneratorPageBase
	{
		protected override ObroRia.ViewModels.Shared.PasswordGeneratorViewModel ViewModel => DataContext as ObroRia.ViewModels.Shared.PasswordGeneratorViewModel;

		protected override System.Windows.Controls.Image ImageControlElement => ImageControl;

		protected override Controls.AnimationPlayer SmokePlayerElement => SmokePlayer;

		public PasswordGeneratorPage()
		{
			InitializeComponent();

			Loaded += Page_Loaded;
			// Settings are saved on every unload, so changes made on the page are kept after
			// leaving it.
			Unloaded += (s, e) => ViewModel.SavePasswordGeneratorSettings();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			ViewModel.GetPasswordGeneratorSettings();
		}

		private void Use_OnClick(object sender, RoutedEventArgs e)
		{
			// Passes the current GeneratedPassword as the command parameter, with no command
			// target.
			Commands.Commands.FillPasswordCommand.Execute(ViewModel.GeneratedPassword, null);
		}
	}
}
