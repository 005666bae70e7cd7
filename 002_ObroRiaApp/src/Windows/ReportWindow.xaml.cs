/*
 * Shows a report form. The constructor sets the notes right after InitializeComponent, so the view
 * model must come from the XAML. The details are passed only once the content has first rendered.
 * Sending runs the send command and closes the window at once.
 */
using System.Windows;
using System.Windows.Input;
using ObroRia.ViewModels.Report;


namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Null when DataContext is not a ReportWindowViewModel.
        /// </summary>
        public ReportWindowViewModel ViewModel => DataContext as ReportWindowViewModel;
        public ReportWindow(string details, string notes)
        {
            InitializeComponent();
            ViewModel.Notes = notes;
            ContentRendered += (s, e) =>
            {
                ViewModel.ContentRendered(details);
            };
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Send_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SendReportCommand.Execute(null);
            // The window closes right after the command runs, whatever the command does.
            Close();
        }
    }
}
