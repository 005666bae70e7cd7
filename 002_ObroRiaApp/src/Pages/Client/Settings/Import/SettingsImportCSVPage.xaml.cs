/*
 * Takes a CSV file for import, either dropped onto the drop area or picked in an open-file dialog,
 * and passes it to the view model. On success the view model gets the parsed items to show; on
 * failure the page marks the file invalid. Every handler reads and writes state through ViewModel,
 * so InitializeComponent must leave a SettingsImportCSVViewModel as DataContext, because the
 * constructor uses it right away. IsLoading is raised around each import and lowered once it
 * finishes.
 */
using System.Windows;
using ObroRia.Common;
using ObroRia.ViewModels.Client.Settings.Import;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace ObroRia.App.Pages.Client.Settings.Import
{
    public partial class SettingsImportCSVPage : Page
    {
        private SettingsImportCSVViewModel ViewModel
        {
            get
            {
                // Yields null when DataContext is any other type, and no caller checks for null.
                return DataContext as SettingsImportCSVViewModel;
            }
        }

        public SettingsImportCSVPage( bool showSkipMessage )
        {
            InitializeComponent();

            // Enable importing the file from the start
            ViewModel.IsLoading = false;
            ViewModel.ShowSkipMessage = showSkipMessage;
        }

        private void BearPawAnimatedIn( object sender, EventArgs e )
        {
            // Replaces any existing transform with a fixed offset of 351 by 353, the two sums
            // shown.
            BearPaw.RenderTransform = new TranslateTransform( 10.5 + 340.5, 10.5 + 342.5 );
        }

        private void CSVIconAnimatedIn( object sender, EventArgs e )
        {
            Storyboard animateBackgroundIn = (Storyboard)FindResource( "CSVIconBackgroundAnimateIn" );
            // FindResource throws when the key is missing, so the null-conditional only covers a
            // resource whose value is null.
            animateBackgroundIn?.Begin();
        }

        /// <summary>
        /// Parameterless form needed by XAML; it shows the skip message by default.
        /// </summary>
        public SettingsImportCSVPage() : this( true )
        {
        }

        private async void CSVDropArea_Drop( object sender, DragEventArgs e )
        {
            // Set before the format check so that every drop, even one with no files, passes
            // through the reset at the end.
            ViewModel.IsLoading = true;

            if (e.Data.GetDataPresent( DataFormats.FileDrop ))
            {
                string[] paths = e.Data.GetData( DataFormats.FileDrop ) as string[];

                // An empty or non-array payload does nothing: no import runs and the invalid-file
                // state stays as it was.
                if (paths != null && paths.Any())
                {
                    var result = await ViewModel.FilesDropped( paths );
                    if (result.IsSuccess)
                    {
                        ViewModel.ShowAddItems( result.Value );
                    }
                    else
                    {
                        ViewModel.IsInvalidFile = true;
                    }
                }
            }

            // Runs after the await on the UI thread, clearing the flag for both the success and
            // the failure branch.
            ViewModel.IsLoading = false;
        }

        protected async void BrowseForCSV_OnMouseDown( object sender, RoutedEventArgs e )
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Comma Separated Value (*.csv)|*.csv|All Files (*.*)|*.*",
            };

            // ShowDialog returns a nullable bool; comparing to true treats both cancel and null as
            // no selection, so loading is never shown for a cancelled dialog.
            if (dialog.ShowDialog() == true)
            {
                ViewModel.IsLoading = true;
                var result = await ViewModel.ImportCSVWithDelay( dialog.FileName );
                if (result.IsSuccess)
                {
                    ViewModel.ShowAddItems( result.Value );
                }
                else
                {
                    ViewModel.IsInvalidFile = true;
                }
                ViewModel.IsLoading = false;
            }
        }

        private void CSVDropArea_PreviewDrag( object sender, DragEventArgs e )
        {
            // Flips the flag instead of setting it, so it stays correct only while the events
            // wired here arrive in alternating pairs, such as enter followed by leave.
            ViewModel.IsDraggingOver = !ViewModel.IsDraggingOver;
        }

        private void TryAgain_Click( object sender, RoutedEventArgs e )
        {
            ViewModel.TryAgain();
        }

        private void HowToExport_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // Opens the help link through the shell; the Win32Exception raised when nothing
                // can open it is swallowed.
                System.Diagnostics.Process.Start( ViewModel.HelpLink );
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Failing to open the help link doesn't need to be displayed to the client
            }
        }
    }
}
