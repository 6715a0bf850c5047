/*
 * Reads short[] values written either as a plain JSON array or as an object whose '$values'
 * property holds the array, and writes them back as plain arrays. Null reads and writes as null,
 * and any other token type is rejected.
 */
namespace GalteVel.Infrastructure;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Handles deserialization of short[] arrays that may be wrapped in .NET's $values structure.
/// Also handles cases where the array is explicitly null in the JSON.
/// </summary>
public class ShortArrayConverter : JsonConverter<short[]?>
{
    public override short[]? ReadJson(JsonReader reader, Type objectType, short[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        
        if (reader.TokenType == JsonToken.StartObject)
        {
            // JObject.Load consumes the whole object and leaves the reader after it. Example:
            // {"$id":"1","$values":[1,2]} gives [1,2], and an object with no '$values' gives an
            // empty array.
            var obj = JObject.Load(reader);
            var values = obj["$values"];
            if (values != null)
            {
                return values.ToObject<short[]>();
            }
            return Array.Empty<short>();
        }
        
        if (reader.TokenType == JsonToken.StartArray)
        {
            var arr = JArray.Load(reader);
            return arr.ToObject<short[]>();
        }
        
        throw new JsonSerializationException($"Unexpected token type: {reader.TokenType}");
    }

    public override void WriteJson(JsonWriter writer, short[]? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
        
        // The wrapper object is never written, so the output uses the plain array form that
        // ReadJson also accepts.
        writer.WriteStartArray();
        foreach (var item in value)
        {
            writer.WriteValue(item);
        }
        writer.WriteEndArray();
    }
}
