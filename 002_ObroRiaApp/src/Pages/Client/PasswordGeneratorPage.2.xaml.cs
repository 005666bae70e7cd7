/*
 * Code-behind for the password generator page. It gives its base class the view model, the image
 * control and the smoke player through overrides, loads the generator settings when the page loads
 * and saves them when it unloads. The Use button takes the generated password as a
 * DisposableString and passes it to FillPasswordCommand.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Commands;
using ObroRia.App.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.Common;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for PasswordGeneratorPage.xaml
    /// </summary>
    public partial class PasswordGeneratorPage
    {
        protected override PasswordGeneratorViewModel ViewModel
        {
            get
            {
                return DataContext as PasswordGeneratorViewModel;
            }
        }
        protected override Image ImageControlElement
        {
            get
            {
                return ImageControl;
            }
        }
        protected override AnimationPlayer SmokePlayerElement
        {
            get
            {
                return SmokePlayer;
            }
        }

        public PasswordGeneratorPage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
            // Settings are saved on every unload, pairing with the load in Page_Loaded, so changes
            // made on the page persist between visits.
            Unloaded += (s, e) =>
            {
                ViewModel.SavePasswordGeneratorSettings();
            };
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.GetPasswordGeneratorSettings();
        }

        private void Use_OnClick(object sender, RoutedEventArgs e)
        {
            // The DisposableString goes to the command as its parameter and is not disposed in
            // this method.
            DisposableString password = ViewModel.GetDisposablePassword();
            Commands.Commands.FillPasswordCommand.Execute(password, null);
        }
    }
}
