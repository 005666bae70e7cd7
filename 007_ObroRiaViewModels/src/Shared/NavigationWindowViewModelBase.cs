/*
 * Adds an IsActive flag for a window. The flag starts as true and is toggled by two lazily created
 * commands. These members use new to hide any base members with the same names.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;

namespace ObroRia.ViewModels.Shared
{
    public class NavigationWindowViewModelBase : NavigationViewModel
    {
        private RelayCommand _activatedCommand;
        private RelayCommand _deactivatedCommand;
        private bool _isActive = true;
        /// <summary>
        /// Raises change notification only when the value actually changes.
        /// </summary>
        public new bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Created on first access and then reused; executing it marks the window active, and
        /// DeactivatedCommand below does the reverse.
        /// </summary>
        public new RelayCommand ActivatedCommand =>
            _activatedCommand ??
            (_activatedCommand =
                new RelayCommand(() => IsActive = true, false));

        public new RelayCommand DeactivatedCommand =>
            _deactivatedCommand ??
            (_deactivatedCommand =
                new RelayCommand(() => IsActive = false, false));

        public NavigationWindowViewModelBase(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
