/*
 * Writes the view model's export into ObroRia.csv under the user's Downloads folder, then shows
 * the file in Explorer. The click handler creates Downloads if it is missing, opens the file and
 * passes a StreamWriter to ExportAsync. Explorer opens only when that call reports success. I/O
 * and access errors in either step are reported and logged through the view model and end the
 * export.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.Settings.Export;

namespace ObroRia.App.Pages.Client.Export
{
    /// <summary>
    /// Interaction logic for ExportPage.xaml
    /// </summary>
    public partial class ExportPage
    {
        private ExportViewModel ViewModel => DataContext as ExportViewModel;

        private string DownloadsDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

        private string ExportFilePath => Path.Combine(DownloadsDirectory, "ObroRia.csv");

        public ExportPage()
        {
            InitializeComponent();
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var downloadsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            // If the folder cannot be created, the handler returns before any file is opened.
            if (!Directory.Exists(downloadsPath))
            {
                try
                {
                    Directory.CreateDirectory(downloadsPath);
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    ViewModel.ShowFileCreationError();
                    ViewModel.LogException(exception);
                    return;
                }
            }

            // success stays false if opening the file throws, so Explorer is skipped.
            var success = false;
            var path = ExportFilePath;

            try
            {
                // FileMode.Create overwrites a ObroRia.csv left by an earlier export. The writer
                // and stream close when these blocks end, before Explorer is opened.
                using (var filestream = File.Open(path, FileMode.Create))
                using (var writer = new StreamWriter(filestream))
                {
                    // The await keeps the writer open until the view model finishes writing.
                    success = await ViewModel.ExportAsync(writer);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                ViewModel.ShowFileCreationError();
                ViewModel.LogException(exception);
            }

            if (success)
            {
                OpenExplorer(path);
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the page has no host window, and ?. then does nothing.
            Window.GetWindow(this)?.Close();
        }

        private void OpenExplorer(string path)
        {
            // An empty path returns without launching anything.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                // /select opens the folder with the file highlighted, and the quotes keep a path
                // with spaces as one argument. A Win32Exception from launching is swallowed, and
                // the written file stays in place.
                Process.Start("explorer.exe", $"/select, \"{path}\"");
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
