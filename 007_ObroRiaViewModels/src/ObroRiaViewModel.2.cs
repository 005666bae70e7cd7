/*
 * Base view model that wraps a navigation service and dispatch back to the thread it was built on.
 * The constructor stores the synchronization context current at construction, so instances built
 * on the UI thread can later marshal work to it. Navigate and NavigateBack call the service first,
 * then the OnNavigatedFrom hook.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Views;
using ObroRia.Services;
using System;
using System.Threading;

namespace ObroRia.ViewModels
{
    public abstract class ObroRiaViewModel: ViewModelBase
    {
        protected INavigationService NavigationService { get; private set; }

        protected SynchronizationContext MainThread { get; private set; }

        public ObroRiaViewModel(INavigationService navigationService)
        {
            MainThread = SynchronizationContext.Current;

            NavigationService = navigationService;
        }

        protected void Navigate<T>(object parameter = null)
        {
            // The navigation key is the full name of T, including its namespace.
            NavigationService.NavigateTo(typeof(T).FullName, parameter);

            OnNavigatedFrom();
        }

        protected void NavigateBack()
        {
            NavigationService.GoBack();

            OnNavigatedFrom();
        }

        public void OnNavigatedTo(INavigationService navigationService, object param)
        {
            // Replacing the stored service means later Navigate and NavigateBack calls go through
            // the one passed here.
            NavigationService = navigationService;
            OnNavigatedTo(param);
        }

        protected virtual void OnNavigatedTo(object param)
        {

        }

        protected virtual void OnNavigatedFrom()
        {
        }

        protected void RunOnMainThread(Action action)
        {
            // Running inline when already on the captured context avoids a blocking Send to the
            // caller's own thread.
            if (SynchronizationContext.Current == MainThread)
            {
                action();
            }
            else
            {
                // Send blocks the calling thread until the action has finished on the captured
                // context.
                MainThread.Send(obj => action(), null);
            }
        }
    }
}
