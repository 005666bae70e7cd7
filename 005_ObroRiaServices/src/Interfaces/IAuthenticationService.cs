using System;
using System.Threading.Tasks;
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Account creation, SRP login, soft logout and logout, and changes of the master password or
    /// email. The events tell the other services when the session starts or ends.
    /// </summary>
    public interface IAuthenticationService
    {
        event EventHandler<EventArgs> LoggedOut;

        event EventHandler<EventArgs> SoftLoggedOut;

        event EventHandler<EventArgs> LoggedIn;

        Result ValidateEmail(string email);

        Task<Result> CreateAccountAsync(string email, DisposableString vaultPass);

        Task<Result> CheckAuthTokenAsync();

        Task<Result> ValidateKeyRingHashAsync(DisposableString vaultPass);

        Task<Result> ValidateNewDeviceKeyAsync(DisposableString vaultPass);

        /// <summary>Without a new device key, the stored one is used.</summary>
        Task<Result> LoginAsync(string email, DisposableString vaultPass, string newDeviceKey = null, bool forceUpdateKeyring = false);

        Task<Result> LogoutAsync();

        Task<Result> ChangePasswordAsync(DisposableString vaultPass, DisposableString newPassword);

        Task<Result> ChangeEmailAsync(DisposableString password, string newEmail);

        Result SoftLogout();

        Result WipeLocalData();

        Result VerifyPassword(DisposableString password);
    }
}
