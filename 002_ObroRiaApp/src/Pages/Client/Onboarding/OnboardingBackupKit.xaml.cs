/*
 * Walks the user through saving a backup kit across three panels: print the PDF, write it down by
 * hand, and confirm it was saved, with a named storyboard for each move between them. Each button
 * first tells the view model which step is starting or being left, then runs the animation. The
 * fromSettings constructor switches the page to a revisit mode: the skip button is hidden, and the
 * final confirm buttons close the hosting window instead of executing the view model's commands.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.App.Windows;

namespace ObroRia.App.Pages.Client.Onboarding
{
    public partial class OnboardingBackupKit : Page
    {
        private OnboardingBackupKitViewModel ViewModel => DataContext as OnboardingBackupKitViewModel;
        /// <summary>
        /// Set only by the parameterised constructor; the parameterless one leaves it false, giving
        /// onboarding behaviour.
        /// </summary>
        private bool FromSettings { get; set; }

        public OnboardingBackupKit()
        {
            InitializeComponent();
        }

        public OnboardingBackupKit(bool fromSettings) : this()
        {
            FromSettings = fromSettings;

            if(FromSettings)
            {
                SkipButton.Visibility = Visibility.Collapsed;   
            }
        }

        /**************************************************
         * Handlers. 
         **************************************************/
        private void Page_Loaded(object sender,
                                 RoutedEventArgs e)
        {
            ViewModel.StartBackupKit();
        }

        private void OpenAndPrintPDF_Click(object sender,
                                           RoutedEventArgs e)
        {
            // A fixed file name, so every click reuses the same path in the temp folder, while the
            // barcode image gets a fresh random name each time.
            var destinationPath = Path.GetTempPath() + "/backup_kit.pdf";
            var barcodePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // If this call or the open throws IOException, the rest of the try is skipped and
                // the barcode file stays; the view model still moves to the print step below
                // either way.
                ViewModel.GenerateBackupKit(destinationPath, barcodePath);
                Process.Start(destinationPath);
                File.Delete(barcodePath);
            }
            catch (IOException)
            {
                //Do nothing, the file is still open. 
            }

            // Runs after the try in every case, so the confirm panel appears even when the PDF
            // could not be generated or opened.
            ViewModel.StartPrintKit();
            ShowStoryboard("FromPrintToConfirmBackupKitSavedTransitionAnimation");
        }

        private void WriteItDownFromPrintPDF_Click(object sender,
                                                   RoutedEventArgs e)
        {
            ViewModel.StartWriteKit();
            ShowStoryboard("FromPrintToWriteDownBackupKitTransitionAnimation");
        }

        private void PrintPDFFromWriteItDown_Click(object sender,
                                                   RoutedEventArgs e)
        {
            ViewModel.WriteBack();
            ShowStoryboard("FromWriteDownToPrintBackupKitTransitionAnimation");
        }

        private void WriteItDownFromConfirm_Click(object sender, 
                                                  RoutedEventArgs e)
        {
            ViewModel.StartWriteKit();
            ShowStoryboard("FromConfirmToWriteDownBackupKitTransitionAnimation");
        }

        private void PrintPDFFromConfirm_Click(object sender, 
                                               RoutedEventArgs e)
        {
            ViewModel.PrintBack();
            ShowStoryboard("FromConfirmToPrintBackupKitTransitionAnimation");
        }

        /**************************************************
         * Private methods. 
         **************************************************/
        private void ShowStoryboard(string resourceName)
        {
            if(TryFindResource(resourceName) is Storyboard storyboard)
            {
                storyboard.Begin();
            }
        }

        /// <summary>
        /// GetWindow returns null when the page is not hosted in a window, and the null-conditional
        /// then does nothing.
        /// </summary>
        private void Close()
        {
            Window.GetWindow(this)?.Close();
        }

        private void ConfirmWrittenDownButton_Click(object sender,
                                                    RoutedEventArgs e)
        {
            // From settings the hosting window simply closes; otherwise the view model's command
            // runs with a null parameter.
            if (FromSettings)
            {
                Close();
            }
            else
            {
                ViewModel.WrittenDownCommand.Execute(null);
            }   
        }

        private void PdfSavedButton_Click(object sender,
                                          RoutedEventArgs e)
        {
            if (FromSettings)
            {
                Close();
            }
            else
            {
                ViewModel.PdfSavedCommand.Execute(null);
            }
        }
        
    }
}
