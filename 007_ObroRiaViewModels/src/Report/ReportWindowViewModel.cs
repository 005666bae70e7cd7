using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Report
{
    /// <summary>
    /// The report-a-problem window: the user's notes are sent as feedback together with the
    /// details (such as the log) the window was opened with.
    /// </summary>
    public class ReportWindowViewModel : ObroRiaViewModel
    {
        private string _notes;
        private RelayCommand _sendReportCommand;

        private IApiClientService ApiClientService { get; }

        public string Notes
        {
            get => _notes;
            set
            {
                if (value != _notes)
                {
                    _notes = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string Details { get; private set; }

        public RelayCommand SendReportCommand => _sendReportCommand ?? (_sendReportCommand = new RelayCommand(async () => await SendReportAsync()));

        /// <summary>
        /// For XAML; sending needs the API client of the other constructor.
        /// </summary>
        public ReportWindowViewModel() : this(null)
        {
        }

        public ReportWindowViewModel(IApiClientService apiClientService)
        {
            ApiClientService = apiClientService;
        }

        /// <summary>
        /// The details arrive once the window has rendered, since the log may be long.
        /// </summary>
        public void ContentRendered(string details)
        {
            Details = details;
        }

        public Task<Result> SendReportAsync()
        {
            var body = string.IsNullOrEmpty(Details) ? Notes ?? "" : $"{Notes}\n\n{Details}";
            return ApiClientService.SubmitFeedbackAsync(new Feedback(body));
        }
    }
}
