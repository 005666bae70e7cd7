/*
 * The landing page has no logic of its own beyond loading its XAML.
 */
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
    public partial class NewDeviceLandingPage : Page
    {
        public NewDeviceLandingPage()
        {
            InitializeComponent();
        }
    }
}
