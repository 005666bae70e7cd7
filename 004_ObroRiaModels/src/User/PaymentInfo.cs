/*
 * JSON model of a user's payment state, with IsPremium computed from the full-version expiry at
 * each read.
 */
using System;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models.User
{
    public class PaymentInfo
    {
        [JsonProperty("isTrial")]
        public bool IsTrial { get; }

        /// <summary>
        /// Null is left out when serializing, and the project's UnixDateTimeConverter handles the
        /// stored value.
        /// </summary>
        [JsonProperty("fullVersionUntil", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? FullVersionUntil { get; }

        [JsonIgnore]
        public bool IsPremium
        {
            get
            {
                // A missing expiry means no premium, whatever IsTrial says.
                if (FullVersionUntil == null)
                    return false;

                // Compared directly with UtcNow, so the value must be UTC; the expiry instant
                // itself still counts as premium.
                return FullVersionUntil >= DateTime.UtcNow;
            }
        }

        [JsonConstructor]
        public PaymentInfo(DateTime? fullVersionUntil, bool isTrial)
        {
            FullVersionUntil = fullVersionUntil;
            IsTrial = isTrial;
        }
    }
}
