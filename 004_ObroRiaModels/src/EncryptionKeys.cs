/*
 * Key material as JSON. SymEncrypted holds data and a nonce, SkEncrypted adds a salt, WorkFactors
 * holds two integer limits, and KeyRing bundles one of each with the "pk" string. All values are
 * set once by constructors and exposed through private setters.
 */
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public class SymEncrypted
    {
        [JsonProperty("data")] public string Data { get; private set; }
        [JsonProperty("nonce")] public string Nonce { get; private set; }

        [JsonConstructor]
        public SymEncrypted(string data, string nonce)
        {
            Data = data;
            Nonce = nonce;
        }
    }

    /// <summary>
    /// Inherits data and nonce. Its constructor passes them to the base and stores only the salt
    /// itself, so the JSON needs all three keys.
    /// </summary>
    public class SkEncrypted : SymEncrypted
    {
        [JsonProperty("salt")]
        public string Salt { get; private set; }

        [JsonConstructor]
        public SkEncrypted(string data, string nonce, string salt) : base(data, nonce)
        {
            Salt = salt;
        }
    }

    /// <summary>
    /// Both limits are read as ints from "memlimit" and "opslimit", and no bounds are checked.
    /// LoginInitResponse and SrpVerifier reuse this same type.
    /// </summary>
    public class WorkFactors
    {
        [JsonProperty("memlimit")] public int MemLimit { get; private set; }
        [JsonProperty("opslimit")] public int OpsLimit { get; private set; }

        [JsonConstructor]
        public WorkFactors(int memlimit, int opslimit)
        {
            MemLimit = memlimit;
            OpsLimit = opslimit;
        }
    }

    /// <summary>
    /// Sealed. Its single public constructor takes the four parts in JSON order, and any of them
    /// may be null.
    /// </summary>
    public sealed class KeyRing
    {
        [JsonProperty("pk")]
        public string Pk { get; private set; }

        [JsonProperty("skencrypted")]
        public SkEncrypted SkEncrypted { get; private set; }

        [JsonProperty("symencrypted")]
        public SymEncrypted SymEncrypted { get; private set; }

        [JsonProperty("work_factors")]
        public WorkFactors WorkFactors { get; private set; }

        public KeyRing(string pk, SkEncrypted skEncrypted, SymEncrypted symEncrypted, WorkFactors workFactors)
        {
            Pk = pk;
            SkEncrypted = skEncrypted;
            SymEncrypted = symEncrypted;
            WorkFactors = workFactors;
        }
    }
}
