using System;
using System.Threading.Tasks;
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Usage statistics sent to the server: achievements, devices, features, vault snapshots,
    /// onboarding stages and the timed stages of receiving a new device key.
    /// </summary>
    public interface IHivemindService
    {
        /// <summary>Null while no onboarding is in progress.</summary>
        bool? IsNewAccount { get; }

        bool? IsLogin { get; }

        Task<Result> TrackAchievementEarnedAsync(string achievementId);

        Task<Result> TrackDeviceAddedAsync(string clientType);

        Task<Result> TrackFeatureUsedAsync(string feature, string clientType);

        Task<Result> TrackVaultSnapshotAsync(int logins, int creditCards, int notes);

        Task<Result> TrackStageViewedAsync(string stage, bool? isNewAccount, bool? isLogin);

        /// <summary>Fails unless an onboarding was started.</summary>
        Task<Result> TrackStageViewedAsync(string stage);

        void StartNewAccountOnboarding();

        void StartExistingAccountOnboarding();

        void FinishOnboarding();

        bool IsReceiveDeviceKeyStarted();

        void StartReceiveDeviceKey();

        void StartReceiveDeviceKeyStage(string stage);

        Result FinishCurrentReceiveDeviceKeyStage(string status);

        void TrackReceiveDeviceKeyStage(DateTime startTimestamp, DateTime endTimestamp, string stage, string status);

        Task<Result> FinishReceiveDeviceKeyAsync();

        void CancelReceiveDeviceKey();

        /// <summary>
        /// Reports one onboarding stage with its start and end time and how it ended.
        /// </summary>
        void FinishOnboardingStage(DateTime startTimestamp, DateTime endTimestamp, string stage, string status);
    }
}
