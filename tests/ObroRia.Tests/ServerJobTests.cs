using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Tests.App;
using ObroRia.ViewModels.Client;
using Xunit;

namespace ObroRia.Tests
{
    /// <summary>
    /// The jobs that talk to the server, through the app's own services, against stubs/ApiServer
    /// (OBRORIA_API_ROOT). Two devices of one account run one after the other.
    /// </summary>
    public class ServerJobTests
    {
        private sealed class ServerFactAttribute : FactAttribute
        {
            public ServerFactAttribute()
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OBRORIA_API_ROOT")))
                {
                    Skip = "needs the API server stand-in (stubs/ApiServer) at OBRORIA_API_ROOT";
                }
            }
        }

        private static void Ok(Result result) => Assert.True(result.IsSuccess, result.Error?.ToString());

        private static DisposableString Pass(string text) => new DisposableString(Encoding.UTF8.GetBytes(text));

        /// <summary>As CreateAccountViewModel: create, log in, unlock and make the first vault.</summary>
        private static async Task<ServerDevice> NewAccountAsync(string email, string password)
        {
            var device = new ServerDevice();
            var s = device.S;
            Ok(await s.AuthenticationService.CreateAccountAsync(email, Pass(password)));
            Ok(await s.AuthenticationService.LoginAsync(email, Pass(password), null, false));
            Ok(s.VaultService.UnlockVault(Pass(password)));
            Ok(s.VaultService.CreateVault("Default"));
            return device;
        }

        /// <summary>As LoginViewModel on a new device: log in with the new device key, then unlock.</summary>
        private static async Task<Result> LoginAsync(ServiceCatalogueBase s, string email, string password, string newDeviceKey)
        {
            var result = await s.AuthenticationService.LoginAsync(email, Pass(password), newDeviceKey, false);
            return result.IsSuccess ? s.VaultService.UnlockVault(Pass(password)) : result;
        }

        /// <summary>As LoginItemDetailViewModel saves a new login: into the first vault.</summary>
        private static LoginItem AddLogin(ServiceCatalogueBase s, string name, string password)
        {
            var vault = s.VaultService.GetVaults().Value.First();
            var keyGenerator = Guid.NewGuid().ToString();
            var content = (LoginItemContent)s.VaultItemService.EncryptContent(new DecryptedLoginItemContent(password, null, null), keyGenerator);
            var item = new LoginItem(Guid.NewGuid().ToString(), vault.Uuid, Guid.NewGuid().ToString(), null, keyGenerator,
                new LoginItemMetadata("https://example.com", username: "me", name: name), content);
            Ok(s.VaultService.InsertVaultItem(item));
            return item;
        }

        // An account made on one device opens on a second one with the new
        // device key (a wrong password gives an M1 that the server refuses, and the device stays
        // logged out), an item added on the first reaches the second by sync, in the first's one
        // vault under its name, with every achievement the app defines, and the billing answer
        // (unpaid) leaves the account without premium.
        [ServerFact]
        public async Task AccountOpensOnASecondDeviceAndItsItemsSyncThere()
        {
            var email = Device.NewEmail();
            string newDeviceKey;
            await using (var first = await NewAccountAsync(email, "first password 1"))
            {
                newDeviceKey = first.S.AccountInfoService.GetNewDeviceKey();
                AddLogin(first.S, "Shop", "secret-1");
                Ok(await first.SyncAsync());
            }

            await using var second = new ServerDevice();
            var s = second.S;
            var wrong = await LoginAsync(s, email, "wrong password 1", newDeviceKey);
            Assert.Equal(ErrorSubType.Unauthorized, wrong.Error?.SubType);
            Assert.False(s.AccountInfoService.IsLoggedIn());
            Ok(await LoginAsync(s, email, "first password 1", newDeviceKey));
            Ok(await second.SyncAsync());

            var item = Assert.IsType<LoginItem>(Assert.Single(s.SearchService.Search("Shop").Value).Item);
            Assert.Equal("secret-1", s.VaultItemService.DecryptLoginItem(item).Password);
            Assert.Equal("Default", Assert.Single(s.VaultService.GetVaults().Value).Name);
            Assert.Equal(9, s.AchievementService.GetAchievements().Count);
            Assert.NotNull(((IAccountInfoInternal)s.AccountInfoService).GetPaymentInfo());
            Assert.False(s.AccountInfoService.IsPremium());
        }

        // After a change of master password on another device, a device signed in before
        // it unlocks with the new one (the server says its login changed, so it logs in again),
        // and a new device logs in with the new one only.
        [ServerFact]
        public async Task ChangedMasterPasswordLogsInAndTheOldOneIsRefused()
        {
            var email = Device.NewEmail();
            await using var first = await NewAccountAsync(email, "old password 1");
            var newDeviceKey = first.S.AccountInfoService.GetNewDeviceKey();
            await first.LockAsync();
            await using (var changer = new ServerDevice())
            {
                Ok(await LoginAsync(changer.S, email, "old password 1", newDeviceKey));
                Ok(await changer.S.AuthenticationService.ChangePasswordAsync(Pass("old password 1"), Pass("new password 2")));
            }

            var s = first.S;
            var unlock = new UnlockVaultViewModel(null, s.VaultService, s.AccountInfoService, s.AuthenticationService, s.ApiClientService, s.DiagnosticService)
            {
                IsSubmittable = true
            };
            Assert.True(await unlock.UnlockVaultAsync(Pass("new password 2")));
            await first.LockAsync();

            await using var second = new ServerDevice();
            Assert.Equal(ErrorSubType.Unauthorized, (await LoginAsync(second.S, email, "old password 1", newDeviceKey)).Error?.SubType);
            Ok(await LoginAsync(second.S, email, "new password 2", newDeviceKey));
        }

        // After a change of email a new device logs in with the new address.
        [ServerFact]
        public async Task ChangedEmailLogsIn()
        {
            var newEmail = Device.NewEmail();
            string newDeviceKey;
            await using (var first = await NewAccountAsync(Device.NewEmail(), "email password 1"))
            {
                Ok(await first.S.AuthenticationService.ChangeEmailAsync(Pass("email password 1"), newEmail));
                Assert.Equal(newEmail, first.S.AccountInfoService.GetCurrentAccount());
                newDeviceKey = first.S.AccountInfoService.GetNewDeviceKey();
            }

            await using var second = new ServerDevice();
            Ok(await LoginAsync(second.S, newEmail, "email password 1", newDeviceKey));
        }

        // Logging out ends the session on the server and wipes the device, which then logs
        // in again.
        [ServerFact]
        public async Task LogoutEndsTheSessionAndWipesTheDevice()
        {
            var email = Device.NewEmail();
            await using var device = await NewAccountAsync(email, "logout password 1");
            var s = device.S;
            var newDeviceKey = s.AccountInfoService.GetNewDeviceKey();
            Ok(await s.AuthenticationService.LogoutAsync());
            Assert.False(s.AccountInfoService.HasAccount());
            Assert.Equal(VaultStatus.Locked, s.VaultService.GetVaultStatus());
            Assert.Equal(ErrorSubType.Unauthorized, (await s.ApiClientService.GetVaultsAsync()).Error?.SubType);
            Ok(await LoginAsync(s, email, "logout password 1", newDeviceKey));
        }

        // An item is shared as a secret message: the link carries the message's id, nonce
        // and key, and the message holds the item.
        [ServerFact]
        public async Task ItemIsSharedAsASecretMessageLink()
        {
            await using var device = await NewAccountAsync(Device.NewEmail(), "share password 1");
            var s = device.S;
            var message = s.VaultItemService.CreateShareableVaultItem(AddLogin(s, "Bank", "shared-secret")).Value;

            var link = await s.ApiClientService.ShareSecretMessageAsync(message);

            Ok(link);
            Assert.StartsWith(Environment.GetEnvironmentVariable("OBRORIA_API_ROOT") + "/item-share?u=", link.Value);
            Assert.EndsWith("&n=" + Uri.EscapeDataString(message.EncryptedData.Nonce) + "#" + message.Key, link.Value);
            Assert.Contains("shared-secret", s.EncryptionService.DecryptSecretMessage(message).Value);
        }

        // A report is sent as feedback, as the report window sends it, encrypted with the
        // session's transport key: under another key the server can't read it.
        [ServerFact]
        public async Task ReportIsSentAsFeedback()
        {
            await using var device = await NewAccountAsync(Device.NewEmail(), "report password 1");
            var report = new ObroRia.ViewModels.Report.ReportWindowViewModel(device.S.ApiClientService) { Notes = "It broke" };
            report.ContentRendered("log lines");
            Ok(await report.SendReportAsync());

            ((IAccountInfoInternal)device.S.AccountInfoService).SetTransportKey(new string('0', 64));
            Assert.Equal(ErrorSubType.TleValidationError, (await report.SendReportAsync()).Error?.SubType);
        }
    }
}
