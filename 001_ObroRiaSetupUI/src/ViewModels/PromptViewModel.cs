/*
 * Backs a message prompt: MainViewModel sets Message plus up to two button captions and commands,
 * and the view binds to them through property-change notifications. Unset commands read as no-op
 * PromptCommand instances, so a button with no assigned action does nothing when pressed.
 * PromptCommand wraps an Action, reports itself always executable and runs the action on Execute.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Services;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObroRia.Setup.UI.ViewModels
{
    public class PromptViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private string _message;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (value != _message)
                {
                    _message = value;
                    RaisePropertyChanged();
                }
            }
        }

        private PromptCommand _command1;
        public PromptCommand Command1
        {
            get
            {
                // Created on first read and cached. A later assignment replaces it and raises the
                // change, so the bound button picks up the real action.
                return _command1 ?? (_command1 = new PromptCommand(() => { }));
            }
            // The view binds when the prompt is created, before the caller assigns the command.
            set
            {
                _command1 = value;
                RaisePropertyChanged();
            }
        }

        private string _command1Text;
        public string Command1Text
        {
            get
            {
                return _command1Text;
            }
            set
            {
                if (value != _command1Text)
                {
                    _command1Text = value;
                    RaisePropertyChanged();
                }
            }
        }

        private PromptCommand _command2;
        public PromptCommand Command2
        {
            get
            {
                // Same lazy no-op default as Command1.
                return _command2 ?? (_command2 = new PromptCommand(() => { }));
            }
            set
            {
                _command2 = value;
                RaisePropertyChanged();
            }
        }

        private string _command2Text;
        public string Command2Text
        {
            get
            {
                return _command2Text;
            }
            set
            {
                if (value != _command2Text)
                {
                    _command2Text = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same one-second deferred exit as MainViewModel.Exit. A DispatcherTimer on the calling
        /// thread's dispatcher calls Bootstrapper.Exit on its first tick, then stops.
        /// </summary>
        public void Exit(ActionResult result)
        {
            Services.Logger.Log($"Exit: {result}");

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += (s, args) =>
            {
                Bootstrapper.Exit(result);
                dt.Stop();
            };
            dt.Start();
        }

        /// <summary>
        /// ICommand adapter around one Action. The action must not be null, since Execute invokes
        /// it directly.
        /// </summary>
        public class PromptCommand : ICommand
        {
            private readonly Action Action;

            public PromptCommand(Action action)
            {
                Action = action;
            }

            /// <summary>
            /// Always true, so buttons bound to these commands stay enabled.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                Action.Invoke();
            }

            public event EventHandler CanExecuteChanged;
        }
    }
}
