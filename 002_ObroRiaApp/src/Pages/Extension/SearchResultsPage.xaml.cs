/*
 * Code-behind for the search results page, built on VLCPlayerPageBase, which plays video into
 * ImageControl. Visibility changes of the no-results grid drive the video: showing the grid plays
 * the view model's face-palm clip, and hiding it stops playback. The info button handler passes
 * the clicked row's item to the view model's detail command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.App.Commands;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Shared;
using ObroRia.App.Pages.Shared;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    /// Interaction logic for SearchResultsPage.xaml
    /// </summary>
    public partial class SearchResultsPage : VLCPlayerPageBase
    {
        protected override Image ImageControlElement => ImageControl;

        private SearchResultsViewModel ViewModel => DataContext as SearchResultsViewModel;

        public SearchResultsPage()
        {
            InitializeComponent();

            NoResultsGrid.IsVisibleChanged += (s, e) =>
            {
                if (ImageControlElement == null)
                {
                    return;
                }
                if (NoResultsGrid.Visibility == Visibility.Visible)
                {
                    PlayVideo(ViewModel.BearFacePalmVideoPath);
                }
                else
                {
                    StopVideo();
                }
            };
        }

        private void InfoButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                var button = e.OriginalSource as Button;
                // The as cast gives null when the row's data context is some other type, and that
                // null is still passed to the command. A missing view model skips the call.
                var vaultItem = button.DataContext as DisplayDataItem<DisplayVaultItem, VaultItem>;
                ViewModel?.ShowDetailCommand.Execute(vaultItem);
            }
        }
    }
}
