/*
 * Contract for the current account's state: login and soft-login flags, device ID and key, key
 * ring, and trial or premium payment status, with change events for the device ID, account, key
 * ring and payment flags.
 */
using System;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface IAccountInfoService
    {
        event EventHandler<ValueChangedEventArgs<string>> DeviceIdChanged;

        event EventHandler<ValueChangedEventArgs<string>> CurrentAccountChanged;

        event EventHandler<ValueChangedEventArgs<KeyRing>> KeyRingChanged;

        event EventHandler<PaymentInfoChangedEventArgs> IsTrialChanged;

        event EventHandler<PaymentInfoChangedEventArgs> IsPremiumChanged;

        bool ShowTrialEnded { get; set; }

        bool IsLoggedIn();

        bool IsSoftLogin();

        Result SetIsSoftLogin(bool value);

        bool HasAccount();

        string GetDeviceId();

        string GetCurrentAccount();

        KeyRing GetKeyRing();

        string GetNewDeviceKey();

        Result SetNewDeviceKey(string newDeviceKey);

        bool IsTrial();

        bool IsPremium();

        /// <summary>
        /// Nullable, so an account may have no full-version end date.
        /// </summary>
        DateTime? FullVersionUntil();
    }
}
