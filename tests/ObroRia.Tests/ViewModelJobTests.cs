using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Microsoft.Data.Sqlite;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Client;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Tests.App;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Client.AddNewDevice;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Client.Settings.Export;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;
using Xunit;

namespace ObroRia.Tests
{
    /// <summary>The jobs driven through the view models, with the app's own services behind them.</summary>
    public class ViewModelJobTests
    {
        /// <summary>Records where the view models ask to go (the app's navigation service is WPF).</summary>
        private sealed class Navigation : INavigationService
        {
            public List<string> Pages { get; } = new List<string>();

            public string CurrentPageKey => Pages.LastOrDefault();

            public void GoBack() => Pages.Add("back");

            public void NavigateTo(string pageKey) => NavigateTo(pageKey, null);

            public void NavigateTo(string pageKey, object parameter) => Pages.Add(pageKey);
        }

        private const string Password = "correct horse battery staple 7";

        private readonly Navigation _nav = new Navigation();

        private static DisposableString Secret(string text)
        {
            var secret = new DisposableString(text.Length);
            secret.CopyFromArray(text.ToCharArray());
            return secret;
        }

        private CreateAccountViewModel CreateAccountPage(ServiceCatalogueBase s) =>
            new CreateAccountViewModel(_nav, s.AuthenticationService, s.VaultService, s.PasswordService, s.DiagnosticService,
                s.AchievementService, s.HivemindService, s.AccountInfoService);

        private async Task<string> CreateAccountAsync(ServiceCatalogueBase services)
        {
            var page = CreateAccountPage(services);
            var email = Device.NewEmail();
            Assert.True(page.ValidateEmail(email));
            var created = await page.CreateAccountAsync(Secret(Password), Secret(Password));
            Assert.True(created.IsSuccess, page.ValidationSummary);
            return email;
        }

        private LoginItemDetailViewModel LoginDetailPage(ServiceCatalogueBase s) =>
            new LoginItemDetailViewModel(_nav, s.VaultService, s.VaultItemService, s.AuthenticationService, s.PasswordService,
                s.OTPService, s.FaviconService, s.HostResolverService, s.ApiClientService);

        [Fact]
        public async Task CreateAccountOpensTheVaultAndShowsTheBackupKitButNotWithPasswordsThatDiffer()
        {
            await using var device = new ServerDevice();
            var s = device.S;
            var page = CreateAccountPage(s);
            page.StartCreateAccount();
            Assert.True(page.ValidateEmail(Device.NewEmail()));

            var mismatch = await page.CreateAccountAsync(Secret(Password), Secret(Password + "!"));
            Assert.Equal(ErrorType.Unspecified, mismatch.Error.Type);
            Assert.Equal(ErrorStrings.PasswordsDontMatch, page.ValidationSummary);
            Assert.Empty(_nav.Pages);

            Assert.True((await page.CreateAccountAsync(Secret(Password), Secret(Password))).IsSuccess);
            Assert.Equal(VaultStatus.Unlocked, s.VaultService.GetVaultStatus());
            Assert.Single(s.VaultService.GetVaults().Value);
            Assert.Equal(typeof(OnboardingBackupKitViewModel).FullName, _nav.CurrentPageKey);
        }

        [Fact]
        public async Task LoginOnASecondDeviceWithTheNewDeviceKeyOpensTheVaultButNotWithAWrongPassword()
        {
            string email, newDeviceKey;
            await using (var first = new ServerDevice())
            {
                email = await CreateAccountAsync(first.S);
                newDeviceKey = first.S.AccountInfoService.GetNewDeviceKey();

                // The manual "add a device" screen shows the whole key in groups, once however often it loads.
                var manual = new AddNewDeviceManualViewModel(_nav, first.S.AccountInfoService);
                manual.OnLoadCommand.Execute(null);
                manual.OnLoadCommand.Execute(null);
                Assert.Equal(newDeviceKey, string.Concat(manual.KeyParts));
            }
            _nav.Pages.Clear();

            await using var second = new ServerDevice();
            var s = second.S;
            var page = new LoginViewModel(_nav, s.AuthenticationService, s.VaultService, s.AchievementService, s.DiagnosticService, s.HivemindService);
            page.OnNavigatedTo(_nav, newDeviceKey);
            page.Email = email;

            await page.LoginAsync(Secret(Password + "!"));
            Assert.Equal(ErrorStrings.WrongLogin, page.ValidationSummary);
            Assert.Empty(_nav.Pages);

            await page.LoginAsync(Secret(Password));
            Assert.Equal(VaultStatus.Unlocked, s.VaultService.GetVaultStatus());
            Assert.Equal(typeof(OnboardingSuccessViewModel).FullName, _nav.CurrentPageKey);
        }

        // The vault file is keyed; a locked vault refuses reads, and only the master password opens
        // it again, with what it held (a keyed file once failed to reopen and was made anew, empty).
        [Fact]
        public async Task UnlockWithAWrongPasswordCountsAnAttemptThenTheRightOneOpensTheApp()
        {
            await using var device = new ServerDevice();
            var s = device.S;
            await CreateAccountAsync(s);
            using (var connection = new SqliteConnection($"Data Source={Path.Combine(s.AppConfiguration.AppDataPath, "bear_brain")};Mode=ReadOnly;Pooling=False"))
            {
                connection.Open();
                Assert.Throws<SqliteException>(() => new SqliteCommand("SELECT count(*) FROM sqlite_master", connection).ExecuteScalar());
            }
            await device.LockAsync();
            var vault = (IVaultInternal)s.VaultService;
            _nav.Pages.Clear();
            var page = new UnlockVaultViewModel(_nav, s.VaultService, s.AccountInfoService, s.AuthenticationService, s.ApiClientService, s.DiagnosticService)
            {
                IsSubmittable = true
            };

            Assert.False(await page.UnlockVaultAsync(Secret(Password + "!")));
            Assert.Equal(UnlockState.Error, page.UnlockState);
            Assert.Equal(1, page.UnlockAttempts);
            Assert.Equal(ErrorStrings.WrongPasswordAttempt1, page.ValidationSummary);
            Assert.Equal(ErrorType.Locked, vault.GetVaults().Error.Type);

            Assert.True(await page.UnlockVaultAsync(Secret(Password)));
            Assert.Equal("Default", Assert.Single(vault.GetVaults().Value).Name);
            Assert.Equal(UnlockState.Success, page.UnlockState);
            Assert.Equal(0, page.UnlockAttempts);
            page.NavigateToApp();
            Assert.Equal(new[] { typeof(HomePageViewModel).FullName }, _nav.Pages);
        }

        [Fact]
        public async Task ANewLoginSavedFromItsDetailPageIsInTheVaultOnceItHasAName()
        {
            await using var device = new ServerDevice();
            var s = device.S;
            await CreateAccountAsync(s);
            var page = LoginDetailPage(s);

            page.AddNewVaultItem();
            page.Website = "https://github.com";
            page.Login = "octocat";
            Assert.False(page.IsFormSubmittable);
            page.Name = "GitHub";
            Assert.True(page.IsFormSubmittable);
            page.SaveVaultItem("secret", "", "notes");

            Assert.False(page.EditMode);
            var item = Assert.IsType<LoginItem>(Assert.Single(((IVaultInternal)s.VaultService).GetVaultItems().Value));
            Assert.Equal(("GitHub", "https://github.com", "octocat"), (item.Name, item.LoginMetadata.Website, item.LoginMetadata.Username));
            var content = s.VaultItemService.DecryptLoginItem(item);
            Assert.Equal(("secret", "notes"), (content.Password, content.Notes));

            // Copying the password of the item the list shows (as synced) records a use, which "Recently used" sorts by.
            await device.SyncAsync();
            page.VaultItem = item = Assert.IsType<LoginItem>(Assert.Single(((IVaultInternal)s.VaultService).GetVaultItems().Value));
            page.UpdateDateFilled();
            var used = Assert.Single(((IVaultInternal)s.VaultService).GetVaultItems().Value);
            Assert.True(used.Metadata.DateFilled > item.Metadata.DateUpdated);

            // A permanent delete, once confirmed, removes the entry it was asked for, though the page shows another by then.
            await device.SyncAsync();
            page.VaultItem = Assert.Single(((IVaultInternal)s.VaultService).GetVaultItems().Value);
            PermanentDeleteMessage asked = null;
            Messenger.Default.Register<PermanentDeleteMessage>(this, m => asked = m);
            page.DeleteCommand.Execute(null);
            Messenger.Default.Unregister<PermanentDeleteMessage>(this);
            page.AddNewVaultItem();
            asked.OnAccept();
            Assert.Empty(((IVaultInternal)s.VaultService).GetVaultItems().Value);
        }

        [Fact]
        public void GeneratorMakesRoomForMoreSymbolsThanTheLengthLeaves()
        {
            using var device = new Device();
            var s = device.Services;
            var page = new PasswordGeneratorViewModel(_nav, s.PasswordService, s.VaultService, s.HostResolverService, s.VaultItemService);
            page.GeneratePasswordCommand.Execute(null);
            Assert.Equal(18, page.Password.Length);

            page.Length = 4;
            page.Symbols = 3;
            Assert.Equal((0, 1, 3), (page.Digits, page.Capitals, page.Symbols));
            Assert.Equal(4, page.Password.Length);
            Assert.Equal(1, page.Password.Count(char.IsUpper));
            Assert.Equal(3, page.Password.Count(c => !char.IsLetterOrDigit(c)));
            Assert.True(page.PasswordStrength > 0);

            // More symbols than the length holds take the other counts down to zero, never below.
            page.Symbols = 6;
            Assert.Equal((0, 0), (page.Digits, page.Capitals));
        }

        // A login, a secure note and a credit card saved from their pages are exported after the
        // password is confirmed: a header of the ExportItem fields and one decrypted row per item.
        [Fact]
        public async Task ExportAfterConfirmingThePasswordWritesTheVaultButNotAfterAWrongOne()
        {
            await using var device = new ServerDevice();
            var s = device.S;
            await CreateAccountAsync(s);
            var detail = LoginDetailPage(s);
            detail.AddNewVaultItem();
            detail.Name = "GitHub";
            detail.Website = "https://github.com";
            detail.Login = "octocat";
            detail.SaveVaultItem("p,w\"1", "", "");
            var note = new NoteItemDetailViewModel(_nav, s.VaultService, s.VaultItemService, s.AuthenticationService, s.AchievementService, s.ApiClientService);
            note.AddNewVaultItem();
            note.Name = "Door";
            note.SaveVaultItem("door code 1234");
            var card = new CreditCardItemDetailViewModel(_nav, s.VaultService, s.VaultItemService, s.AuthenticationService, s.CreditCardService, s.AchievementService, s.ApiClientService);
            card.AddNewVaultItem();
            card.Name = "Visa";
            card.SaveVaultItem("Alice A", "4111111111111111", "123", 7, 2030, "", "", "");
            _nav.Pages.Clear();

            var confirm = new ExportConfirmPasswordViewModel(_nav, s.AuthenticationService);
            Assert.False(confirm.ConfirmPassword(Secret(Password + "!")));
            Assert.True(confirm.HasError);
            Assert.Empty(_nav.Pages);
            Assert.True(confirm.ConfirmPassword(Secret(Password)));
            Assert.Equal(typeof(ExportViewModel).FullName, _nav.CurrentPageKey);

            var writer = new StringWriter();
            Assert.True(await new ExportViewModel(_nav, s.ExportService, s.LoggerService).ExportAsync(writer));
            Assert.Equal(typeof(ExportSuccessViewModel).FullName, _nav.CurrentPageKey);
            var rows = writer.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, rows.Length);
            Assert.Equal("name,type,dateCreated,dateUpdated,notes,trash,website,username,password,hint,cardType,cardholder,number,verification,expiryMonth,expiryYear,pin,zipCode", rows[0]);
            Assert.Contains(rows, r => Regex.IsMatch(r, "^GitHub,login,\\d+,\\d+,,false,https://github.com,octocat,\"p,w\"\"1\",,,,,,,,,$"));
            Assert.Contains(rows, r => r.StartsWith("Door,note,") && r.Contains(",door code 1234,"));
            Assert.Contains(rows, r => r.StartsWith("Visa,creditcard,") && r.Contains(",visa,Alice A,4111111111111111,123,7,2030,"));
        }
    }
}
