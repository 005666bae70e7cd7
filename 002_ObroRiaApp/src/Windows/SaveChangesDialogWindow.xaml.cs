using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Popup;
using System.Windows;
using System.Windows.Input;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for SaveChangesDialogWindow.xaml
    /// </summary>
    public partial class SaveChangesDialogWindow : Window
    {
        /// <summary>
        /// The SaveChangesViewModel comes from the XAML DataContext, so it exists only after
        /// InitializeComponent runs.
        /// </summary>
        private SaveChangesViewModel ViewModel =>
            DataContext as SaveChangesViewModel;

        /// <summary>
        /// Null - was cancelled
        /// True - make changes
        /// False - discard changes
        /// </summary>
        public bool? SaveChanges { get; private set; } = null;


        public SaveChangesDialogWindow(VaultItem item, VaultItemType placeholderType)
        {
            InitializeComponent();

            // Only one of the two is set: a null item means the prompt describes the placeholder
            // type instead.
            if (item != null)
            {
                ViewModel.Item = item;
            }
            else
            {
                ViewModel.PlaceholderType = placeholderType;
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging follows the user's primary button, which button events report as Left even
            // when the system swaps mouse buttons.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Null tells the caller the prompt was cancelled rather than answered Yes or No.
            SaveChanges = null;

            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges = false;

            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges = true;

            Close();
        }
    }
}
