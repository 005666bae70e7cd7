using System;
using Newtonsoft.Json;

namespace ObroRia.Models.JsonConverters
{
    /// <summary>Reads and writes a DateTime (or DateTime?) as Unix epoch milliseconds, UTC.</summary>
    public class UnixDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return objectType == typeof(DateTime) ? (object)default(DateTime) : null;
                case JsonToken.Integer:
                case JsonToken.Float:
                    return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(reader.Value)).UtcDateTime;
                case JsonToken.Date:
                    return ((DateTime)reader.Value).ToUniversalTime();
                case JsonToken.String:
                    var text = (string)reader.Value;
                    if (long.TryParse(text, out var ms))
                    {
                        return DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
                    }
                    return DateTime.Parse(text, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                default:
                    throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a Unix time.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var date = (DateTime)value;
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            writer.WriteValue(new DateTimeOffset(date.ToUniversalTime()).ToUnixTimeMilliseconds());
        }
    }
}
