using System;
using Newtonsoft.Json;
using ObroRia.Models.VaultItems;

namespace ObroRia.Models.JsonConverters
{
    /// <summary>Reads and writes a VaultItemType as its string value.</summary>
    public class VaultItemTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(VaultItemType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? null : new VaultItemType((string)reader.Value);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(((VaultItemType)value)?.Value);
    }
}
