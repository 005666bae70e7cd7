using System;
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Converts, encrypts and decrypts vault items, and creates updated copies of them.
    /// </summary>
    public interface IVaultItemService
    {
        // Convert VaultItem -> ApiVaultItem
        ApiVaultItem ConvertToApiRepresentation(VaultItem item);

        // Convert VaultItem <- ApiVaultItem
        VaultItem InstantiateVaultItem(ApiVaultItem item);

        // Convert VaultItem <- VaultItemContent
        VaultItem InstantiateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, EncryptedData metadata, EncryptedData content);

        // Convert VaultItem <- {Encrypted}VaultItemMetadata, VaultItemContent
        VaultItem InstantiateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, string metadata, string content);

        // Convert VaultItem <- Exported browser JSON
        VaultItem InstantiateVaultItemFromBrowserJson(object item);

        // Generate new VaultItem from deserialised browser JSON
        VaultItem NewVaultItemFromBrowserJson(object item);

        // Encrypt VaultItemMetadata
        Result<EncryptedData> EncryptVaultItemMetadata(VaultItem item);

        // Trash an existing VaultItem
        VaultItem TrashVaultItem(VaultItem item);

        // Restore an existing VaultItem
        VaultItem RestoreVaultItem(VaultItem item);

        // Update vault item date synced
        VaultItem UpdateVaultItemDateSynced(VaultItem item, DateTime dateSynced);

        // Update metadata
        VaultItem UpdateVaultItemMetadata(VaultItem item, VaultItemMetadata metadata);

        // Update item content
        VaultItem UpdateVaultItemContent(VaultItem item, DecryptedVaultItemContent decryptedContent);

        //Update metadata and item content
        VaultItem UpdateVaultItemMetadataAndContent(VaultItem item, VaultItemMetadata metadata, DecryptedVaultItemContent decryptedContent);

        // Clone a model VaultItem
        VaultItem CloneVaultItem(VaultItem item, string uuid = null, string vaultUuid = null, string itemUuid = null, string previousUuid = null, string keyGenerator = null, DateTime? dateSynced = null);

        // Clone an ApiVaultItem
        ApiVaultItem CloneVaultItem(ApiVaultItem item, string uuid = null, string vaultUuid = null, string itemUuid = null, string previousUuid = null, string keyGenerator = null, DateTime? dateSynced = null);

        // Encrypt VaultItemContent
        VaultItemContent EncryptContent(DecryptedVaultItemContent content, string keyGenerator);

        // Decrypt VaultItemContent
        Dictionary<string, string> DecryptContent(VaultItem item);

        // Decrypt all content of the vault item
        DecryptedVaultItemContent DecryptVaultItem(VaultItem item);

        // Decrypt a login vault item
        DecryptedLoginItemContent DecryptLoginItem(LoginItem item);

        // Decrypt a credit card vault item
        DecryptedCreditCardContent DecryptCreditCard(CreditCardItem item);

        // Decrypt a note vault item
        DecryptedNoteItemContent DecryptNoteItem(NoteItem item);

        // Decrypt password from a login item
        DisposableString GetPasswordFromLoginItem(LoginItem item);

        // Decrypt OTP from a login item
        string GetOTPFromLoginItem(LoginItem item);

        // Decrypt and extract creditcard hint text
        string GetCreditCardHintText(string number);

        // Decrypt and extract note hint text
        string GetNoteHintText(string note);

        // Create an encrypted shareable vault item
        Result<SecretMessage> CreateShareableVaultItem(VaultItem item);
    }
}
