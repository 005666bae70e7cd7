using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Turns the plain values an import reads into new vault items of the given vault, with their
    /// own ids and key and their content encrypted; null when the content can't be encrypted.
    /// </summary>
    internal class ImportItemBuilder
    {
        private IVaultItemService VaultItemService { get; }
        private IPasswordService PasswordService { get; }
        private IHostResolverService HostResolver { get; }
        private ICreditCardService CreditCardService { get; }

        public ImportItemBuilder(IVaultItemService vaultItemService, IPasswordService passwordService, IHostResolverService hostResolver, ICreditCardService creditCardService = null)
        {
            VaultItemService = vaultItemService;
            PasswordService = passwordService;
            HostResolver = hostResolver;
            CreditCardService = creditCardService;
        }

        /// <summary>
        /// The vault imported items go to: the first one; NotFound when there is none.
        /// </summary>
        public static Result<string> TargetVaultUuid(IVaultInternal vaultService)
        {
            var vaults = vaultService.GetVaults();
            if (!vaults.IsSuccess || vaults.Value.Count == 0)
            {
                return Result<string>.Failure(vaults.IsSuccess ? new Error(ErrorType.NotFound) : vaults.Error);
            }

            return vaults.Value.First().Uuid.WrapResult();
        }

        /// <summary>
        /// A login without a name is named after its site, e.g. "Example.com".
        /// </summary>
        public LoginItem Login(string vaultUuid, string name, string url, string username, string password, string notes, string otp, DateTime? created, DateTime? updated, bool trashed = false)
        {
            var metadata = Metadata(VaultItemType.LoginItem, string.IsNullOrEmpty(name) ? HostResolver.GetTopLevelHost(url).Capitalize() ?? url : name, created, updated, trashed);
            metadata["website"] = string.IsNullOrEmpty(url) ? null : url;
            metadata["username"] = string.IsNullOrEmpty(username) ? null : username;
            metadata["passwordStrength"] = PasswordService.GetPasswordStrengthString(password ?? "");

            var keyGenerator = Guid.NewGuid().ToString();
            var content = VaultItemService.EncryptContent(new DecryptedLoginItemContent(password ?? "", otp ?? "", notes ?? ""), keyGenerator) as LoginItemContent;
            return content == null ? null : new LoginItem(Guid.NewGuid().ToString(), vaultUuid, Guid.NewGuid().ToString(), null, keyGenerator, metadata.ToObject<LoginItemMetadata>(), content);
        }

        public CreditCardItem CreditCard(string vaultUuid, string name, string cardholder, string number, string verification, int? expiryMonth, int? expiryYear,
            string pin, string zipCode, string notes, DateTime? created, DateTime? updated, bool trashed = false)
        {
            var metadata = Metadata(VaultItemType.CreditCardItem, string.IsNullOrEmpty(name) ? cardholder : name, created, updated, trashed);
            metadata["cardType"] = CreditCardService?.IdentifyCreditCardType(number ?? "")?.Value;
            metadata["hint"] = VaultItemService.GetCreditCardHintText(number);

            var keyGenerator = Guid.NewGuid().ToString();
            var decrypted = new DecryptedCreditCardContent(cardholder, number, verification, expiryMonth, expiryYear, pin, zipCode, notes);
            var content = VaultItemService.EncryptContent(decrypted, keyGenerator) as CreditCardContent;
            return content == null ? null : new CreditCardItem(Guid.NewGuid().ToString(), vaultUuid, Guid.NewGuid().ToString(), null, keyGenerator, metadata.ToObject<CreditCardMetadata>(), content);
        }

        public NoteItem Note(string vaultUuid, string name, string notes, DateTime? created, DateTime? updated, bool trashed = false)
        {
            var metadata = Metadata(VaultItemType.NoteItem, name, created, updated, trashed);
            metadata["hint"] = VaultItemService.GetNoteHintText(notes);

            var keyGenerator = Guid.NewGuid().ToString();
            var content = VaultItemService.EncryptContent(new DecryptedNoteItemContent(notes ?? ""), keyGenerator) as NoteItemContent;
            return content == null ? null : new NoteItem(Guid.NewGuid().ToString(), vaultUuid, Guid.NewGuid().ToString(), null, keyGenerator, metadata.ToObject<NoteItemMetadata>(), content);
        }

        /// <summary>
        /// The metadata as its JSON, so the dates read from the source are kept; missing dates are
        /// now.
        /// </summary>
        private static JObject Metadata(VaultItemType type, string name, DateTime? created, DateTime? updated, bool trashed)
        {
            var now = DateTime.UtcNow;
            return new JObject
            {
                ["type"] = type.Value,
                ["name"] = string.IsNullOrEmpty(name) ? "New Item" : name,
                ["dateCreated"] = ToUnixMilliseconds(created ?? now),
                ["dateUpdated"] = ToUnixMilliseconds(updated ?? created ?? now),
                ["trash"] = trashed
            };
        }

        private static long ToUnixMilliseconds(DateTime date)
        {
            return new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date.ToUniversalTime()).ToUnixTimeMilliseconds();
        }
    }
}
