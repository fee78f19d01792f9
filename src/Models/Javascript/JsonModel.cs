using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public abstract class JsonModel
{
    /// <summary>
    /// Shared by every model. Names without JsonPropertyName become camelCase. Reading ignores
    /// case, accepts numbers sent as strings, and tolerates trailing commas.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        AllowTrailingCommas = true
    };

    public static T? FromJson<T>(string jsonValue) => JsonSerializer.Deserialize<T>(jsonValue, _jsonSerializerOptions);

    /// <summary>
    /// Overrides fill in defaults before serializing.
    /// </summary>
    public virtual string ToJson() => ToJson(this);

    public static string ToJson(object obj) => JsonSerializer.Serialize(obj, _jsonSerializerOptions);

    public string ToJsonForJavascriptString() => ToJsonForJavascriptString(this.ToJson());

    public static string ToJsonForJavascriptString(object obj) => ToJsonForJavascriptString(ToJson(obj));

    /// <summary>
    /// Every backslash of the serializer's escapes is doubled and a single quote becomes \x27.
    /// After JavaScript parses a single-quoted literal, the text is the JSON again.
    /// </summary>
    private static string ToJsonForJavascriptString(string jsonValue)
    {
        return jsonValue
            .Replace("\\", "\\\\")
            .Replace("'", "\\x27")
        ;
    }
}
