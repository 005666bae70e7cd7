/*
 * Loads its XAML through InitializeComponent and adds no handlers or state of its own.
 */
using ObroRia.App.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client.ChangePassword
{
    /// <summary>
    /// Interaction logic for ChangePasswordSuccessPage.xaml
    /// </summary>
    public partial class ChangePasswordSuccessPage : Page
    {
        public ChangePasswordSuccessPage()
        {
            InitializeComponent();
        }
    }
}
