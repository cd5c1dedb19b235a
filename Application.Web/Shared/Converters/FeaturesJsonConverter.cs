/*
 * Converts Features between its semicolon-joined string and a JSON array of strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using LANBERO.Shared.Models;

namespace LANBERO.Shared.Converters;

public class FeaturesJsonConverter : JsonConverter<Features>
{
    public override Features Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        new(string.Join(';', JsonSerializer.Deserialize<string[]>(ref reader, options)));

    public override void Write(Utf8JsonWriter writer, Features value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.Value.Split(';', StringSplitOptions.RemoveEmptyEntries), options);
}
