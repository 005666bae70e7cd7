using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    /// <summary>
    /// The extension popup window: each time it appears it shows the unlock page or the home page
    /// for the current query; when it is put away the query is forgotten.
    /// </summary>
    public class MainWindowViewModel : NavigationViewModel
    {
        private string _query;
        private RelayCommand<string> _onAppearCommand;
        private RelayCommand _onDisappearCommand;

        private IVaultService VaultService { get; }

        /// <summary>
        /// The query of the browser page the popup is shown for; the unlock page keeps it too.
        /// </summary>
        public string Query
        {
            get => _query;
            set
            {
                if (value != _query)
                {
                    _query = value;
                    RaisePropertyChanged();
                    MessengerInstance.Send(new SetQueryMessage(value));
                }
            }
        }

        public RelayCommand<string> OnAppearCommand => _onAppearCommand ?? (_onAppearCommand = new RelayCommand<string>(OnAppear));

        public RelayCommand OnDisappearCommand => _onDisappearCommand ?? (_onDisappearCommand = new RelayCommand(() => Query = null));

        /// <summary>
        /// For XAML; showing pages needs the navigation and vault services of the other constructor.
        /// </summary>
        public MainWindowViewModel() : this(null, null, null)
        {
        }

        public MainWindowViewModel(INavigationService navigationService, ISearchService searchService, IVaultService vaultService)
            : base(navigationService)
        {
            VaultService = vaultService;
        }

        private void OnAppear(string query)
        {
            if (query != null)
            {
                Query = query;
            }

            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                Navigate<HomePageViewModel>(Query);
            }
            else
            {
                Navigate<UnlockVaultViewModel>(Query);
            }
        }
    }
}
