/*
 * Base for encrypted item content, holding one EncryptedData under the JSON key "content". Because
 * EncryptedData is a struct, the property is never null. NotesField holds the notes field name,
 * "notes".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObroRia.Models.VaultItems
{
    public abstract class VaultItemContent
    {
        [JsonProperty("content")]
        public EncryptedData EncryptedContent { get; private set; }

        [JsonConstructor]
        public VaultItemContent(EncryptedData content)
        {
            EncryptedContent = content;
        }

        public const string NotesField = "notes";
    }
}
