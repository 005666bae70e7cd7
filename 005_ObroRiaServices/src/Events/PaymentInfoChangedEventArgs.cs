/*
 * Event data giving the trial and premium flags together, so either payment event reports the full
 * state.
 */
using System;

namespace ObroRia.Services.Events
{
    public class PaymentInfoChangedEventArgs : EventArgs
    {
        public bool IsTrial { get; }

        public bool IsPremium { get; }

        public PaymentInfoChangedEventArgs(bool isTrial, bool isPremium)
        {
            IsTrial = isTrial;
            IsPremium = isPremium;
        }
    }
}
