/*
 * Asks the user to confirm deleting a given number of items in a popup window. Delete runs the
 * shared popup callback command with the delete button as its target, then closes the hosting
 * window. Cancel only closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Commands;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Popup;


namespace ObroRia.App.Pages.Popup
{
    public partial class ConfirmMultiDeletePage : Page
    {
        
        private ConfirmMultiDeleteViewModel ViewModel => DataContext as ConfirmMultiDeleteViewModel;

        public ConfirmMultiDeletePage(int count)
        {
            InitializeComponent();
            // Count is set after InitializeComponent because ViewModel reads DataContext, and the
            // cast yields null unless DataContext is a ConfirmMultiDeleteViewModel.
            ViewModel.Count = count;
        }

        private void Close()
        {
            var window = Window.GetWindow(this);
            window?.Close();
        }
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Commands.Commands.PopupCallbackCommand.Execute(null, DeleteButton);
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
