/*
 * Keeps the state of an update banner in step with the auto-update service and with messenger
 * requests. Status changes from the service, subscribed on load, set one status flag and the
 * banner text, and may show the banner or start a timer that hides it again. Messenger messages,
 * registered once in the constructor, start a manual check, show release notes, or show an
 * arbitrary error in the same banner. A manual check marks the banner as user-requested, so
 * intermediate statuses such as checking or downloading become visible; without one, only Ready,
 * the follow-up notes message and error messages show the banner. The dismiss timer is a delayed
 * task tied to a cancellation source that is cancelled whenever a newer status or a manual close
 * arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Models.Client;
using ObroRia.Models.Network;
using ObroRia.ViewModels.Resources;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;

namespace ObroRia.ViewModels.Shared
{
    public class UpdateBannerViewModelBase : ObroRiaViewModel
    {
        /// <summary>
        /// An up-to-date result disappears after 2 seconds; errors stay for 5 seconds.
        /// </summary>
        private readonly TimeSpan DISMISS_UPDATE_ERROR_TIME = TimeSpan.FromSeconds(5);
        private readonly TimeSpan DISMISS_UPTODATE_TIME = TimeSpan.FromSeconds(2);
        
        /// <summary>
        /// Source for the running dismiss delay; it is null when no dismiss is pending.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isUpdateReady;
        private bool _isUpdateChecking;
        private bool _isUpdateDownloading;
        private bool _isUpdateUpToDate;
        private bool _isUpdateError;
        private bool _isUpdateBannerVisible;
        private bool _isUpdateNotesVisible;
        private bool _isUpdateNotesAvailable;
        private string _updateNotes;
        private string _updateMessage;
        private string _previousUpdateMessage;
        private RelayCommand _toggleUpdateNotes;
        private RelayCommand _closeUpdateBanner;
        private RelayCommand _restartAndUpdateClient;
        private RelayCommand _openUpdateNotes;

        private IAutoUpdateService AutoUpdateService { get; set; }

        /// <summary>
        /// True while the current check was asked for through CheckForUpdateMessage; it decides
        /// whether status changes force the banner to show.
        /// </summary>
        private bool IsManualUpdateCheck { get; set; }

        /// <summary>
        /// Compared with CheckForUpdateMessage.Requester so that only the window that asked reacts.
        /// </summary>
        protected WindowType Type { get; set; }

        public bool IsUpdateReady
        {
            get => _isUpdateReady;
            set
            {
                if (value != _isUpdateReady)
                {
                    _isUpdateReady = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateChecking
        {
            get => _isUpdateChecking;
            set
            {
                if (value != _isUpdateChecking)
                {
                    _isUpdateChecking = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateDownloading
        {
            get => _isUpdateDownloading;
            set
            {
                if (value != _isUpdateDownloading)
                {
                    _isUpdateDownloading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateUpToDate
        {
            get => _isUpdateUpToDate;
            set
            {
                if (value != _isUpdateUpToDate)
                {
                    _isUpdateUpToDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateError
        {
            get => _isUpdateError;
            set
            {
                if (value != _isUpdateError)
                {
                    _isUpdateError = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateBannerVisible
        {
            get => _isUpdateBannerVisible;
            set
            {
                if (value != _isUpdateBannerVisible)
                {
                    // Hiding the banner ends the manual-check mode, so later automatic status
                    // changes do not show it again until the next request.
                    if (!value)
                    {
                        IsManualUpdateCheck = false;
                    }

                    _isUpdateBannerVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateNotesVisible
        {
            get => _isUpdateNotesVisible;
            set
            {
                if (value != _isUpdateNotesVisible)
                {
                    _isUpdateNotesVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsUpdateNotesAvailable
        {
            get => _isUpdateNotesAvailable;
            set
            {
                if (value != _isUpdateNotesAvailable)
                {
                    _isUpdateNotesAvailable = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string UpdateNotes
        {
            get => _updateNotes;
            set
            {
                if (value != _updateNotes)
                {
                    _updateNotes = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string UpdateMessage
        {
            get => _updateMessage;
            set
            {
                if (value != _updateMessage)
                {
                    // The outgoing text is kept before it is replaced; for example, going from the
                    // checking text to the up-to-date text leaves the checking text in
                    // PreviousUpdateMessage.
                    PreviousUpdateMessage = _updateMessage;
                    _updateMessage = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string PreviousUpdateMessage
        {
            get => _previousUpdateMessage;
            set
            {
                if (value != _previousUpdateMessage)
                {
                    _previousUpdateMessage = value;
                    RaisePropertyChanged();
                }
            }
        }

        public RelayCommand ToggleUpdatedNotes => _toggleUpdateNotes ?? (_toggleUpdateNotes = new RelayCommand(() =>
        {
            IsUpdateNotesVisible = !IsUpdateNotesVisible;
        }));

        public RelayCommand CloseUpdateBanner => _closeUpdateBanner ?? (_closeUpdateBanner = new RelayCommand(() =>
        {
            // The pending dismiss is cancelled first so that its delayed close does not run after
            // the user has closed the banner.
            StopDismissTimer();
            CloseBanner();
        }));

        public RelayCommand RestartAndUpdateClient => _restartAndUpdateClient ?? (_restartAndUpdateClient = new RelayCommand(() =>
        {
            // The restart and the notes display are handled elsewhere; these commands only send
            // the request messages.
            Messenger.Default.Send(new UpdateClientMessage());
        }));

        public RelayCommand OpenUpdateNotes => _openUpdateNotes ?? (_openUpdateNotes = new RelayCommand(() =>
        {
            Messenger.Default.Send(new ShowUpdateNotesMessage());
        }));

        public UpdateBannerViewModelBase(IAutoUpdateService autoUpdateService)
        {
            AutoUpdateService = autoUpdateService;

            // Registered here rather than on load, so these messages are handled even while the
            // view is unloaded.
            Messenger.Default.Register<ShowUpdateNotesFollowupMessage>(this, HandleShowUpdateNoteFollowupMessage);
            Messenger.Default.Register<CheckForUpdateMessage>(this, HandleCheckForUpdateMessage);
            Messenger.Default.Register<ShowErrorBannerMessage>(this, HandleShowErrorBannerMessage);

            // A status of Ready at construction is replayed through the status handler, so the
            // banner shows without waiting for another change event.
            if (AutoUpdateService.Status.Equals(UpdateStatus.Ready)) 
            {
                AutoUpdateService_StatusChange(null, new UpdateStatusChangedEventArgs(AutoUpdateService.Status));
            }
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            AutoUpdateService.UpdateStatusChanged += AutoUpdateService_StatusChange;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            AutoUpdateService.UpdateStatusChanged -= AutoUpdateService_StatusChange;
        }

        protected void StopDismissTimer()
        {
            // The pending delay is cancelled before disposal, so its continuation sees IsCanceled
            // and does not close the banner.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        protected void StartDismissTimer(TimeSpan duration)
        {
            // A new source is created on every call; ResetDismissTimer stops the previous one
            // first, so only one close stays pending.
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Delay(duration, _cancellationTokenSource.Token).ContinueWith(t =>
            {
                // Closes the banner only when the full duration passed without cancellation.
                if (!t.IsCanceled)
                {
                    CloseBanner();
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                }
            });
        }

        protected void ResetDismissTimer(TimeSpan duration)
        {
            StopDismissTimer();
            StartDismissTimer(duration);
        }

        protected void CloseBanner()
        {
            IsUpdateBannerVisible = false;
            IsUpdateNotesVisible = false;
        }

        private void AutoUpdateService_StatusChange(object sender, UpdateStatusChangedEventArgs e)
        {
            // Each new status cancels any pending close from an earlier status; for example, an
            // up-to-date result followed by a download does not hide the download banner after 2
            // seconds.
            StopDismissTimer();
            SetUpdateStatus(e.Status);

            if (IsManualUpdateCheck)
            {
                // Only a user-requested check shows the banner for every status; Ready shows it
                // regardless below.
                IsUpdateBannerVisible = true;
            }

            switch (e.Status)
            {
                case UpdateStatus.UpToDate:
                    UpdateMessage = Strings.UpToDate;
                    // The up-to-date and error results close themselves after their delay; the
                    // downloading and checking texts stay until the next status arrives.
                    ResetDismissTimer(DISMISS_UPTODATE_TIME);
                    break;

                case UpdateStatus.Error:
                    UpdateMessage = Strings.UpdateError;
                    ResetDismissTimer(DISMISS_UPDATE_ERROR_TIME);
                    break;

                case UpdateStatus.Downloading:
                    UpdateMessage = Strings.UpdateDownloading;
                    break;

                case UpdateStatus.Checking:
                    UpdateMessage = Strings.UpdateChecking;
                    break;

                case UpdateStatus.Ready:
                    UpdateMessage = Strings.UpdateReady;
                    IsUpdateBannerVisible = true;
                    // Release notes are read only once an update is ready.
                    UpdateReady();
                    break;
            }
        }

        private void UpdateReady()
        {
            UpdateNotes = AutoUpdateService.ReleaseNotes;
            // Notes count as available only when the text is neither null nor empty.
            IsUpdateNotesAvailable = !string.IsNullOrEmpty(AutoUpdateService.ReleaseNotes);
        }

        private void SetUpdateStatus(UpdateStatus status)
        {
            // Each flag is true only for its own status, so at most one of the five is set at a
            // time.
            IsUpdateDownloading = status == UpdateStatus.Downloading;
            IsUpdateChecking = status == UpdateStatus.Checking;
            IsUpdateReady = status == UpdateStatus.Ready;
            IsUpdateUpToDate = status == UpdateStatus.UpToDate;
            IsUpdateError = status == UpdateStatus.Error;
        }

        private void HandleShowUpdateNoteFollowupMessage(ShowUpdateNotesFollowupMessage m)
        {
            IsUpdateBannerVisible = true;
            IsUpdateNotesVisible = true;
        }

        private void HandleCheckForUpdateMessage(CheckForUpdateMessage m)
        {
            // Check requests from other windows are ignored here and leave this banner unchanged.
            if (m.Requester != Type)
            {
                return;
            }

            IsManualUpdateCheck = true;
            IsUpdateBannerVisible = true;
            IsUpdateNotesVisible = false;
            // Notes from an earlier ready update are hidden while the new check runs.
            IsUpdateNotesAvailable = false;

            // The check runs on a pool thread so the message sender is not blocked; its results
            // come back through the status-changed event.
            Task.Run(async () =>
            {
                await AutoUpdateService.CheckForUpdateAsync();
            });
        }

        private void HandleShowErrorBannerMessage(ShowErrorBannerMessage m)
        {
            // An external error reuses the error styling of the update banner and its 5-second
            // dismiss.
            SetUpdateStatus(UpdateStatus.Error);

            IsUpdateNotesAvailable = false;
            UpdateMessage = m.ErrorMessage;
            ResetDismissTimer(DISMISS_UPDATE_ERROR_TIME); 
            IsUpdateBannerVisible = true;
        }
    }
}
