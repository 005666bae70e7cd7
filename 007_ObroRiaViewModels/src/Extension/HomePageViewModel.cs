using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    /// <summary>
    /// The extension popup's page after unlock: it fills its two inner frames, the item list for
    /// the page's query and the search results, and runs the popup's menu commands.
    /// </summary>
    public class HomePageViewModel : NavigationViewModel
    {
        private RelayCommand _clearSearchCommand;
        private RelayCommand _showPasswordGeneratorCommand;
        private RelayCommand _openObroRiaCommand;
        private RelayCommand _reportBrokenLinkCommand;
        private RelayCommand _lockCommand;

        private INavigationService HomeNavigationService { get; }
        private INavigationService SearchNavigationService { get; }
        private IAccountInfoService AccountInfoService { get; }
        private IVaultService VaultService { get; }

        /// <summary>
        /// The query of the browser page the popup was opened for.
        /// </summary>
        public string Query { get; private set; }

        public string HelpLink => "https://help.product.example";

        public event EventHandler TrialEnded;

        public RelayCommand ClearSearchCommand =>
            _clearSearchCommand ?? (_clearSearchCommand = new RelayCommand(ShowSearchResults));

        public RelayCommand ShowPasswordGeneratorCommand =>
            _showPasswordGeneratorCommand ?? (_showPasswordGeneratorCommand = new RelayCommand(() => Navigate<PasswordGeneratorViewModel>(Query)));

        public RelayCommand OpenObroRiaCommand =>
            _openObroRiaCommand ?? (_openObroRiaCommand = new RelayCommand(() => Messenger.Default.Send(new ShowThickClientMessage())));

        public RelayCommand ReportBrokenLinkCommand =>
            _reportBrokenLinkCommand ?? (_reportBrokenLinkCommand = new RelayCommand(() => Messenger.Default.Send(new ReportBrokenLinkMessage())));

        public RelayCommand LockCommand => _lockCommand ?? (_lockCommand = new RelayCommand(Lock));

        public HomePageViewModel(INavigationService mainNavigationService,
            INavigationService homeNavigationService,
            INavigationService searchNavigationService,
            ISearchService searchService,
            IAccountInfoService accountInfoService,
            IVaultService vaultService) : base(mainNavigationService)
        {
            HomeNavigationService = homeNavigationService;
            SearchNavigationService = searchNavigationService;
            AccountInfoService = accountInfoService;
            VaultService = vaultService;
        }

        protected override void OnNavigatedTo(object param)
        {
            Query = param as string;
        }

        /// <summary>
        /// The inner frames exist only once the page is loaded, so they are filled here.
        /// </summary>
        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            HomeNavigationService.NavigateTo(typeof(MainPageViewModel).FullName, Query);
            ShowSearchResults();

            if (AccountInfoService.ShowTrialEnded)
            {
                TrialEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        public void TrialEndedModalShown()
        {
            AccountInfoService.ShowTrialEnded = false;
        }

        private void ShowSearchResults()
        {
            SearchNavigationService.NavigateTo(typeof(SearchResultsViewModel).FullName, null);
        }

        private void Lock()
        {
            VaultService.LockVault();
            Navigate<UnlockVaultViewModel>(Query);
        }
    }
}
