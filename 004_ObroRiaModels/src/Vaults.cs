/*
 * A vault with its uuid, name and optional last sync time, plus a named group that holds a list of
 * vaults. Both are JSON shapes whose values are set once by their constructors. The sync time is
 * converted by UnixDateTimeConverter and is null when absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObroRia.Models.JsonConverters;

namespace ObroRia.Models
{
    public class Vault
    {
        [JsonProperty("uuid")] public string Uuid { get; private set; }
        [JsonProperty("name")] public string Name { get; private set; }

        [JsonProperty("dateSynced")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? DateSynced { get; private set; }

        public Vault(string uuid, string name, DateTime? dateSynced)
        {
            Uuid = uuid;
            Name = name;
            DateSynced = dateSynced;
        }
    }

    public class VaultGroup
    {
        [JsonProperty("uuid")] public string Uuid { get; private set; }
        [JsonProperty("name")] public string Name { get; private set; }
        /// <summary>
        /// The list is stored as the same reference the caller passed, so it may be null, and later
        /// changes made through that reference show through.
        /// </summary>
        [JsonProperty("vaults")] public List<Vault> Vaults { get; private set; }

        public VaultGroup(string uuid, string name, List<Vault> vaults)
        {
            Uuid = uuid;
            Name = name;
            Vaults = vaults;
        }
    }
}
