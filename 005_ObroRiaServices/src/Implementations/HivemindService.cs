/*
 * Sends usage analytics events through the API client, each stamped with the OS version, the app
 * version and, for stage views, the device name, all read once at construction. Two pieces of
 * state shape later calls: an onboarding flag set by the Start and Finish onboarding methods,
 * which the one-argument TrackStageViewedAsync needs, and a receive-device-key flow. That flow
 * runs StartReceiveDeviceKey, then any number of stage start/finish pairs or directly tracked
 * stages, then FinishReceiveDeviceKeyAsync to send it or CancelReceiveDeviceKey to drop it.
 */
using System;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models.Hivemind;
using ObroRia.Models.Hivemind.Events;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    public class HivemindService : IHivemindService
    {
        private IApiClientService ApiClientService { get; }
        private IAppConfiguration AppConfig { get; }
        private ILoggerService Logger { get; }

        // Same across all events
        private string PlatformVersion { get; }
        private string ClientVersion { get; }
        private string DeviceName { get; }

        private HivemindMultiStageEvent ReceiveDeviceKeyEvent { get; set; }
        /// <summary>
        /// Name and UTC start time of the open stage; null when no stage is open.
        /// </summary>
        private Tuple<string, DateTime> CurrentReceiveDeviceKeyStage { get; set; }

        /// <summary>
        /// Null outside onboarding, true for a new account and false for an existing one; IsLogin
        /// is its negation and is null whenever this is.
        /// </summary>
        public bool? IsNewAccount { get; private set; }
        public bool? IsLogin => IsNewAccount is null ? null : !IsNewAccount;

        public HivemindService(IApiClientService apiClientService, IAppConfiguration appConfiguration, ILoggerService logger)
        {
            ApiClientService = apiClientService;
            AppConfig = appConfiguration;
            Logger = logger;

            // Read once here, so every event from this instance carries these values.
            PlatformVersion = AppConfig.OSVersionNumber;
            ClientVersion = AppConfig.AppVersion.ToString();
            DeviceName = AppConfig.DeviceName;
            IsNewAccount = null;
        }

        private void Log(string m, object o = null)
        {
        }

        public async Task<Result> TrackAchievementEarnedAsync(string achievementId)
        {
            var hivemindEvent = new HivemindAchievementEarnedEvent(achievementId, PlatformVersion, ClientType.App, ClientVersion);

            Log("trackAchievementEarned", hivemindEvent);

            return await ApiClientService.SendHivemindEventAsync(hivemindEvent);
        }

        public async Task<Result> TrackDeviceAddedAsync(string clientType)
        {
            var hivemindEvent = new HivemindDeviceAddedEvent(PlatformVersion, clientType, ClientVersion);

            Log("trackDeviceAdded", hivemindEvent);

            return await ApiClientService.SendHivemindEventAsync(hivemindEvent);
        }

        public async Task<Result> TrackFeatureUsedAsync(string feature, string clientType)
        {
            var hivemindEvent = new HivemindFeatureUsedEvent(feature, PlatformVersion, clientType, ClientVersion);

            Log("trackFeatureUsed", hivemindEvent);

            return await ApiClientService.SendHivemindEventAsync(hivemindEvent);
        }

        public async Task<Result> TrackVaultSnapshotAsync(int logins, int creditCards, int notes)
        {
            var hivemindEvent =
                new HivemindVaultSnapshotEvent(PlatformVersion, ClientType.App, ClientVersion, logins, creditCards, notes);

            Log("trackVaultSnapshot", hivemindEvent);

            return await ApiClientService.SendHivemindEventAsync(hivemindEvent);
        }

        public async Task<Result> TrackStageViewedAsync(string stage, bool? isNewAccount, bool? isLogin)
        {
            var hivemindEvent =
                new HivemindStageViewedEvent(
                    stage, DeviceName, isNewAccount, isLogin, PlatformVersion, ClientType.App, ClientVersion);

            return await ApiClientService.SendHivemindEventAsync(hivemindEvent);
        }

        public async Task<Result> TrackStageViewedAsync(string stage)
        {
            // Fails with BadDataFormat and sends nothing before a Start...Onboarding call or after
            // FinishOnboarding.
            if (IsNewAccount is null)
            {
                return Result.Failure(ErrorType.BadDataFormat);
            }

            return await TrackStageViewedAsync(stage, IsNewAccount, IsLogin);
        }

        public void StartNewAccountOnboarding()
        {
            IsNewAccount = true;
        }

        public void StartExistingAccountOnboarding()
        {
            IsNewAccount = false;
        }

        public void FinishOnboarding()
        {
            IsNewAccount = null;
        }

        public bool IsReceiveDeviceKeyStarted()
        {
            return !(ReceiveDeviceKeyEvent is null);
        }

        public void StartReceiveDeviceKey()
        {
            Log("start receive ndk");
            // Replaces any flow already in progress, dropping its recorded stages without sending
            // them.
            ReceiveDeviceKeyEvent = new HivemindMultiStageEvent(EventType.ReceiveDeviceKey, PlatformVersion, ClientType.App, ClientVersion);
        }

        public void StartReceiveDeviceKeyStage(string stage)
        {
            Log($"start receive ndk stage {stage}");
            // Opening a stage while another is open overwrites it, so the earlier stage is never
            // recorded.
            CurrentReceiveDeviceKeyStage = new Tuple<string, DateTime>(stage, DateTime.UtcNow);
        }

        public Result FinishCurrentReceiveDeviceKeyStage(string status)
        {
            // Needs both a started flow and an open stage; the stage is cleared once finished, so
            // finishing it again fails.
            if (CurrentReceiveDeviceKeyStage is null || ReceiveDeviceKeyEvent is null)
            {
                return Result.Failure(ErrorType.BadDataFormat);
            }

            Log($"finish receive ndk stage {CurrentReceiveDeviceKeyStage.Item1} status {status}");
            // The stage's duration runs from its recorded start to now, both in UTC.
            ReceiveDeviceKeyEvent.AddEvent(CurrentReceiveDeviceKeyStage.Item2, DateTime.UtcNow, CurrentReceiveDeviceKeyStage.Item1, status);
            CurrentReceiveDeviceKeyStage = null;
            return Result.Success();
        }

        public void TrackReceiveDeviceKeyStage(DateTime startTimestamp, DateTime endTimestamp, string stage, string status)
        {
            // Ignored when no flow has been started.
            ReceiveDeviceKeyEvent?.AddEvent(startTimestamp, endTimestamp, stage, status);
        }

        public async Task<Result> FinishReceiveDeviceKeyAsync()
        {
            if (ReceiveDeviceKeyEvent is null)
            {
                return Result.Failure(ErrorType.BadDataFormat);
            }

            Log("finish receive ndk", ReceiveDeviceKeyEvent);
            // The send is started before the flow's state is reset and awaited only afterwards, so
            // a new flow can begin while this one is in flight.
            var request = ApiClientService.SendHivemindEventAsync(ReceiveDeviceKeyEvent);
            ReceiveDeviceKeyEvent.ClearEvents();
            ReceiveDeviceKeyEvent = null;
            CurrentReceiveDeviceKeyStage = null;

            return await request;
        }

        public void CancelReceiveDeviceKey()
        {
            // Works whether or not a flow was started; any open stage is dropped too.
            Log("cancel receive ndk");
            ReceiveDeviceKeyEvent?.ClearEvents();
            ReceiveDeviceKeyEvent = null;
            CurrentReceiveDeviceKeyStage = null;
        }

        public void FinishOnboardingStage(DateTime startTimestamp, DateTime endTimestamp, string stage, string status)
        {
            // Sent on its own, like a device-key flow with a single stage; the caller does not
            // wait for it.
            var stageEvent = new HivemindMultiStageEvent(EventType.StageViewed, PlatformVersion, ClientType.App, ClientVersion);
            // A separate StageViewed event, so the device-key flow is left untouched; the result
            // of the send is discarded.
            stageEvent.AddEvent(startTimestamp, endTimestamp, stage, status);
            Task.Run(async () => await ApiClientService.SendHivemindEventAsync(stageEvent));
        }
    }
}
