/*
 * Attaches a description and an optional return description to a method, at most one per method.
 * Only Description and Returns are serialized, through JsonIgnoreInheritedConverter; Returns stays
 * null when omitted.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Converters.JsonConverters;

namespace Gartetro.Native.Core;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
[JsonConverter(typeof(JsonIgnoreInheritedConverter<JavascriptDescriptionAttribute>))]
public class JavascriptDescriptionAttribute : Attribute
{
    public JavascriptDescriptionAttribute(string description, string returns = null)
    {
        Description = description;
        Returns = returns;
    }

    [JsonPropertyName("Description")]
    public string Description { get; }

    [JsonPropertyName("Returns")]
    public string Returns { get; }
}
