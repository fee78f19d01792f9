/*
 * Writes an object as JSON using only the public instance properties declared directly on T,
 * leaving out inherited ones, while reading JSON always throws. Each property is written under its
 * JsonPropertyName value when present, else its own name, and its value is serialized with the
 * caller's options.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gartetro.Native.Converters.JsonConverters;

public class JsonIgnoreInheritedConverter<T> : JsonConverter<T>
{
    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        throw new NotImplementedException("Deserialization is not implemented.");
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        Type type = typeof(T); // Ensure we are using T's type explicitly

        // Matching DeclaringType exactly against T drops every inherited property; for the
        // attribute classes here that removes System.Attribute's public TypeId.
        IEnumerable<PropertyInfo> properties = type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.DeclaringType == type);

        writer.WriteStartObject();

        foreach (PropertyInfo property in properties)
        {
            object? propertyValue = property.GetValue(value);
            string? propertyName = property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.Name;

            writer.WritePropertyName(propertyName);
            // Serializing against the declared PropertyType keeps nested converters in play, and a
            // null value is written as JSON null.
            JsonSerializer.Serialize(writer, propertyValue, property.PropertyType, options);
        }

        writer.WriteEndObject();
    }
}
