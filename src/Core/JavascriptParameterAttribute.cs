/*
 * Describes one method parameter by name, type text and whether it is required; AllowMultiple lets
 * a method carry one per parameter. Serialization writes only Name, Type and Required.
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Converters.JsonConverters;

namespace Gartetro.Native.Core;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
[JsonConverter(typeof(JsonIgnoreInheritedConverter<JavascriptParameterAttribute>))]
public sealed class JavascriptParameterAttribute : Attribute
{
    public JavascriptParameterAttribute(string name, string type, bool required)
    {
        Name = name;
        Type = type;
        Required = required;
    }

    [JsonPropertyName("Name")]
    public string Name { get; }

    [JsonPropertyName("Type")]
    public string Type { get; }

    [JsonPropertyName("Required")]
    public bool Required { get; }
}
