/*
 * Runs the CSV export into a writer supplied by the view and reports progress and errors through
 * bindable properties. ExportAsync clears any earlier error and sets IsExporting while
 * IExportService.ExportCSV runs in the background. Afterwards it either moves to
 * ExportSuccessViewModel or raises HasError. When the view cannot create the output file itself,
 * it calls ShowFileCreationError and can pass the exception to LogException.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Shared;
using ObroRia.Services.Interfaces;
using ObroRia.Models.Settings;
using ObroRia.ViewModels.Resources;
using System.IO;
using ObroRia.Common;
using ErrorStrings = ObroRia.ViewModels.Resources.ErrorStrings;

namespace ObroRia.ViewModels.Client.Settings.Export
{
    public class ExportViewModel : NavigationViewModel
    {
        private bool _isExporting;
        private bool _hasError;
        private string _validationSummary;

        private IExportService ExportService { get; }
        private ILoggerService LoggerService { get; }

        public bool IsExporting { get => _isExporting; private set {
                if(_isExporting != value)
                {
                    _isExporting = value;
                    RaisePropertyChanged(nameof(IsExporting));
                }
            } }

        public bool HasError { get => _hasError;
            private set
            {
                if(_hasError != value)
                {
                    _hasError = value;
                    RaisePropertyChanged(nameof(HasError));
                }
            }
        }

        public string ValidationSummary { get => _validationSummary;
            private set
            {
                if(_validationSummary != value)
                {
                    _validationSummary = value;
                    RaisePropertyChanged(nameof(ValidationSummary));
                }
            }
        }

        public ExportViewModel(INavigationService navigationService, IExportService exportService, ILoggerService loggerService) : base(navigationService)
        {
            ExportService = exportService;
            // The generic message is set up front, so a failed export shows it unless the
            // file-error path has replaced it.
            ValidationSummary = ErrorStrings.ExportGenericError;
            LoggerService = loggerService;
        }

        public async Task<bool> ExportAsync(TextWriter writer)
        {
            ResetErrorMessage();

            IsExporting = true;
            // Task.Run moves ExportCSV off the calling thread while IsExporting is true.
            var result = await Task.Run(() => ExportService.ExportCSV(writer));
            IsExporting = false;

            if(result.IsSuccess)
            {
                Navigate<ExportSuccessViewModel>();
            }
            else
            {
                HasError = true;
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// The generic text is restored as well, because ShowFileCreationError may have replaced it
        /// with the file error on an earlier attempt.
        /// </summary>
        private void ResetErrorMessage()
        {
            HasError = false;            
            ValidationSummary = ErrorStrings.ExportGenericError;
        }

        public void ShowFileCreationError()
        {
            // The message is set before HasError so the view already has the file-specific text
            // when the error becomes visible.
            ValidationSummary = ErrorStrings.ExportFileError;
            HasError = true;
        }

        public void LogException(Exception e)
        {
            LoggerService.Log(e);
        }
    }
}
