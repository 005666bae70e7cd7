/*
 * Extends the account info contract with getters and setters for login state, auth token, current
 * account, device id, key ring, transport key and nonces, and payment info. Each setter returns a
 * Result. The Trigger methods are separate calls from the setters, so storing a value and raising
 * its change are distinct steps.
 */
using System;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.User;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces.Internal
{
    public interface IAccountInfoInternal : IAccountInfoService
    {
        /// <summary>
        /// The change events carry ValueChangedEventArgs typed to their value: string for the auth
        /// token and transport key, and TransportNonces for the nonces.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<string>> AuthTokenChanged;

        event EventHandler<ValueChangedEventArgs<string>> TransportKeyChanged;

        event EventHandler<ValueChangedEventArgs<TransportNonces>> TransportNoncesChanged;

        Result SetIsLoggedIn(bool value);

        string GetAuthToken();

        Result SetAuthToken(string token);

        void TriggerAuthTokenChanged(string token);

        Result SetCurrentAccount(string account);

        Result SetDeviceId(string deviceId);

        void TriggerDeviceIdChanged(string deviceId);

        Result SetKeyRing(KeyRing keyRing);

        string GetTransportKey();

        Result SetTransportKey(string transportKey);

        void TriggerTransportKeyChanged(string transportKey);

        TransportNonces GetTransportNonces();

        Result SetTransportNonces(TransportNonces nonces);

        Result ClearTransportNonces();

        /// <summary>
        /// Clears the auth token and sets IsLoggedIn to false.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        Result SoftWipeAccountInfo();

        PaymentInfo GetPaymentInfo();

        Result SetPaymentInfo(PaymentInfo paymentInfo);
    }
}
