/*
 * Holds a login's website, login and frame URLs, favicon, username, autofill flags,
 * master-password requirement and password strength, on top of the shared name, dates, notes and
 * trash flag. Three constructors cover it: a private one for JSON binding, one for a brand-new
 * login, and one that copies an existing value with some fields replaced. Outside this class the
 * properties are read-only, so a change means building a new instance through the copy
 * constructor.
 */
using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.LoginItem
{
    public class LoginItemMetadata : VaultItemMetadata
    {
        /// <summary>
        /// String fields marked Ignore are left out of the JSON when null. The bool and int fields
        /// are always written.
        /// </summary>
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

        /// <summary>
        /// Set to 0 for a new login when no strength is given.
        /// </summary>
        [JsonProperty("passwordStrength")]
        public int PasswordStrength { get; private set; }

        /// <summary>
        /// This constructor is private but marked JsonConstructor, so Newtonsoft.Json can still use
        /// it when reading, and both public constructors end up here. The new-login constructor
        /// reads DateTime.UtcNow separately for the created and updated times, so the two can
        /// differ slightly.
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
            // Values are stored exactly as passed, nulls included. Defaults and carry-over from an
            // older value are resolved in the public constructors before this point.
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

        /// <summary>
        /// A new login's metadata, created and updated now.
        /// </summary>
        public LoginItemMetadata(
            string website,
            string loginUrl = null,
            string faviconUrl = null,
            string username = null,
            bool autofillPage = false,
            bool autofillAllPages = false,
            bool requireMasterPassword = false,
            string frameUrl = null,
            int passwordStrength = 0,
            string name = null,
            DateTime? dateFilled = null)
            : this(website, loginUrl, faviconUrl, username, autofillPage, autofillAllPages, requireMasterPassword,
                frameUrl, passwordStrength, name, DateTime.UtcNow, DateTime.UtcNow, dateFilled, null, false)
        {
        }

        /// <summary>
        /// A copy of old with the given fields replaced; the fields left null keep old's values.
        /// The new version is updated now unless dateUpdated is given.
        /// </summary>
        public LoginItemMetadata(
            LoginItemMetadata old,
            string website = null,
            string loginUrl = null,
            string faviconUrl = null,
            string username = null,
            bool? autofillPage = null,
            bool? autofillAllPages = null,
            bool? requireMasterPassword = null,
            string frameUrl = null,
            int? passwordStrength = null,
            string name = null,
            DateTime? dateUpdated = null,
            DateTime? dateFilled = null)
            : this(website ?? old.Website, loginUrl ?? old.LoginUrl, faviconUrl ?? old.FaviconUrl,
                username ?? old.Username, autofillPage ?? old.AutofillPage, autofillAllPages ?? old.AutofillAllPages,
                requireMasterPassword ?? old.RequireMasterPassword, frameUrl ?? old.FrameUrl,
                passwordStrength ?? old.PasswordStrength, name ?? old.Name, old.DateCreated,
                dateUpdated ?? DateTime.UtcNow, dateFilled ?? old.DateFilled, old.Notes, old.IsTrashed)
        {
            // Copies old's extra JSON fields, replacing any with the same key. Only null means
            // "keep", so passing false does override a true in old. For the same reason, a string
            // field cannot be cleared to null through this constructor.
            foreach (var field in old.UnrecognizedFields)
            {
                UnrecognizedFields[field.Key] = field.Value;
            }
        }
    }
}
