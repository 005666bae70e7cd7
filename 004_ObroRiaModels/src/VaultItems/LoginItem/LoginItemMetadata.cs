using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.LoginItem
{
    /// <summary>
    /// Readable login metadata. Null strings are left out of the JSON; the booleans and the
    /// strength value are always written.
    /// </summary>
    public class LoginItemMetadata : VaultItemMetadata
    {
        [JsonProperty("website", NullValueHandling = NullValueHandling.Ignore)]
        public string Website { get; private set; }

        [JsonProperty("loginUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string LoginUrl { get; private set; }

        [JsonProperty("favicon", NullValueHandling = NullValueHandling.Ignore)]
        public string FaviconUrl { get; private set; }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; private set; }

        [JsonProperty("autofillPage")]
        public bool AutofillPage { get; private set; }

        [JsonProperty("autofillAllPages")]
        public bool AutofillAllPages { get; private set; }

        [JsonProperty("requireMasterPassword")]
        public bool RequireMasterPassword { get; private set; }

        [JsonProperty("frameUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string FrameUrl { get; private set; }

        [JsonProperty("passwordStrength")]
        public int PasswordStrength { get; private set; }

        /// <summary>
        /// Private and used only by the JSON deserializer. The item type is fixed to LoginItem
        /// whatever the JSON holds.
        /// </summary>
        [JsonConstructor]
        private LoginItemMetadata(
            string website,
            string loginUrl,
            string faviconUrl,
            string username,
            bool autofillPage,
            bool autofillAllPages,
            bool requireMasterPassword,
            string frameUrl,
            int passwordStrength,
            string name,
            DateTime dateCreated,
            DateTime dateUpdated,
            DateTime? dateFilled,
            string notes,
            bool isTrashed)
            : base(name, VaultItemType.LoginItem, dateCreated, dateUpdated, dateFilled, notes, isTrashed)
        {
            Website = website;
            LoginUrl = loginUrl;
            FaviconUrl = faviconUrl;
            Username = username;
            AutofillPage = autofillPage;
            AutofillAllPages = autofillAllPages;
            RequireMasterPassword = requireMasterPassword;
            FrameUrl = frameUrl;
            PasswordStrength = passwordStrength;
        }
    }
}
