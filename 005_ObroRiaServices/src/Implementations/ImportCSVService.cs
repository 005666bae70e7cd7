using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using ObroRia.Common;
using ObroRia.Models.Import;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Reads a CSV file with a header row into new items of the first vault. Columns are found by
    /// name, in this app's export layout or the usual browser and password-manager ones (e.g.
    /// "name,url,username,password,note"). A "type" column says login, note or creditcard;
    /// without one a row with a card number is a card, one with an address, username or password
    /// a login, and one with only notes a note. A file with none of these columns fails with
    /// ImportUnknownFileType.
    /// </summary>
    public class ImportCSVService : ICSVImportService
    {
        public const string SourceName = "CSV";

        private enum Column
        {
            Type, Name, Url, Username, Password, Otp, Notes, Created, Updated, Trash,
            Cardholder, Number, Verification, ExpiryMonth, ExpiryYear, Pin, ZipCode
        }

        /// <summary>
        /// Header names in lower case without spaces, underscores or dashes.
        /// </summary>
        private static readonly Dictionary<string, Column> ColumnNames = new Dictionary<string, Column>
        {
            { "type", Column.Type },
            { "name", Column.Name }, { "title", Column.Name },
            { "url", Column.Url }, { "website", Column.Url }, { "uri", Column.Url }, { "loginuri", Column.Url }, { "loginurl", Column.Url }, { "hostname", Column.Url },
            { "username", Column.Username }, { "login", Column.Username }, { "user", Column.Username }, { "email", Column.Username }, { "loginusername", Column.Username },
            { "password", Column.Password }, { "loginpassword", Column.Password },
            { "otp", Column.Otp }, { "totp", Column.Otp }, { "logintotp", Column.Otp },
            { "notes", Column.Notes }, { "note", Column.Notes }, { "extra", Column.Notes }, { "comments", Column.Notes },
            { "datecreated", Column.Created }, { "timecreated", Column.Created },
            { "dateupdated", Column.Updated }, { "timepasswordchanged", Column.Updated },
            { "trash", Column.Trash },
            { "cardholder", Column.Cardholder }, { "cardholdername", Column.Cardholder }, { "nameoncard", Column.Cardholder },
            { "number", Column.Number }, { "cardnumber", Column.Number },
            { "verification", Column.Verification }, { "cvv", Column.Verification }, { "cvc", Column.Verification }, { "securitycode", Column.Verification },
            { "expirymonth", Column.ExpiryMonth }, { "expmonth", Column.ExpiryMonth },
            { "expiryyear", Column.ExpiryYear }, { "expyear", Column.ExpiryYear },
            { "pin", Column.Pin },
            { "zipcode", Column.ZipCode }, { "zip", Column.ZipCode }, { "postalcode", Column.ZipCode }
        };

        private IVaultInternal VaultService { get; }
        private ILoggerService Logger { get; }
        private ImportItemBuilder Builder { get; }

        public ImportCSVService(IAppConfiguration appConfiguration, IVaultInternal vaultService, IVaultItemService vaultItemService, IPasswordService passwordService,
            IHostResolverService hostResolver, ICreditCardService creditCardService, ILoggerService logger)
        {
            VaultService = vaultService;
            Logger = logger;
            Builder = new ImportItemBuilder(vaultItemService, passwordService, hostResolver, creditCardService);
        }

        public Result<List<ImportItem>> ImportCsv(string pathToCsv)
        {
            var targetVault = ImportItemBuilder.TargetVaultUuid(VaultService);
            if (!targetVault.IsSuccess)
            {
                return Result<List<ImportItem>>.Failure(targetVault.Error);
            }

            var vaultUuid = targetVault.Value;
            var items = new List<ImportItem>();
            try
            {
                using (var reader = new StreamReader(pathToCsv))
                using (var csv = CsvReader.Create(reader, CsvReaderOptions.Default, false))
                {
                    var headers = csv.Headers ?? new string[0];
                    var columns = new Dictionary<Column, int>();
                    for (int i = 0; i < headers.Count; i++)
                    {
                        if (ColumnNames.TryGetValue(Normalize(headers[i]), out var column) && !columns.ContainsKey(column))
                        {
                            columns[column] = i;
                        }
                    }

                    if (!columns.Keys.Any(c => c == Column.Url || c == Column.Username || c == Column.Password || c == Column.Number || c == Column.Notes))
                    {
                        return Result<List<ImportItem>>.Failure(ErrorType.ImportUnknownFileType);
                    }

                    while (csv.Read())
                    {
                        string Field(Column column) => columns.TryGetValue(column, out var i) && i < csv.FieldCount ? csv.GetStringOrNull(i)?.Trim() : null;
                        // A row shorter than the header was cut off and may miss fields.
                        var item = ReadRow(vaultUuid, Field, csv.FieldCount < headers.Count);
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is FormatException)
            {
                Logger.Log(e);
                return Result<List<ImportItem>>.Failure(ErrorType.ImportUnknownFileType);
            }

            Logger.Log($"ImportCSVService: read {items.Count} items");
            return items.WrapResult();
        }

        private ImportItem ReadRow(string vaultUuid, Func<Column, string> field, bool partial)
        {
            var type = (field(Column.Type) ?? "").Replace(" ", "").ToLowerInvariant();
            var name = field(Column.Name);
            var notes = field(Column.Notes);
            var created = ParseDate(field(Column.Created));
            var updated = ParseDate(field(Column.Updated));
            var trashed = string.Equals(field(Column.Trash), "true", StringComparison.OrdinalIgnoreCase);

            var isCard = type == VaultItemType.CreditCardItem.Value || type == "card" || (type == "" && !string.IsNullOrEmpty(field(Column.Number)));
            if (isCard)
            {
                var card = Builder.CreditCard(vaultUuid, name, field(Column.Cardholder), field(Column.Number), field(Column.Verification),
                    ParseInt(field(Column.ExpiryMonth)), ParseInt(field(Column.ExpiryYear)), field(Column.Pin), field(Column.ZipCode), notes, created, updated, trashed);
                return card == null ? null : new ImportCreditCardItem(card, SourceName, partial);
            }

            var url = field(Column.Url);
            var username = field(Column.Username);
            var password = field(Column.Password);
            var isLogin = type == VaultItemType.LoginItem.Value
                || (type != VaultItemType.NoteItem.Value && !(string.IsNullOrEmpty(url) && string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password)));
            if (isLogin)
            {
                var login = Builder.Login(vaultUuid, name, url, username, password, notes, field(Column.Otp), created, updated, trashed);
                return login == null ? null : new ImportLoginItem(login, SourceName, partial);
            }

            // A row with nothing in it at all is skipped.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(notes))
            {
                return null;
            }

            var note = Builder.Note(vaultUuid, name, notes, created, updated, trashed);
            return note == null ? null : new ImportNoteItem(note, notes, SourceName, partial);
        }

        private static string Normalize(string header)
        {
            return new string((header ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }

        private static int? ParseInt(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : (int?)null;
        }

        /// <summary>
        /// Unix time in milliseconds, as exported, or a date in a usual text form.
        /// </summary>
        private static DateTime? ParseDate(string value)
        {
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var milliseconds))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
            }

            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : (DateTime?)null;
        }
    }
}
