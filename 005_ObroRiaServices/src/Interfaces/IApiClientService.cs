using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Achievements;
using ObroRia.Models.Encryption;
using ObroRia.Models.Hivemind.Events;
using ObroRia.Models.HostResolver;
using ObroRia.Models.User;
using ObroRia.Models.VaultItems;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// The ObroRia web API: account, login, vault sync, achievements, events and sharing. Every
    /// call returns a Result; transport failures become ApiClientError results.
    /// </summary>
    public interface IApiClientService
    {
        int FeedbackMaxLength { get; }

        int FeedbackLimitedMaxLength { get; }

        Task<Result> CreateAccountAsync(string email, KeyRing keyRing, SrpVerifier srpParameters);

        Task<Result<List<ApiVaultItem>>> GetExportItemsForVault(string vaultUuid, List<string> itemUuids);

        Task<Result<List<Vault>>> GetVaultsAsync();

        Task<Result<(LoginEvidence, string)>> LoginEvidenceAsync(string m1, string deviceId);

        Task<Result<LoginInitResponse>> LoginInitAsync(string email, string a);

        Task<Result> LogoutAsync();

        Task<Result<string>> CheckAuthTokenAsync(string email);

        Task<Result<string>> UpdateCredentialsAsync(string email, KeyRing keyRing, SrpVerifier srpParameters);

        Task<Result> SubmitFeedbackAsync(Feedback feedback);

        Task<Result<KeyRing>> GetKeyRingAsync();

        Task<Result<VaultSyncList>> GetVaultSyncListAsync(Vault vault);

        Task<Result<List<BatchOperationResponse<ApiVaultItem>>>> SendBatchVaultItemRequestAsync<T>(List<BatchOperationRequest<T>> operations);

        BatchOperationRequest<ApiVaultItem> BuildGetVaultItemOperation(string id, string uuid, string vaultUuid);

        BatchOperationRequest<ApiVaultItem> BuildPostVaultItemOperation(string id, ApiVaultItem item);

        BatchOperationRequest<ApiVaultItem> BuildDeleteVaultItemOperation(string id, PendingDelete pendingDelete);

        BatchOperationRequest<Vault> BuildPostVaultOperation(string id, Vault vault);

        Task<Result> RegisterBrowserAsync(string certificateHash);

        Task<Result> AddExceptionAsync(string host, string formType, Dictionary<string, object> exception);

        Task<Result<object>> GetExceptionsAsync();

        Task<Result<object>> GetWeightsAsync();

        Task<Result<string>> GetLoginTokenAsync();

        Task<Result> SendEventAsync(ClientEvent e);

        Task<Result> SendEventUnauthenticatedAsync(ClientEvent e);

        Task<Result> SendHivemindEventAsync(HivemindEvent e);

        Task<Result<List<AchievementUnlock>>> GetAchievementsAsync();

        Task<Result> PostAchievementCompletedAsync(string achievementId);

        Task<Result> PostAchievementSeenAsync(string achievementId);

        /// <summary>-1 when the server has no threshold (204).</summary>
        Task<Result<int>> GetAchievementDiscountThreshold();

        Task<Result<bool>> GetLoginChangedAsync();

        Task<Result<PaymentInfo>> GetPaymentInfoAsync();

        Task<Result<string>> GetUpgradeLinkAsync();

        Task<Result<string>> GetUpgradeLinkAsync(string coupon);

        Task<Result<string>> GetAccountLinkAsync();

        Task<Result<byte[]>> GetFileBytesAsync(string downloadUrl);

        Task<Result<Domains>> GetDomainsAsync();

        Task<Result<DateTime>> GetPublicSuffixListLastModifiedAsync();

        Task<Result<Stream>> GetPublicSuffixListAsync();

        /// <summary>Uploads the encrypted message and returns the link that opens it.</summary>
        Task<Result<string>> ShareSecretMessageAsync(SecretMessage message);
    }
}
