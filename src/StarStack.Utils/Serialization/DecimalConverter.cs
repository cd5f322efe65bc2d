using System.Globalization;
using Newtonsoft.Json;

namespace StarStack.Utils.Serialization
{
    /// <summary>
    /// Writes a decimal as a JSON number; reads it back from a number or a numeric string.
    /// </summary>
    public class DecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((decimal)value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.String
                ? decimal.Parse((string)reader.Value, CultureInfo.InvariantCulture)
                : Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
