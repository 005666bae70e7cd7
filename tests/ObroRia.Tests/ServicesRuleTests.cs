using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Implementations;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Services.NetFramework;
using Xunit;

namespace ObroRia.Tests
{
    public class ServicesRuleTests
    {
        /// <summary>An interface whose calls go to one function; unhandled calls return defaults.</summary>
        public class Fake<T> : DispatchProxy
        {
            private Func<string, object> _answer;

            public static T Create(Func<string, object> answer)
            {
                var proxy = Create<T, Fake<T>>();
                ((Fake<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args) =>
                _answer(method.Name) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
        }

        private static LoginItem Login(string name, string website) =>
            new LoginItem(Guid.NewGuid().ToString(), "vault", null, null, "key", new LoginItemMetadata(website, name: name), null);

        // Search ranks items by name, website and host, leaving out trashed and unmatched ones.
        [Fact]
        public void SearchRanksMatchesAndLeavesOutTrashedAndUnmatchedItems()
        {
            var items = new List<VaultItem>
            {
                Login("GitHub", "https://github.com"),
                Login("My Git", "https://example.com"),
                Login("Bank", "https://bank.com"),
                new NoteItem(Guid.NewGuid().ToString(), "vault", null, null, "key", new NoteItemMetadata("hint", "git notes", DateTime.UtcNow, DateTime.UtcNow, null, null, true), null),
            };
            var vault = Fake<IVaultInternal>.Create(name => name == nameof(IVaultInternal.GetVaultItems) ? Result<List<VaultItem>>.Success(items) : null);
            var persistence = Fake<IPersistenceService>.Create(name => Result<Domains>.Failure(ErrorType.NotFound));
            var search = new SearchService(vault, new HostResolverService(persistence));

            var byText = search.Search("GIT").Value.OrderByDescending(r => r.Rank).Select(r => (r.Item.Metadata.Name, r.Rank));
            Assert.Equal(new[] { ("GitHub", 5), ("My Git", 2) }, byText);

            var byHost = search.Search("https://github.com/login").Value.Select(r => r.Item.Metadata.Name);
            Assert.Equal(new[] { "GitHub" }, byHost);
        }

        // Hosts resolve by the public suffix list, and addresses of one site match.
        [Fact]
        public void HostsResolveByThePublicSuffixListAndMatchBySite()
        {
            var hostResolver = new HostResolverService(Fake<IPersistenceService>.Create(name => null));
            var suffixList = Path.GetTempFileName();
            File.WriteAllText(suffixList, "// comment\ncom\nuk\nco.uk\n*.ck\n!www.ck\n// ===END===\n");
            Assert.True(hostResolver.SetPublicSuffixList(suffixList).IsSuccess);
            File.Delete(suffixList);
            hostResolver.SetDomainsList(new Domains(new List<List<string>> { new List<string> { "example.com", "example-cdn.com" } }));

            Assert.Equal("example.co.uk", hostResolver.GetTopLevelHost("https://login.example.co.uk/path"));
            Assert.Equal("b.foo.ck", hostResolver.GetTopLevelHost("a.b.foo.ck"));
            Assert.Equal("www.ck", hostResolver.GetTopLevelHost("http://www.ck"));
            Assert.Equal("example.org", hostResolver.GetTopLevelHost("mail.example.org"));

            Assert.Equal(HostMatch.ExactMatch, hostResolver.MatchesHost("https://www.example.com/a", "http://www.example.com/b"));
            Assert.Equal(HostMatch.Match, hostResolver.MatchesHost("https://login.example.com", "example.com:8080"));
            Assert.Equal(HostMatch.WhitelistMatch, hostResolver.MatchesHost("example-cdn.com", "https://example.com"));
            Assert.Equal(HostMatch.DomainMatch, hostResolver.MatchesHost("example.com", "example.co.uk"));
            Assert.Equal(HostMatch.No, hostResolver.MatchesHost("example.com", "other.com"));
            Assert.False(hostResolver.IsValidUrl("bank"));

            // A login saved for the exact site is found by that site's address.
            var login = Login("Example", "https://www.example.com");
            Assert.Equal(4, login.Matches("", new List<string> { "https://www.example.com" }, hostResolver.MatchesHost));
        }

        // A card number's leading digits tell its network; the longer prefix wins.
        [Theory]
        [InlineData("6011000990139424", "discover")]
        [InlineData("6759649826438453", "maestro")]
        [InlineData("2223000048400011", "mastercard")]
        [InlineData("12", "other")]
        public void CreditCardTypeComesFromTheLongestMatchingPrefix(string number, string type)
        {
            Assert.Equal(type, new CreditCardService().IdentifyCreditCardType(number).Value);
        }

        // A card number is grouped by its network's pattern for its length.
        [Theory]
        [InlineData("36227206271667", "3622  720627  1667")]
        [InlineData("41111111111111112", "4111  1111  1111  1111")]
        public void CreditCardNumberIsGroupedByItsTypeAndLength(string number, string formatted)
        {
            Assert.Equal(formatted, new CreditCardService().FormatCardNumber(number));
        }

        // A store file that cannot be read is kept beside the store that replaces it.
        [Fact]
        public void UnreadableStoreFileIsKeptWhenTheNewStoreIsSaved()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "store"), "not a protected store");
            var persistence = new PersistenceService(Fake<ILoggerService>.Create(name => null),
                Fake<IAppConfiguration>.Create(name => name == "get_AppDataPath" ? folder : null));

            Assert.False(persistence.GetString("key").IsSuccess);
            Assert.True(persistence.Persist("key", "value").IsSuccess);
            Assert.Equal("not a protected store", File.ReadAllText(Path.Combine(folder, "store.unreadable")));
            Directory.Delete(folder, true);
        }

        // Migration of a legacy vault: copies sharing a uuid keep it only on the newest synced one.
        [Fact]
        public void MigrationRenamesAllButTheNewestSyncedCopyOfAUuid()
        {
            ApiVaultItem Item(string uuid, int? day) =>
                new ApiVaultItem(uuid, "vault", "item", null, "key", day == null ? (DateTime?)null : new DateTime(2020, 1, day.Value), "meta-" + day, "content");
            var legacy = new List<ApiVaultItem> { Item("A", 1), Item("B", 5), Item("A", null), Item("A", 3) };
            var vault = Fake<IVaultInternal>.Create(name => name == nameof(IVaultInternal.GetApiVaultItems) ? Result<List<ApiVaultItem>>.Success(legacy) : null);

            var items = new VaultMigrationService(() => vault).ExtractApiVaultItems().Value;

            Assert.Equal(4, items.Select(i => i.Uuid).Distinct().Count());
            Assert.Equal("meta-3", items.Single(i => i.Uuid == "A").Metadata);
            Assert.Equal(new DateTime(2020, 1, 5), items.Single(i => i.Uuid == "B").DateSynced);
            var renamedSynced = items.Single(i => i.Metadata == "meta-1");
            Assert.Equal(("A", (DateTime?)null), (renamedSynced.PreviousUuid, renamedSynced.DateSynced));
            Assert.Null(items.Single(i => i.Metadata == "meta-").PreviousUuid);
        }

        // The new-device key is shown and printed as a QR code PNG.
        [Fact]
        public void QRCodeIsWrittenAsAPngOfTheAskedSize()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            try
            {
                Assert.True(new QRCodeService().GenerateQRCode("{\"email\":\"a@example.com\",\"new_device_key\":\"k\"}", path, 333, 333, 2).IsSuccess);

                using (var image = Image.FromFile(path))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);
                    Assert.Equal(new Size(333, 333), image.Size);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
