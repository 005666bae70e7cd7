using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Import;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Implementations;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using Xunit;

namespace ObroRia.Tests
{
    public class ImportExportTests : IDisposable
    {
        /// <summary>An interface whose calls go to one function with their arguments; null answers give defaults.</summary>
        public class Fake<T> : DispatchProxy
        {
            private Func<string, object[], object> _answer;

            public static T Create(Func<string, object[], object> answer)
            {
                var proxy = Create<T, Fake<T>>();
                ((Fake<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args) =>
                _answer(method.Name, args) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
        }

        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly List<VaultItem> _vaultItems = new List<VaultItem>();
        private readonly HostResolverService _hostResolver;
        private readonly VaultItemService _vaultItemService;
        private readonly IVaultInternal _vault;
        private readonly ILoggerService _logger = Fake<ILoggerService>.Create((name, args) => null);

        public ImportExportTests()
        {
            // Encoding stands in for the native cipher: the text in base64, the key generator as
            // the nonce, so decrypting with another item's key fails.
            var encryption = Fake<IEncryptionService>.Create((name, args) =>
            {
                switch (name)
                {
                    case nameof(IEncryptionService.Encrypt):
                        return Result<EncryptedData>.Success(new EncryptedData(Convert.ToBase64String(Encoding.UTF8.GetBytes((string)args[0])), (string)args[1]));
                    case nameof(IEncryptionService.DecryptString):
                        var data = (EncryptedData)args[0];
                        return data.Nonce == (string)args[1]
                            ? Result<string>.Success(Encoding.UTF8.GetString(Convert.FromBase64String(data.Ciphertext)))
                            : Result<string>.Failure(ErrorType.Encryption);
                    default:
                        return null;
                }
            });
            _hostResolver = new HostResolverService(Fake<IPersistenceService>.Create((name, args) => null));
            _vaultItemService = new VaultItemService(encryption, Fake<IPasswordService>.Create((name, args) => null), _logger, _hostResolver);
            _vault = Fake<IVaultInternal>.Create((name, args) =>
                name == nameof(IVaultInternal.GetVaults) ? Result<List<Vault>>.Success(new List<Vault> { new Vault("vault-1", "Vault", null) })
                : name == nameof(IVaultInternal.GetVaultItems) ? Result<List<VaultItem>>.Success(_vaultItems)
                : (object)null);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private Result<List<ImportItem>> ImportCsv(string csv) =>
            new ImportCSVService(null, _vault, _vaultItemService, Fake<IPasswordService>.Create((name, args) => null), _hostResolver, new CreditCardService(), _logger)
                .ImportCsv(WriteFile("import.csv", csv));

        private void LoadSuffixList() =>
            Assert.True(_hostResolver.SetPublicSuffixList(WriteFile("psl.dat", "// comment\ncom\nuk\nco.uk\n*.ck\n!www.ck\n// ===END===\n")).IsSuccess);

        // Job 10: a CSV file becomes logins, cards and notes of the vault, columns found by name.
        [Fact]
        public void CsvImportReadsLoginsCardsAndNotesByColumnName()
        {
            LoadSuffixList();
            var items = ImportCsv(
                "Name,URL,Username,Password,Note,Card Number,Cardholder,Expiry Month,Expiry Year\n" +
                "GitHub,https://github.com/login,alice,s3cr3t,\"two\nlines\",,,,\n" +
                ",https://mail.example.co.uk,bob,\"p,w\",,,,,\n" +
                "Visa card,,,,,4111 1111 1111 1111,Alice A,7,2030\n" +
                "Shopping,,,,milk,,,,\n").Value;

            Assert.Equal(new[] { "GitHub", "Example.co.uk", "Visa card", "Shopping" }, items.Select(i => i.PrimaryField));
            Assert.All(items, i => Assert.Equal("vault-1", i.VaultItem.VaultUuid));

            var github = (ImportLoginItem)items[0];
            var content = _vaultItemService.DecryptLoginItem(github.LoginItem);
            Assert.Equal(("alice", "s3cr3t", "two\nlines"), (github.SecondaryField, content.Password, content.Notes));
            Assert.Equal("p,w", _vaultItemService.DecryptLoginItem(((ImportLoginItem)items[1]).LoginItem).Password);

            var card = (ImportCreditCardItem)items[2];
            var cardContent = _vaultItemService.DecryptCreditCard(card.CreditCardItem);
            Assert.Equal(("visa", "•••• 1111", "Alice A", 7, 2030),
                (card.CreditCardItem.CreditCardMetadata.CardTypeName, card.SecondaryField, cardContent.Cardholder, cardContent.ExpiryMonth, cardContent.ExpiryYear));

            Assert.Equal("milk", Assert.IsType<ImportNoteItem>(items[3]).SecondaryField);
        }

        // Job 10: a file with none of the known columns is refused rather than read as empty items.
        [Fact]
        public void CsvImportRefusesAFileWithoutKnownColumns()
        {
            Assert.Equal(ErrorType.ImportUnknownFileType, ImportCsv("colour,size\nred,10\n").Error.Type);
        }

        // Jobs 5, 17 and 18: hosts resolve by the public suffix list, and addresses of one site match.
        [Fact]
        public void HostsResolveByThePublicSuffixListAndMatchBySite()
        {
            LoadSuffixList();
            _hostResolver.SetDomainsList(new Domains(new List<List<string>> { new List<string> { "example.com", "example-cdn.com" } }));

            Assert.Equal("example.co.uk", _hostResolver.GetTopLevelHost("https://login.example.co.uk/path"));
            Assert.Equal("b.foo.ck", _hostResolver.GetTopLevelHost("a.b.foo.ck"));
            Assert.Equal("www.ck", _hostResolver.GetTopLevelHost("http://www.ck"));
            Assert.Equal("example.org", _hostResolver.GetTopLevelHost("mail.example.org"));

            Assert.Equal(HostMatch.ExactMatch, _hostResolver.MatchesHost("https://www.example.com/a", "http://www.example.com/b"));
            Assert.Equal(HostMatch.Match, _hostResolver.MatchesHost("https://login.example.com", "example.com:8080"));
            Assert.Equal(HostMatch.WhitelistMatch, _hostResolver.MatchesHost("example-cdn.com", "https://example.com"));
            Assert.Equal(HostMatch.DomainMatch, _hostResolver.MatchesHost("example.com", "example.co.uk"));
            Assert.Equal(HostMatch.No, _hostResolver.MatchesHost("example.com", "other.com"));
            Assert.False(_hostResolver.IsValidUrl("bank"));

            // A login saved for the exact site is found by that site's address.
            var login = new LoginItem("uuid", "vault", null, null, "key", new LoginItemMetadata("https://www.example.com", name: "Example"), null);
            Assert.Equal(4, login.Matches("", new List<string> { "https://www.example.com" }, _hostResolver.MatchesHost));
        }

        // Job 11: the export writes a header of the ExportItem fields and one decrypted row per item.
        [Fact]
        public void ExportWritesEveryItemDecryptedUnderTheExportHeader()
        {
            var imported = ImportCsv("type,name,website,username,password,dateCreated,trash,notes\nlogin,Bank,bank.com,carol,\"pa\"\"ss\",1600000000000,true,n\n").Value;
            _vaultItems.AddRange(imported.Select(i => i.VaultItem));
            var writer = new StringWriter();

            Assert.True(new ExportService(null, _vault, _vaultItemService, _logger).ExportCSV(writer).IsSuccess);

            var lines = writer.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("name,type,dateCreated,dateUpdated,notes,trash,website,username,password,hint,cardType,cardholder,number,verification,expiryMonth,expiryYear,pin,zipCode", lines[0]);
            Assert.Equal("Bank,login,1600000000000,1600000000000,n,true,bank.com,carol,\"pa\"\"ss\",,,,,,,,,", lines[1]);
        }
    }
}
