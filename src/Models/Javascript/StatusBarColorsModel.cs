/*
 * Status bar colour from the page, kept as the raw background string.
 */
using System.Text.Json.Serialization;

namespace Gartetro.Native.Models.Javascript;

public class StatusBarColorsModel : JsonModel
{
    [JsonPropertyName("background")]
    public string Background { get; set; } = null!;
}
