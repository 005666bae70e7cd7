using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Writes every item of the vault, trashed ones included, decrypted, one CSV row each, with
    /// the ExportItem property names as the header. Items whose content was never fetched are
    /// fetched from the server first. Nothing is written unless every item could be decrypted.
    /// </summary>
    public class ExportService : IExportService
    {
        private IApiClientService ApiClientService { get; }
        private IVaultInternal VaultService { get; }
        private IVaultItemService VaultItemService { get; }
        private ILoggerService Logger { get; }

        public ExportService(IApiClientService apiClientService, IVaultInternal vaultService, IVaultItemService vaultItemService, ILoggerService logger)
        {
            ApiClientService = apiClientService;
            VaultService = vaultService;
            VaultItemService = vaultItemService;
            Logger = logger;
        }

        public Result ExportCSV(TextWriter writer)
        {
            var items = VaultService.GetVaultItems();
            if (!items.IsSuccess)
            {
                return items;
            }

            var fullItems = FetchMissingContent(items.Value);
            if (!fullItems.IsSuccess)
            {
                return fullItems;
            }

            var rows = new List<ExportItem>();
            foreach (var item in fullItems.Value)
            {
                var row = ToExportItem(item);
                if (row == null)
                {
                    Logger.Log($"ExportService: item {item.Uuid} could not be decrypted", LogLevel.Error);
                    return Result.Failure(ErrorType.Encryption);
                }

                rows.Add(row);
            }

            try
            {
                // The writer belongs to the caller, so it is left open.
                using (var csv = CsvWriter.Create(writer, CsvWriterOptions.Default, true))
                {
                    var columns = typeof(ExportItem).GetProperties();
                    csv.WriteRecord(columns.Select(c => c.Name).ToArray());
                    foreach (var row in rows)
                    {
                        csv.WriteRecord(columns.Select(c => Convert.ToString(c.GetValue(row), CultureInfo.InvariantCulture)).ToArray());
                    }
                }
            }
            catch (IOException e)
            {
                Logger.Log(e);
                return Result.Failure(ErrorType.ErrorSaving);
            }

            Logger.Log($"ExportService: exported {rows.Count} items");
            return Result.Success();
        }

        private Result<List<VaultItem>> FetchMissingContent(List<VaultItem> items)
        {
            var result = items.Where(i => i.Content != null).ToList();
            foreach (var vault in items.Where(i => i.Content == null).GroupBy(i => i.VaultUuid))
            {
                var fetched = ApiClientService.GetExportItemsForVault(vault.Key, vault.Select(i => i.Uuid).ToList()).GetAwaiter().GetResult();
                if (!fetched.IsSuccess)
                {
                    return Result<List<VaultItem>>.Failure(fetched.Error);
                }

                var instantiated = fetched.Value.Select(VaultItemService.InstantiateVaultItem).ToList();
                if (instantiated.Count != vault.Count() || instantiated.Any(i => i?.Content == null))
                {
                    return Result<List<VaultItem>>.Failure(ErrorType.ApiClientError, "Export items missing from the server's answer");
                }

                result.AddRange(instantiated);
            }

            return result.WrapResult();
        }

        private ExportItem ToExportItem(VaultItem item)
        {
            var metadata = item.Metadata;
            var row = new ExportItem
            {
                name = metadata.Name,
                type = metadata.Type?.Value,
                dateCreated = ToUnixMilliseconds(metadata.DateCreated),
                dateUpdated = ToUnixMilliseconds(metadata.DateUpdated),
                trash = metadata.IsTrashed ? "true" : "false"
            };

            switch (item)
            {
                case LoginItem login:
                    var loginContent = VaultItemService.DecryptLoginItem(login);
                    if (loginContent == null)
                    {
                        return null;
                    }

                    row.notes = loginContent.Notes ?? metadata.Notes;
                    row.website = login.LoginMetadata.Website;
                    row.username = login.LoginMetadata.Username;
                    row.password = loginContent.Password;
                    return row;
                case CreditCardItem card:
                    var cardContent = VaultItemService.DecryptCreditCard(card);
                    if (cardContent == null)
                    {
                        return null;
                    }

                    row.notes = cardContent.Notes ?? metadata.Notes;
                    row.hint = card.CreditCardMetadata.Hint;
                    row.cardType = card.CreditCardMetadata.CardTypeName;
                    row.cardholder = cardContent.Cardholder;
                    row.number = cardContent.CardNumber;
                    row.verification = cardContent.VerificationCode;
                    // 0 means the month or year was never set.
                    row.expiryMonth = cardContent.ExpiryMonth == 0 ? "" : cardContent.ExpiryMonth.ToString(CultureInfo.InvariantCulture);
                    row.expiryYear = cardContent.ExpiryYear == 0 ? "" : cardContent.ExpiryYear.ToString(CultureInfo.InvariantCulture);
                    row.pin = cardContent.Pin;
                    row.zipCode = cardContent.ZipCode;
                    return row;
                case NoteItem note:
                    var noteContent = VaultItemService.DecryptNoteItem(note);
                    if (noteContent == null)
                    {
                        return null;
                    }

                    row.notes = noteContent.Notes ?? metadata.Notes;
                    row.hint = note.NoteMetadata.Hint;
                    return row;
                default:
                    return null;
            }
        }

        private static long ToUnixMilliseconds(DateTime date)
        {
            // As the JSON converter writes dates: one of unknown kind is taken as UTC.
            var utc = date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date.ToUniversalTime();
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        }
    }
}
