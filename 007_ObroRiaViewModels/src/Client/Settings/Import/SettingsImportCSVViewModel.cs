/*
 * Backs the screen that loads a CSV file, either dropped onto it or passed by path, and turns it
 * into import items. The view model extends the shared import view model and reuses its services
 * and flags. A drop picks the first file with a .csv extension. The parse runs on a background
 * thread, and the call is padded so it lasts at least a minimum time. A successful list is sent to
 * a fresh import screen through navigation. TryAgain clears the invalid-file state so another file
 * can be offered.
 */
using GalaSoft.MvvmLight.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using ObroRia.Models.Import;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Events;
using ObroRia.Common;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ObroRia.ViewModels.Client.Settings.Import
{
    public class SettingsImportCSVViewModel : SettingsImportViewModel
    {
        #region Properties

        private bool _isDraggingOver;

        public string HelpLink => "https://help.example/hc/en-us/articles/360007125851";

        public bool IsDraggingOver
        {
            get => _isDraggingOver;
            set
            {
                if (value == _isDraggingOver) return;
                _isDraggingOver = value;
                RaisePropertyChanged(nameof(IsDraggingOver));
            }
        }

        /// <summary>
        /// Minimum length in milliseconds of a CSV load as seen by the caller; ImportCSVWithDelay
        /// waits out whatever is left of it.
        /// </summary>
        public int MIN_CSV_LOADING_DELAY = 1000;

        #endregion

        #region Constructor
        public SettingsImportCSVViewModel(INavigationService navigationService,
            IImportService importService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IAchievementService achievementService,
            IHivemindService hivemindService,
            ICreditCardService creditCardService)
            : base(navigationService, importService, vaultService, vaultItemService, achievementService, creditCardService, hivemindService)
        {
        }

        #endregion


        #region Methods

        /// <summary>
        /// Files are matched by extension with a case-insensitive comparison, so "data.CSV" counts.
        /// If no file matches, the path is null and ImportCSVWithDelay returns an
        /// ImportUnknownFileType failure.
        /// </summary>
        public async Task<Result<List<ImportItem>>> FilesDropped(string[] files)
        {
            string file = files.ToList().FirstOrDefault(f => Path.GetExtension(f).Equals(".csv", StringComparison.CurrentCultureIgnoreCase));
            return await ImportCSVWithDelay(file);
        }

        public async Task<Result<List<ImportItem>>> ImportCSVWithDelay(string csvPath)
        {
            // The stopwatch covers the whole attempt, including the empty-path failure, so a
            // rejected drop still waits out the minimum delay.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            Result<List<ImportItem>> result;
            if(string.IsNullOrEmpty(csvPath))
            {
                result = Result<List<ImportItem>>.Failure(ErrorType.ImportUnknownFileType);
            }
            else
            {
                result = await ImportCSV(csvPath);
            }

            stopwatch.Stop();
            // Example: if the import takes 300 ms, the code waits a further 1000 − 300 = 700 ms.
            // If it takes 1200 ms, it adds no wait.
            if(stopwatch.Elapsed.TotalMilliseconds < MIN_CSV_LOADING_DELAY) //if loading didn't take too long, add a delay.
            {
                await Task.Delay(MIN_CSV_LOADING_DELAY - (int)stopwatch.Elapsed.TotalMilliseconds);
            }


            return result;
        }

        private async Task<Result<List<ImportItem>>> ImportCSV(string csvPath)
        {
            // Parsing runs on a pool thread so the UI thread stays free while the file is read.
            return await Task.Run(() =>
            {
                var result = ImportService.ImportCsv(csvPath);
                // A parse that succeeds but yields zero items is reported with the same
                // ImportUnknownFileType error as a failed parse, so callers see one error for both
                // cases.
                if(!result.IsSuccess || result.Value.Count == 0)
                {
                    return Result<List<ImportItem>>.Failure(ErrorType.ImportUnknownFileType);
                }
                return result;
            });
        }

        /// <summary>
        /// Navigates to a new import screen and hands over the parsed items. That screen's
        /// OnNavigatedTo adds them to its list, and the ShowSkipMessage flag carries the
        /// onboarding-versus-settings mode forward.
        /// </summary>
        public void ShowAddItems(List<ImportItem> importItems)
        {
            IsDraggingOver = false;
            Navigate<SettingsImportViewModel>(new ImportFlowEventArgs(ShowSkipMessage, importItems));
        }
        public void TryAgain()
        {
            // Clearing IsInvalidFile also raises AllowCSVImports, which re-enables CSV input if
            // loading is not in progress.
            IsInvalidFile = false;
            IsDraggingOver = false;
        }

        #endregion

        #region RelayCommands

        protected override void ExecuteBackCommand()
        {
            NavigateBack();
        }
        #endregion
    }
}
