using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models.Network
{
    /// <summary>The release notes of an update, one line a change.</summary>
    public class UpdateNotes
    {
        [JsonConstructor]
        public UpdateNotes(List<string> notes)
        {
            Notes = notes ?? new List<string>();
        }

        [JsonProperty("notes")] public List<string> Notes { get; }
    }
}
