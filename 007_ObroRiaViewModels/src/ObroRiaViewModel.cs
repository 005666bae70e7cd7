/*
 * Base view model that records the SynchronizationContext current at construction and lets
 * subclasses run actions on it. It also exposes lazily created load and unload commands whose
 * actions call overridable empty hooks.
 */
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ObroRia.ViewModels
{
    public abstract class ObroRiaViewModel : ViewModelBase
    {
        protected SynchronizationContext MainThread { get; private set; }

        private RelayCommand _loadCommand;
        public RelayCommand LoadCommand
        {
            get { return _loadCommand ?? (_loadCommand = new RelayCommand(ExecuteLoadCommand)); }
        }

        private RelayCommand _unloadCommand;
        public RelayCommand UnloadCommand
        {
            get { return _unloadCommand ?? (_unloadCommand = new RelayCommand(ExecuteUnloadCommand)); }
        }

        public ObroRiaViewModel()
        {
            // The context is captured once here, so an instance must be constructed on the thread
            // whose context later work should run on.
            MainThread = SynchronizationContext.Current;
        }

        protected void RunOnMainThread(System.Action action)
        {
            if (SynchronizationContext.Current == MainThread)
            {
                action();
            }
            else
            {
                // Send blocks the caller until the action has run on the captured context.
                MainThread.Send(obj => action(), null);
            }
        }
        
        protected virtual void ExecuteLoadCommand()
        {

        }

        protected virtual void ExecuteUnloadCommand()
        {
            
        }
    }
}
